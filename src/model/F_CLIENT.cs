/*
 * Represents a client request whose settings and two JSON-encoded row arrays arrive as a string
 * dictionary. The constructor converts each setting and deserialises both arrays into
 * FSATIR_CLIENT rows.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SqlClient;
using DORROLOR.business;

namespace DORROLOR.model
{
    public class F_CLIENT
    {
        public string FIS_NO { get; set; }
        public int BASLIK_ID { get; set; }
        public bool check_bundle { get; set; }
        public bool depo_transfer_fast { get; set; }
        public bool shipment_ev { get; set; }
        public int AMBAR_ID2 { get; set; }
        public FSATIR_CLIENT[] FSATIRs { get; set; }
        public FSATIR_CLIENT[] FSATIRs_t { get; set; }

        public F_CLIENT()
        {
        }

        public F_CLIENT(Dictionary<string, string> d)
        {
            // FIS_NO, BASLIK_ID and shipment_ev fall back to "", 0 and false when their key is
            // absent. The other five keys are read unchecked, so a missing one throws
            // KeyNotFoundException.
            FIS_NO = (d.ContainsKey("FIS_NO"))? d["FIS_NO"] : "";
            BASLIK_ID = (d.ContainsKey("BASLIK_ID")) ?  convert._to_int(d["BASLIK_ID"]) : 0;
            check_bundle = convert._to_bool(d["check_bundle"]);
            shipment_ev = (d.ContainsKey("shipment_ev")) ? convert._to_bool(d["shipment_ev"]) : false;
            depo_transfer_fast = convert._to_bool(d["depo_transfer_fast"]);
            AMBAR_ID2 = convert._to_int(d["AMBAR_ID2"]);
            FSATIRs = JsonConvert.DeserializeObject<FSATIR_CLIENT[]>(d["FSATIRs"]);
            FSATIRs_t = JsonConvert.DeserializeObject<FSATIR_CLIENT[]>(d["FSATIRs_t"]);
        }
    }
}
