using System.Threading.Tasks;

namespace Challenger.Interface
{
    /// <summary>
    /// Sharing contract: show text asynchronously, optionally reopening, and check for a training
    /// to share.
    /// </summary>
    public interface IShare
    {
        Task Show(string text, bool reopen = false);
        bool IsThereTrainingToShare();
    }
}
