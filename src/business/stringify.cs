/*
 * Static helpers for Unix-millisecond and packed time-of-day conversions, text and date
 * reformatting, parsing XML and form bodies into string dictionaries, random reset codes, and
 * hashing to lowercase hex. get_hexa_decimal is the shared last step of token, sha1 and sha512.
 * The only state kept between calls is static: the token key, drawn once per process, and the
 * decimal separator, read when the type loads. No method depends on another having run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using System.Security.Cryptography;
using System.Net;

namespace DORROLOR.business
{
    public class stringify
    {
        /// <summary>
        /// Builds a string by appending: con adds its argument to k and returns the same instance
        /// so calls can be chained, and k starts empty.
        /// </summary>
        private class _k_
        {
            public _k_ con(string a)
            {
                this.k += a;
                return this;
            }
            public string k { get; set; } = "";
        }

 

        public stringify()
        {

        }

        /// <summary>
        /// A freshly constructed NumberFormatInfo is culture-independent, so this holds the
        /// invariant separator rather than the current culture's one.
        /// </summary>
        public static string decimal_separator = new System.Globalization.NumberFormatInfo().NumberDecimalSeparator;

        public static string reset_code()
        {
            string reset_code = "";
            for (var i = 0; i < 6; i++)
            {
                // GetInt32's upper bound is exclusive, so each of the six characters is a capital
                // letter A to Z (codes 65 to 90).
                reset_code += (char)RandomNumberGenerator.GetInt32(65, 91);
            }

            return reset_code;
        }
        public static DateTime ltodt(long dt)
        {
            // Treats dt as milliseconds since the Unix epoch and returns a UTC value; for example,
            // 86400000 is one day after the epoch.
            DateTime ut = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime result = ut.AddMilliseconds(dt);

            return result;
        }
        public static Int64 dttol(DateTime dt)
        {
            var epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // ToUniversalTime treats Local and Unspecified values as local time before shifting
            // them, so only Utc values pass through unchanged. The cast then drops any fraction of
            // a millisecond. This is the inverse of ltodt.
            var diff = dt.ToUniversalTime().Subtract(epoch);
            var milliseconds = (Int64)diff.TotalMilliseconds;

            return milliseconds;
        }

        public static string utf8_encode(string str)
        {
            string Sonuc = string.Empty;
            byte[] b = new byte[str.Length];

            for (int i = 0; i < str.Length; i++)
            {
                // Keeps only the low eight bits of each char, so a string holding one UTF-8 byte
                // per char is decoded into the characters those bytes encode.
                b[i] = (byte)str[i];
            }

            Sonuc = System.Text.Encoding.UTF8.GetString(b, 0, b.Length);

            return Sonuc;
        }

        public static string to_base64(string val)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(val));
        }

        // A random key of this process signs the tokens, so a user's token cannot be worked out
        // from the user's id; after a restart the terminals log in again.
        private static readonly byte[] token_key = RandomNumberGenerator.GetBytes(32);

        public static string token(int KULLANICI_ID)
        {
            // Hashes the decimal form of the id with HMACSHA256 and returns 64 lowercase hex
            // digits. The same id gives the same token for the life of the process.
            return get_hexa_decimal(HMACSHA256.HashData(token_key, Encoding.UTF8.GetBytes(KULLANICI_ID.ToString())));
        }

        /// <summary>
        /// Packs the time of day as hour * 2^24 + minute * 2^16 + second * 2^8 and leaves the low
        /// eight bits zero. For 13:45:30 this is 218103808 + 2949120 + 7680 = 221060608. The date
        /// and milliseconds are dropped.
        /// </summary>
        public static long dt_to_saat(DateTime _dt)
        {
            //1 saat = 65536 * 256 (saat * 65536 * 256);
            //1 dakika = 65536 (dakika * 65536);
            //1 saniye = 256 (saniye * 256);

            return _dt.Hour * 65536 * 256 + _dt.Minute * 65536 + _dt.Second * 256;
        }

        public static string saat_to_dt(long sayi)
        {
            long saat = 0;
            long dakika = 0;
            long saniye = 0;

            // Unpacks what dt_to_saat built. For 221060608, sayi % 65536 is 7680, and the rest
            // divided by 65536 is 3373. So the hour is 3373 / 256 = 13 and the minute is 3373 - 13
            // * 256 = 45. The second is 7680 / 256 = 30, giving "13:45:30".
            saat = (sayi - sayi % 65536) / 65536 / 256;
            dakika = (sayi - sayi % 65536) / 65536 - ((sayi - sayi % 65536) / 65536 / 256 * 256);
            saniye = (sayi % 65536 - sayi % 65536 % 256) / 256;

            string dt = saat.ToString().PadLeft(2, '0') + ":" + dakika.ToString().PadLeft(2, '0') + ":" + saniye.ToString().PadLeft(2, '0');

            return dt;
        }

        public static string dt_convert(string dt)
        {
            // Expects the form dd.MM.yyyy HH:mm:ss with one space between the parts. A missing
            // part throws IndexOutOfRangeException and a non-number throws FormatException.
            string[] parts = dt.Split(" ");
            string date_part = parts[0];
            string time_part = parts[1];

            string[] date_values = date_part.Split(".");
            string[] time_values = time_part.Split(":");

            dt = new DateTime(int.Parse(date_values[2]), int.Parse(date_values[1]), int.Parse(date_values[0]),
                              int.Parse(time_values[0]), int.Parse(time_values[1]), int.Parse(time_values[2]))
                    .ToString(model.entity.dt_format);

            return dt;
        }

        //XML to DICTIONARY
        public static Dictionary<string, string> xml_to_dictionary(string data)
        {
            XDocument xDoc = XDocument.Parse(data);

            Dictionary<string, string> xmlFile = new Dictionary<string, string>();

            // Only leaf elements are taken, keyed by local name. A repeated name gets a suffix
            // appended to the already-suffixed key, so three Name leaves give Name, Name_0 and
            // Name_0_1.
            foreach (XElement el in xDoc.Descendants().Where(p => !p.HasElements))
            {
                int count = 0;
                string eName = el.Name.LocalName;

                while (xmlFile.ContainsKey(eName))
                    eName = (eName + "_" + count++);

                xmlFile.Add(eName, el.Value);
            }

            return xmlFile;
        }
        public static Dictionary<string, string> xml_to_dictionary_2(string data)
        {
            XElement xml = XElement.Parse(data);

            // Pairs the nth Name with the nth Value across all Key elements in document order. Zip
            // stops at the shorter list, and ToDictionary throws if a Name repeats.
            var names = xml.Elements("Key").Elements("Name").Select(n => n.Value);
            var values = xml.Elements("Key").Elements("Value").Select(v => v.Value);

            return names.Zip(values, (k, v) => new { k, v })
                        .ToDictionary(item => item.k, item => item.v);
        }
        public static Dictionary<string, string> from_form_data(string str)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            var kv_array = str.Split("&");

            foreach (var kv in kv_array)
            {
                if (string.IsNullOrEmpty(kv))
                    continue;

                // Splits on the first '=' only, so values may contain '='. A pair without '=' maps
                // to an empty string, and only the value is URL-decoded.
                var a = kv.Split("=", 2);

                // The first occurrence of a key wins; later duplicates are only written to the
                // console, undecoded.
                if (parameters.ContainsKey(a[0]))
                {
                    Console.WriteLine(a[0]);
                    Console.WriteLine(a.Length > 1 ? a[1] : "");
                }
                else
                {
                    parameters.Add(a[0], a.Length > 1 ? WebUtility.UrlDecode(a[1]) : "");
                }
            }

            return parameters;
        }

        public static string key()
        {
            // con appends to an empty k, so key and salt return their literals unchanged.
            return new _k_().con("KEY_PLACEHOLDER")
                            .k;
        }

        public static string salt()

        {
            return new _k_().con("SALT_PLACEHOLDER")
                            .k;
        }
        public static String sha1(String data)
        {
            // Registering the code-pages provider lets GetEncoding find ISO-8859-9 on .NET Core.
            // Because the input is encoded as that single-byte code page, non-ASCII text hashes
            // differently than it would as UTF-8.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            var provider = new SHA1CryptoServiceProvider();
            var encoding = System.Text.Encoding.GetEncoding("ISO-8859-9");

            byte[] bytes_data = encoding.GetBytes(data);

            byte[] hash = provider.ComputeHash(bytes_data);

            String hash_data = get_hexa_decimal(hash);

            return hash_data;

        }
        public static String sha512(String data)
        {
            SHA512 shaM = new SHA512Managed();

            var bytes_data = System.Text.Encoding.UTF8.GetBytes(data);

            var hash = shaM.ComputeHash(bytes_data);

            String hash_data = get_hexa_decimal(hash);

            return hash_data;
        }
        public static String get_hexa_decimal(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i <= bytes.Length - 1; i++)
            {
                // {0,2:x} right-aligns lowercase hex in two places, and the padding space then
                // becomes a zero, so 10 gives "0a" and 255 gives "ff".
                builder.Append(string.Format("{0,2:x}", bytes[i]).Replace(" ", "0"));
            }
            return builder.ToString();
        }
    }
}
