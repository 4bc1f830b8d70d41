using System.Security.Cryptography;
using System.Text;

namespace Challenger.Droid.BridgeClass
{
    public class Security : ISecurity
    {
        /// <summary>
        /// Lower-case hex of the MD5 of the UTF-8 bytes; the server stores and compares this form.
        /// </summary>
        public string MD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                {
                    hash.Append(b.ToString("x2"));
                }
                return hash.ToString();
            }
        }
    }
}
