/*
 * Holds one floor record that points to its door through KAPI_ID, filled from a string-keyed row
 * where all five keys are required.
 */
using System.Collections.Generic;
using DORROLOR.business;

namespace DORROLOR.model
{
    public class KAT
    {
        public int ID { get; set; }
        public int KAPI_ID { get; set; }
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public int KULLANICI_ID { get; set; }
        public KAT(){}
        public KAT(Dictionary<string, string> d){
            this.ID = convert._to_int(d["ID"]);
            this.KAPI_ID = convert._to_int(d["KAPI_ID"]);
            this.KODU = d["KODU"];
            this.ACIKLAMASI = d["ACIKLAMASI"];
            this.KULLANICI_ID = convert._to_int(d["KULLANICI_ID"]);
        }
    }
}
