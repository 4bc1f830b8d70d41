// Stand-in for the Plugin.Share package: copying to the clipboard prints "[clipboard] <text>".
using System;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share
{
    public static class CrossShare
    {
        static readonly IShare _Current = new PrintedClipboard();

        public static IShare Current
        {
            get { return _Current; }
        }
    }

    class PrintedClipboard : IShare
    {
        public Task<bool> SetClipboardText(string text)
        {
            Console.WriteLine("[clipboard] " + text);
            return Task.FromResult(true);
        }
    }
}

// Kept out of Plugin.Share: the app imports that namespace next to its own Challenger.Interface,
// which has an IShare too.
namespace Plugin.Share.Abstractions
{
    public interface IShare
    {
        Task<bool> SetClipboardText(string text);
    }
}
