// Stand-in for Mono.Android's Android.Widget.VideoView: no picture, no sound; starting prints one line.
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Android.Widget
{
    public class VideoView : Android.Views.View
    {
        public VideoView(Context context) : base(context)
        {
        }

        internal string VideoPath { get; private set; }

        public void SetVideoPath(string path)
        {
            VideoPath = path;
        }

        public void Start()
        {
            TextScreen.Outside("[video] playing " + VideoPath);
        }

        public void Pause()
        {
        }
    }
}
