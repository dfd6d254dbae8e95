/*
 * Holds one record of an ID, an ODEME_ID and a DATA string, built either empty or from a string
 * dictionary in which all three keys must be present.
 */
using System.Collections.Generic;

using DORROLOR.business;

namespace DORROLOR.model
{
    public class ODEME_EVRAK
    {
        public int ID { get; set; }
        public int ODEME_ID { get; set; }
        public string DATA { get; set; }

        public ODEME_EVRAK()
        {

        }

        public ODEME_EVRAK(Dictionary<string,string> d)
        {
            this.ID = convert._to_int(d["ID"]);
            this.ODEME_ID = convert._to_int(d["ODEME_ID"]);
            this.DATA = (d["DATA"]);
        }
    }
}
