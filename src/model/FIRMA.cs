/*
 * Holds a company's ID, code and title, set directly or read from a string dictionary.
 */
using DORROLOR.business;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace DORROLOR.model
{
    public class FIRMA
    {
        public int ID { get; set; }
        public string KODU { get; set; }
        public string FIRMA_UNVANI { get; set; }

        public FIRMA(int ID, string KODU)
        {
            this.ID = ID;
            this.KODU = KODU;
        }

        public FIRMA()
        {

        }

        /// <summary>
        /// Every key must be present, or a KeyNotFoundException is thrown; a non-numeric ID makes
        /// int.Parse throw a FormatException.
        /// </summary>
        public FIRMA(Dictionary<string, string> d)
        {
            ID = int.Parse(d["ID"]);
            KODU = d["KODU"];
            FIRMA_UNVANI = d["FIRMA_UNVANI"];
        }
    }
}
