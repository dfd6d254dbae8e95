/*
 * Joins the non-null arguments in order, appends a fixed salt, and returns the SHA-256 digest of
 * that text's UTF-8 bytes as 64 lowercase hex characters, so equal inputs give equal strings.
 */
using System.Security.Cryptography;
using System.Linq;
using System.Text;

namespace DORROLOR.business
{
    public class _hash
    {
        private const string salt = "<HASH_SALT>";
        public static string sha256(params string[] parameters)
        {
            string par = "";
            foreach (var s in parameters)
            {
                // Null arguments are skipped, so ("a", null, "b"), ("a", "b") and ("ab") all hash
                // alike.
                if(s!=null)
                par += s;
            }
            par += salt;
            string hashString;
            using (var sha256Hash = SHA256.Create())
            {
               
                var bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(par));
                var builder = new StringBuilder();
                for (var i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                hashString = builder.ToString();
            }
            return hashString;
        }
    }
}
