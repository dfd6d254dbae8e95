/*
 * Holds one picking line in two parallel classes, one with Turkish and one with English property
 * names. Each class has two constructors for two row shapes. One shape carries ITEM_ID, units and
 * a VARMI count, with the box number passed in. The other shape carries ID and KUTU_NO. Every
 * instance gets a fresh GUID, so two objects built from the same row never share one.
 */
using DORROLOR.business;
using System;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class AYIRMA
    {
        public string GUID { get; set; }
        public int ITEM_ID { get; set; }
        public int ANABIRIM_ID { get; set; }
        public int BIRIM_ID { get; set; }
        public bool VARMI { get; set; }
        public DateTime SKT { get; set; }       
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public string LOT_NO { get; set; }
        public string KOLI_NO { get; set; }
        public string KUTU_NO { get; set; }
        public object Sil { get; set; }
        public AYIRMA() { }
        /// <summary>
        /// Reads the item-level row. The caller supplies KUTU_NO because this row shape has no such
        /// column.
        /// </summary>
        public AYIRMA(Dictionary<string,object>d,string KUTU_NO)
        {
            this.ITEM_ID = convert._to_int(d["ITEM_ID"]);
            this.ANABIRIM_ID = convert._to_int(d["ANABIRIM_ID"]);
            this.BIRIM_ID = convert._to_int(d["BIRIM_ID"]);
            // Any count above zero means true. For example, 2 gives true, while 0 or a negative
            // value gives false.
            this.VARMI = convert._to_int(d["VARMI"])>0;
            this.SKT = convert._to_datetime(d["SKT"]);
            this.KODU = d["KODU"].ToString();
            this.ACIKLAMASI = d["ACIKLAMASI"].ToString();
            // KOLI_NO and LOT_NO both come from the LOT_NO column, so they always match after this
            // constructor.
            this.KOLI_NO = d["LOT_NO"].ToString();
            this.LOT_NO = d["LOT_NO"].ToString();
            this.KUTU_NO = KUTU_NO;
            this.GUID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// ITEM_ID is read from the ID column here. BIRIM_ID, VARMI, LOT_NO and KOLI_NO keep their
        /// defaults, and Sil is set by neither constructor.
        /// </summary>
        public AYIRMA(Dictionary<string, object> d)
        {
            this.ITEM_ID = convert._to_int(d["ID"]);
            this.ANABIRIM_ID = convert._to_int(d["ANABIRIM_ID"]);
            this.KODU = d["KODU"].ToString();
            this.ACIKLAMASI = d["ACIKLAMASI"].ToString();
            this.SKT = convert._to_datetime(d["SKT"]);
            this.KUTU_NO = d["KUTU_NO"].ToString();
            this.GUID = Guid.NewGuid().ToString();
        }
    }











    public class separation
    {
        public string guid { get; set; }
        public int stuff_id { get; set; }
        public int main_unit_id { get; set; }
        public int unit_id { get; set; }
        public bool exist { get; set; }
        public DateTime exp_date { get; set; }
        public string code { get; set; }
        public string desc { get; set; }
        public string lot_no { get; set; }
        public string package_no { get; set; }
        public string box_no { get; set; }
        public object delete { get; set; }        
        public separation() { }
        /// <summary>
        /// Mirrors AYIRMA's four-argument constructor, field by field, with English names.
        /// </summary>
        public separation(Dictionary<string, object> d, string box_no)
        {
            this.stuff_id = convert._to_int(d["ITEM_ID"]);
            this.main_unit_id = convert._to_int(d["ANABIRIM_ID"]);
            this.unit_id = convert._to_int(d["BIRIM_ID"]);
            // Same rule as AYIRMA.VARMI: only a count above zero gives true.
            this.exist = convert._to_int(d["VARMI"]) > 0;
            this.exp_date = convert._to_datetime(d["SKT"]);
            this.code = d["KODU"].ToString();
            this.desc = d["ACIKLAMASI"].ToString();
            // package_no and lot_no both take the LOT_NO column.
            this.package_no = d["LOT_NO"].ToString();
            this.lot_no = d["LOT_NO"].ToString();
            this.box_no = box_no;
            this.guid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Here box_no is taken from KUTU_NO, and package_no stays null.
        /// </summary>
        public separation(Dictionary<string, object> d)
        {
            this.stuff_id = convert._to_int(d["ID"]);
            this.main_unit_id = convert._to_int(d["ANABIRIM_ID"]);
            this.code = d["KODU"].ToString();
            this.desc = d["ACIKLAMASI"].ToString();
            this.exp_date = convert._to_datetime(d["SKT"]);
            this.box_no = d["KUTU_NO"].ToString();
            this.guid = Guid.NewGuid().ToString();
        }
    }
}
