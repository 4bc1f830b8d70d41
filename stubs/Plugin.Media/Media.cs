// Stand-in for the Xam.Plugin.Media package: the phone has a camera and a gallery; the photo the
// user takes or picks is the file named by the environment variable CHG_MEDIA_FILE, and prints
// "[media] taken <path>" or "[media] picked <path>". With the variable unset the user cancels:
// "[media] cancelled" and no file (null).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly IMedia _Current = new FileMedia();

        public static IMedia Current
        {
            get { return _Current; }
        }
    }

    class FileMedia : IMedia
    {
        public bool IsCameraAvailable
        {
            get { return true; }
        }

        public bool IsTakePhotoSupported
        {
            get { return true; }
        }

        public bool IsPickPhotoSupported
        {
            get { return true; }
        }

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default(CancellationToken))
        {
            return Task.FromResult(chosenFile("picked"));
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default(CancellationToken))
        {
            return Task.FromResult(chosenFile("taken"));
        }

        static MediaFile chosenFile(string how)
        {
            var path = Environment.GetEnvironmentVariable("CHG_MEDIA_FILE");
            if (string.IsNullOrEmpty(path))
            {
                Console.WriteLine("[media] cancelled");
                return null;
            }
            Console.WriteLine("[media] " + how + " " + path);
            return new MediaFile(path);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default(CancellationToken));
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default(CancellationToken));
    }

    public enum PhotoSize
    {
        Small,
        Medium
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class StoreMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>A new stream over the file on each call.</summary>
        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }
}
