/*
 * Holds one street record that points to its area through ALAN_ID, read from a string-keyed row.
 */
using System.Collections.Generic;
using DORROLOR.business;

namespace DORROLOR.model
{    
    public class CADDE
    {
        public int ID { get; set; }
        public int ALAN_ID { get; set; }
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public int KULLANICI_ID { get; set; }
        public CADDE() { }
        /// <summary>
        /// Requires all five keys. A missing one throws KeyNotFoundException.
        /// </summary>
        public CADDE(Dictionary<string, string> d) {   
            this.ID = convert._to_int(d["ID"]);
            this.ALAN_ID = convert._to_int(d["ALAN_ID"]);
            this.KODU = d["KODU"];
            this.ACIKLAMASI = d["ACIKLAMASI"];
            this.KULLANICI_ID = convert._to_int(d["KULLANICI_ID"]);
        }
    }
}
