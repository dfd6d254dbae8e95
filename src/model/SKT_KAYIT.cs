/*
 * Holds one SKT row linking CARI_ID and ITEM_ID to an integer SKT. It is filled from a
 * column-keyed dictionary, and a missing key throws KeyNotFoundException.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class SKT_KAYIT
    {
        public SKT_KAYIT() { }
        public SKT_KAYIT(Dictionary<string,object> d)
        {
            ID = convert._to_int(d["ID"]);
            CARI_ID = convert._to_int(d["CARI_ID"]);
            ITEM_ID = convert._to_int(d["ITEM_ID"]);
            SKT = convert._to_int(d["SKT"]);
        }
        public int ID { get; set; }
        public int CARI_ID { get; set; }
        public int ITEM_ID { get; set; }
        public int SKT { get; set; }
    }
}
