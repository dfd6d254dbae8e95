/*
 * Two lot-count models read the same row keys. SERILOT_SAYIMI keeps the column names, while
 * lot_counting renames them (SAYIM_SATIR_ID to counting_row_id, MIKTAR to amount, SKT to
 * exp_date). Both dictionary constructors need every key and call ToString on LOT_NO and GUI.
 */
using System;
using System.Collections.Generic;
using DORROLOR.business;
using DORROLOR.data;

namespace DORROLOR.model
{
    public class SERILOT_SAYIMI
    {
        public int ID { get; set; }
        public int SAYIM_SATIR_ID { get; set; }
        public double MIKTAR { get; set; }
        public String LOT_NO { get; set; }
        public DateTime SKT { get; set; }
        public String GUI { get; set; }

        public SERILOT_SAYIMI() { }
        /// <summary>
        /// Builds an unsaved count from quantity and lot only. ID and SAYIM_SATIR_ID stay 0, SKT
        /// stays default(DateTime), and GUI stays null.
        /// </summary>
        public SERILOT_SAYIMI(double MIKTAR, String LOT_NO)
        {
            this.MIKTAR = MIKTAR;
            this.LOT_NO = LOT_NO;
        }
        public SERILOT_SAYIMI(Dictionary<string, object> d)
        {
            ID = convert._to_int(d["ID"]);
            SAYIM_SATIR_ID = convert._to_int(d["SAYIM_SATIR_ID"]);
            MIKTAR =convert._to_double(d["MIKTAR"]);
            LOT_NO = d["LOT_NO"].ToString();
            SKT = convert._to_datetime(d["SKT"]);
            GUI = d["GUI"].ToString();
        }
    }

    public class lot_counting
    {
        public int id { get; set; }
        public int counting_row_id { get; set; }
        public double amount { get; set; }
        public String lot_no { get; set; }
        public DateTime exp_date { get; set; }
        public String GUI { get; set; }


        public lot_counting() { }
        public lot_counting(Dictionary<string, object> d)
        {
            id = convert._to_int(d["ID"]);
            counting_row_id = convert._to_int(d["SAYIM_SATIR_ID"]);
            amount = convert._to_double(d["MIKTAR"]);
            lot_no = d["LOT_NO"].ToString();
            exp_date = convert._to_datetime(d["SKT"]);
            GUI = d["GUI"].ToString();
        }
    }
}
