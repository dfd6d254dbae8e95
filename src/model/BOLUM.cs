/*
 * Holds one section record, read from a string-keyed row. The KAT_ID column links it to a floor
 * record.
 */
using System.Collections.Generic;
using DORROLOR.business;

namespace DORROLOR.model
{    
    public class BOLUM
    {
        public int ID { get; set; }
        public int KAT_ID { get; set; }
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public int KULLANICI_ID { get; set; }
        public string BARKOD { get; set; }
        public BOLUM(){}
        /// <summary>
        /// All six keys are required. ID, KAT_ID and KULLANICI_ID are converted to int, and the
        /// rest are copied.
        /// </summary>
        public BOLUM(Dictionary<string, string> d){
            this.ID = convert._to_int(d["ID"]);
            this.KAT_ID = convert._to_int(d["KAT_ID"]);
            this.KODU = d["KODU"];
            this.ACIKLAMASI = d["ACIKLAMASI"];
            this.KULLANICI_ID = convert._to_int(d["KULLANICI_ID"]);
            this.BARKOD = d["BARKOD"];
        }
    }
}
