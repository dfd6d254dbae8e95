/*
 * Maps a dictionary of strings into ID, DURUMU, KATEGORI_ID, KODU, ACIKLAMASI and KULLANICI_ID.
 */
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class BUNDLE
    {
        public int ID { get; set; }
        public int DURUMU { get; set; }
        public int KATEGORI_ID { get; set; }
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public int KULLANICI_ID { get; set; }
        public BUNDLE() { }
        /// <summary>
        /// All six keys are required. KODU and ACIKLAMASI are taken as the stored strings, without
        /// ToString, so a null value passes through as null.
        /// </summary>
        public BUNDLE(Dictionary<string, string> d)
        {
            ID = business.convert._to_int(d["ID"]);
            DURUMU = business.convert._to_int(d["DURUMU"]);
            KATEGORI_ID = business.convert._to_int(d["KATEGORI_ID"]);
            KODU = d["KODU"];
            ACIKLAMASI = d["ACIKLAMASI"];
            KULLANICI_ID = business.convert._to_int(d["KULLANICI_ID"]);
        }
    }

}
