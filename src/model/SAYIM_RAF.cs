/*
 * Reads a SAYIM_RAF row from a string dictionary with int.Parse and bool.Parse instead of the
 * convert helpers, so each value must be well-formed text.
 */
using System.Collections.Generic;

using DORROLOR.business;

namespace DORROLOR.model
{
    public class SAYIM_RAF
    {
        public int ID { get; set; }
        public int PERSONEL_ID { get; set; }
        public int SAYIM_ID { get; set; }
        public int BOLUM_ID { get; set; }
        public bool ACIK_MI { get; set; }

        public SAYIM_RAF()
        {

        }

        public SAYIM_RAF(Dictionary<string, string> d)
        {
            this.ID = int.Parse(d["ID"]);
            this.PERSONEL_ID = int.Parse(d["PERSONEL_ID"]);
            this.BOLUM_ID = int.Parse(d["BOLUM_ID"]);
            this.SAYIM_ID = int.Parse(d["SAYIM_ID"]);
            // bool.Parse accepts only true or false, in any letter case; text such as 1 throws
            // FormatException.
            this.ACIK_MI = bool.Parse(d["ACIK_MI"]);
        }
    }
}
