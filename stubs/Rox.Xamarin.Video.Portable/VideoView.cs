// Stand-in for the Rox.Xamarin.Video package: the video view. No video is decoded here; starting
// prints one line; Stop ends the video (Finished).
using System;
using Xamarin.Forms;

namespace Rox
{
    public enum VideoStateType
    {
        Stopped,
        Playing,
        Paused,
        Finished
    }

    public class VideoView : View
    {
        VideoStateType _VideoState;

        public bool AutoPlay { get; set; }

        public bool LoopPlay { get; set; }

        public ImageSource Source { get; set; }

        public VideoStateType VideoState
        {
            get { return _VideoState; }
            private set
            {
                _VideoState = value;
                OnPropertyChanged();
            }
        }

        public void Start()
        {
            VideoState = VideoStateType.Playing;
            Console.WriteLine("[video] playing " + (Source as FileImageSource)?.File);
        }

        /// <summary>
        /// Stopping ends the video, as playing to its end does.
        /// </summary>
        public void Stop()
        {
            VideoState = VideoStateType.Finished;
        }

        public void Pause()
        {
            VideoState = VideoStateType.Paused;
        }
    }
}
