// Stand-in for the XamarinAudioManager package, shaped as the app's "using AudioManager.Audio;"
// and "Manager.PlayBackgroundMusic(...)" need it: background music prints
// "[music] playing <file>" and "[music] stopped".
using System;
using System.Threading.Tasks;

namespace AudioManager.Audio
{
    public static class Manager
    {
        public static Task PlayBackgroundMusic(string filename)
        {
            Console.WriteLine("[music] playing " + filename);
            return Task.FromResult(true);
        }

        public static void StopBackgroundMusic()
        {
            Console.WriteLine("[music] stopped");
        }
    }
}
