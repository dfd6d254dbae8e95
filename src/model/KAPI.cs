/*
 * Holds one door record that points to its street through CADDE_ID, filled from a string-keyed row
 * where all five keys are required.
 */
using System.Collections.Generic;
using DORROLOR.business;

namespace DORROLOR.model
{    
    public class KAPI { public int ID { get; set; } public int CADDE_ID { get; set; } public string KODU { get; set; } public string ACIKLAMASI { get; set; } public int KULLANICI_ID{ get; set; }

        public KAPI(){}
        public KAPI(Dictionary<string, string> d){
            this.ID = convert._to_int(d["ID"]);
            this.CADDE_ID = convert._to_int(d["CADDE_ID"]);
            this.KODU = d["KODU"];
            this.ACIKLAMASI = d["ACIKLAMASI"];
            this.KULLANICI_ID = convert._to_int(d["KULLANICI_ID"]);
        }
    }
}
