// The namespace StartPageRenderer imports; no type of it is used.
namespace Challenger.Model
{
}
