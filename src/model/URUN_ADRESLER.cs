/*
 * Maps a row linking URUN_ID to BOLUM_ID. Unlike the other models, its constructor takes
 * Dictionary<string,string>, so callers must pass string values.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class URUN_ADRESLER
    {
        public URUN_ADRESLER()
        {}
        public URUN_ADRESLER(Dictionary<string,string> d)
        {
            ID = convert._to_int( d["ID"] );
            URUN_ID = convert._to_int(d["URUN_ID"]);
            BOLUM_ID = convert._to_int(d["BOLUM_ID"]);
        }
        public int ID { get; set; }
        public int URUN_ID { get; set; }
        public int BOLUM_ID { get; set; }
    }
}
