/*
 * Holds one warehouse record, read from a string-keyed row. An optional FIS_NO is passed in
 * alongside the row. AKTIF_MI is true unless the row says otherwise.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class AMBAR
    {
        public int ID { get; set; }
        public int FIRMA_ID { get; set; }
        public int SUBE_ID { get; set; }
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public int TYPE { get; set; }
        public string MARKA { get; set; }
        public string MODEL { get; set; }
        public int YIL { get; set; }
        public string PLAKA { get; set; }
        public bool ADRESLEMELI_TAKIP { get; set; }
        public string LOGO_KODU { get; set; }
        public bool AKTIF_MI { get; set; }
        public string FIS_NO { get; set; }
        public AMBAR() { }
        /// <summary>
        /// MARKA and PLAKA are not read from d and stay null. Every other column used here must
        /// exist except AKTIF_MI.
        /// </summary>
        public AMBAR(Dictionary<string, string> d, string FIS_NO = "")
        {
            ID = convert._to_int(d["ID"]);
            FIRMA_ID = convert._to_int(d["FIRMA_ID"]);
            SUBE_ID = convert._to_int(d["SUBE_ID"]);
            KODU = d["KODU"];
            ACIKLAMASI = d["ACIKLAMASI"];
            TYPE = convert._to_int(d["TYPE"]);
            MODEL = d["MODEL"];
            YIL = convert._to_int(d["YIL"]);            
            ADRESLEMELI_TAKIP = convert._to_bool(d["ADRESLEMELI_TAKIP"]);
            LOGO_KODU = d["LOGO_KODU"];
            // A row without AKTIF_MI counts as active.
            if (d.ContainsKey("AKTIF_MI")) AKTIF_MI = convert._to_bool(d["AKTIF_MI"]);
            else AKTIF_MI = true;
            // Taken from the parameter, not from d, and defaults to "".
            this.FIS_NO = FIS_NO;
        }
    }
}
