/*
 * Holds one area record, read from a string-keyed row. The ID-like columns are converted to int
 * and the flags to bool.
 */
using System.Collections.Generic;
using DORROLOR.business;

namespace DORROLOR.model
{
    public class ALAN
    {
        public int ID { get; set; }
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public int KULLANICI_ID { get; set; }
        public bool DURUMU { get; set; }
        public bool ISLETME { get; set; }
        public int FIRMA_ID { get; set; }
        public int SUBE_ID { get; set; }
        public int AMBAR_ID { get; set; }
        public ALAN(){}
        /// <summary>
        /// All nine keys must be present. KODU and ACIKLAMASI are copied as they are, and the rest
        /// go through convert.
        /// </summary>
        public ALAN(Dictionary<string, string> d){
            this.ID = convert._to_int(d["ID"]);
            this.KODU = d["KODU"];
            this.ACIKLAMASI = d["ACIKLAMASI"];
            this.KULLANICI_ID = convert._to_int(d["KULLANICI_ID"]);
            this.DURUMU = convert._to_bool(d["DURUMU"]);
            this.ISLETME = convert._to_bool(d["ISLETME"]);
            this.FIRMA_ID = convert._to_int(d["FIRMA_ID"]);
            this.SUBE_ID = convert._to_int(d["SUBE_ID"]);
            this.AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
        }
    }
}
