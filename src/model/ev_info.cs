/*
 * Holds a name, lot number and expiry date, each taken with ToString from a row with those three
 * keys. exp_date stays text and is not parsed.
 */
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class ev_info
    {
        public string name { get; set; }
        public string lot_no { get; set; }
        public string exp_date { get; set; }
        public ev_info(Dictionary<string, object> d)
        {
            name = d["name"].ToString();
            lot_no = d["lot_no"].ToString();
            exp_date = d["exp_date"].ToString();
        }
    }
}
