/*
 * Returns the MD5 digest of a string's UTF-8 bytes as 32 lowercase hex characters, two per byte.
 * NewsBrowserPage uses it to name cached page files.
 */
using System.Linq;
using System.Text;
using System.IO.IsolatedStorage;

using System.Security.Cryptography;

namespace LanvaZo.Framework.Helpers
{
    public class MD5Helper
    {
        public static string GetMd5String(string source)
        {
            MD5 md5Hash = new MD5CryptoServiceProvider();
            byte[] data;

            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] sourceBytes = utf8.GetBytes(source);

            data = md5Hash.ComputeHash(sourceBytes);

            StringBuilder sBuilder = new StringBuilder();
            foreach (var t in data)
            {
                // x2 pads each byte to two digits, e.g. 10 becomes 0a, which keeps the length at
                // 32.
                sBuilder.Append(t.ToString("x2"));
            }

            return sBuilder.ToString();
        }
    }
}
