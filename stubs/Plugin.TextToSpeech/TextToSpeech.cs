// Stand-in for the Xam.Plugins.TextToSpeech package: speaking prints one line, "[speech] <text>".
// The instance is disposable and CrossTextToSpeech.Dispose() drops it, as the app expects.
using System;
using System.Threading.Tasks;

namespace Plugin.TextToSpeech
{
    public static class CrossTextToSpeech
    {
        static ITextToSpeech _Current;

        public static ITextToSpeech Current
        {
            get
            {
                if (_Current == null)
                {
                    _Current = new PrintedSpeech();
                }
                return _Current;
            }
        }

        public static void Dispose()
        {
            (_Current as IDisposable)?.Dispose();
            _Current = null;
        }
    }

    public interface ITextToSpeech
    {
        Task Speak(string text);
    }

    class PrintedSpeech : ITextToSpeech, IDisposable
    {
        public Task Speak(string text)
        {
            Console.WriteLine("[speech] " + text);
            return Task.FromResult(true);
        }

        public void Dispose()
        {
        }
    }
}
