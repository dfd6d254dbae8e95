/*
 * Maps an object dictionary into a record that links a BUNDLE_ID to a MALZEME_ID, with a MIKTAR
 * and a MALZEME_BIRIM_ID.
 */
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class BUNDLE_MALZEME
    {
        public int ID { get; set; }
        public int BUNDLE_ID { get; set; }
        public int MALZEME_ID { get; set; }
        public string KODU { get; set; }
        public double MIKTAR { get; set; }
        public int MALZEME_BIRIM_ID { get; set; }
        public BUNDLE_MALZEME() { }
        /// <summary>
        /// Every key except KODU is required. A missing KODU becomes an empty string, while any
        /// other missing key makes the indexer throw KeyNotFoundException.
        /// </summary>
        public BUNDLE_MALZEME(Dictionary<string, object> d)
        {
            ID = business.convert._to_int(d["ID"]);
            BUNDLE_ID = business.convert._to_int(d["BUNDLE_ID"]);
            MALZEME_ID = business.convert._to_int(d["MALZEME_ID"]);
            KODU = d.ContainsKey("KODU") ? d["KODU"].ToString() : "";
            MIKTAR = business.convert._to_double(d["MIKTAR"]);
            MALZEME_BIRIM_ID = business.convert._to_int(d["MALZEME_BIRIM_ID"]);
        }
    }
}
