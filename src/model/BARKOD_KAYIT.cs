/*
 * Holds one barcode registration that links an item and a unit to a barcode string, read from a
 * row of object values.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class BARKOD_KAYIT
    {
        public int ID { get; set; }
        public int BIRIM_ID { get; set; }
        public int ITEM_ID { get; set; }
        public string BARKOD { get; set; }       
        public string MARKA_KODU { get; set; }
        public BARKOD_KAYIT() { }
        /// <summary>
        /// MARKA_KODU is optional and becomes "" when the column is absent. The other four keys are
        /// required.
        /// </summary>
        public BARKOD_KAYIT(Dictionary<string, object> d)
        {
            ID = convert._to_int(d["ID"]);
            BIRIM_ID = convert._to_int(d["BIRIM_ID"]);
            ITEM_ID = convert._to_int(d["ITEM_ID"]);
            BARKOD = d["BARKOD"].ToString();
            MARKA_KODU = d.ContainsKey("MARKA_KODU") ? d["MARKA_KODU"].ToString() : "";
        }
    }
}
