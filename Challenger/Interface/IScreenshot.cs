using System.IO;

namespace Challenger.Interface
{
    /// <summary>
    /// Screen capture contract: Capture returns a string, Snapshot writes into a caller-supplied
    /// stream.
    /// </summary>
    public interface IScreenshot
    {
        string Capture();
		void Snapshot(Stream stream);
    }
}
