using System.Security.Cryptography;

namespace Challenger
{
    /// <summary>
    /// Contract that takes an input string and returns its MD5 hash as a string.
    /// </summary>
    public interface ISecurity
    {
        string MD5Hash(string input);
    }
}
