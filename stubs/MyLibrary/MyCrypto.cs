// Stand-in for MyCrypto of the maker's own MyLibrary, which no package registry serves.
// It holds the one member the back end calls: a deterministic keyed transform of a text
// (an HMAC-SHA256 of the text under the key, as Base64), so that the same user name or
// password with the same key always gives the same stored value.
using System;
using System.Security.Cryptography;
using System.Text;

namespace MyLibrary
{
    public sealed class MyCrypto
    {
        public static MyCrypto Instance { get; } = new MyCrypto();

        private MyCrypto()
        {
        }

        public string SifreUygula(string text, string key)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? "")))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
            }
        }
    }
}
