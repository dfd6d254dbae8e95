/*
 * Turns a counted entry into a SAYIM_CLIENT row, either from a string dictionary or from a
 * counting_item_dto_client sent with a header ID. Both paths store OKUNMA_TARIHI as text in
 * entity.dt_format. The dictionary path stamps the current time, while the DTO path converts the
 * DTO's long dt value through stringify.ltodt.
 */
using System;
using System.Collections.Generic;

using DORROLOR.business;

namespace DORROLOR.model
{
    public class SAYIM_CLIENT
    {
        public int BASLIK_ID { get; set; }
        public int? ADRES_ID { get; set; }
        public double SAYILAN_M { get; set; }
        public string kodu { get; set; }
        public string LOT_NO { get; set; }
        public string SKT { get; set; } = "";
        public string OKUNMA_TARIHI { get; set; }

        public SAYIM_CLIENT()
        {

        }

        public SAYIM_CLIENT(Dictionary<string, string> d)
        {
            this.BASLIK_ID = convert._to_int(d["BASLIK_ID"]);
            // ADRES_ID and LOT_NO are optional keys that become null and an empty string when
            // absent; BASLIK_ID, SAYILAN_M and kodu are required.
            this.ADRES_ID = ((d.ContainsKey("ADRES_ID")) ? convert._to_int_(d["ADRES_ID"]) : null);
            this.SAYILAN_M = convert._to_double(d["SAYILAN_M"]);
            this.kodu = d["kodu"].ToString();
            this.LOT_NO = d.ContainsKey("LOT_NO") ? d["LOT_NO"].ToString() : "";
            this.OKUNMA_TARIHI = DateTime.Now.ToString(entity.dt_format);
        }

        public SAYIM_CLIENT(int BASLIK_ID, counting_item_dto_client item)
        {
            this.BASLIK_ID = BASLIK_ID;
            this.ADRES_ID = item.address_id;
            this.SAYILAN_M = item.amount;
            this.kodu = item.barcode;
            this.LOT_NO = item.lot;
            // Only this constructor sets SKT; the dictionary constructor leaves it at its
            // empty-string default.
            this.SKT = item.exp_date;
            this.OKUNMA_TARIHI = stringify.ltodt(item.dt).ToString(entity.dt_format); 
        }

    }

    public class counting_item_dto_client     
    {

        public string id { get; set; }
        public string code { get; set; }
        public int? address_id { get; set; }
        public string barcode { get; set; }
        public double amount { get; set; }
        public string lot { get; set; }
        public string exp_date { get; set; }
        public long dt { get; set; }

        public counting_item_dto_client()
        {

        }

    }

}
