/*
 * Writes a given image stream to a timestamped PNG under a Pictures subfolder of the personal
 * folder, creating that folder first, then logs the path.
 */
using System;
using System.IO;
using Challenger.Interface;

namespace Challenger.Droid.BridgeClass
{
    /// <summary>
    /// Saves the image in the Pictures folder, as a phone's gallery keeps it.
    /// </summary>
    public class Screenshot : IScreenshot
    {
        public void Snapshot(Stream stream)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Pictures");
            Directory.CreateDirectory(folder);
            // Names resolve only to the second. Two snapshots in the same second share a path, and
            // File.Create overwrites the first.
            string path = Path.Combine(folder, "Challenger_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png");
            using (var file = File.Create(path))
            {
                // Copies from the stream's current position, so a caller must rewind the stream
                // first.
                stream.CopyTo(file);
            }
            Console.WriteLine("[gallery] saved " + path);
        }

        public string Capture()
        {
            throw new NotImplementedException();
        }
    }
}
