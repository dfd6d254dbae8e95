/*
 * Holds one SAYIM_S row built from an object dictionary. ADRES_ID is optional and becomes null
 * when its key is absent, while ID, BASLIK_ID, BIRIM_ID, KULLANICI_ID and SAYILAN_M must all be
 * present.
 */
using System.Collections.Generic;

using DORROLOR.business;

namespace DORROLOR.model
{
    public class SAYIM_S
    {

        public int ID { get; set; }
        public int BASLIK_ID { get; set; }
        public int BIRIM_ID { get; set; }
        public int KULLANICI_ID { get; set; }
        /// <summary>
        /// Nullable, so a row with no address reads as null rather than zero.
        /// </summary>
        public int? ADRES_ID { get; set; }

        public double SAYILAN_M { get; set; }

        public string GUI { get; set; }

        public int SIL { get; set; }

        public double MIKTAR { get; set; }

        public SAYIM_S()
        {

        }

        public SAYIM_S(Dictionary<string, object> d)
        {
            this.ID = convert._to_int(d["ID"]);
            this.BASLIK_ID = convert._to_int(d["BASLIK_ID"]);
            this.BIRIM_ID = convert._to_int(d["BIRIM_ID"]);
            this.KULLANICI_ID = convert._to_int(d["KULLANICI_ID"]);
            this.ADRES_ID = ((d.ContainsKey("ADRES_ID")) ? convert._to_int_(d["ADRES_ID"]) : null);
            this.SAYILAN_M = convert._to_double(d["SAYILAN_M"]);
        }
    }
}
