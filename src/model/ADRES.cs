/*
 * Holds one storage address, with its location parts as plain strings, filled from a string-keyed
 * row. IS_ACIK starts as true and changes only when the row carries that column.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class ADRES
    {


        public int ID { get; set; }
        public int BOLUM_ID { get; set; }
        public string BARKOD { get; set; }
        public string BOLUM { get; set; }
        public string KAT { get; set; }
        public string KAPI { get; set; }
        public string CADDE { get; set; }
        public string ALAN { get; set; }
        public string AMBAR { get; set; }
        public bool IS_ACIK { get; set; } = true;
        public ADRES()
        {

        }
        /// <summary>
        /// Every key except IS_ACIK must exist in d, or the indexer throws KeyNotFoundException.
        /// </summary>
        public ADRES(Dictionary<string, string> d)
        {
            this.ID = convert._to_int(d["ID"]);
            this.BOLUM_ID = convert._to_int(d["BOLUM_ID"]);
            this.BARKOD = d["BARKOD"];
            this.BOLUM = d["BOLUM"];
            this.KAT = d["KAT"];
            this.KAPI = d["KAPI"];
            this.CADDE = d["CADDE"];
            this.ALAN = d["ALAN"];
            this.AMBAR = d["AMBAR"];

            // If IS_ACIK is absent, the initializer's true is kept.
            if (d.ContainsKey("IS_ACIK")) this.IS_ACIK = convert._to_bool(d["IS_ACIK"]);

        }
    }
}
