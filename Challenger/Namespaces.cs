// Namespaces the pages import; nothing of them is used in this assembly.
namespace Challenger.Services { }
namespace Challenger.Popup { }
namespace Challenger.ChampionsTours { }
