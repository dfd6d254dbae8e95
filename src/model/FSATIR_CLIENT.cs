/*
 * Carries one row of a client-side line list, built in one of three ways: copied from another row,
 * mapped from a waybill item, or read from a dictionary of column values. Each way fills a
 * different set of fields. Any field a way skips keeps its default of 0 or null.
 */
using System.Collections.Generic;
using System.Web;
using DORROLOR.business;

namespace DORROLOR.model
{
    public class FSATIR_CLIENT
    {
        public int ID { get; set; }
        public int ITEM_ID { get; set; }
        public int BIRIM_ID { get; set; }
        public int SIPARIS_SATIR_ID { get; set; }
        public int? ADRES_ID { get; set; }
        public string LOT_NO { get; set; }
        public string SKT { get; set; }
        public double MIKTAR { get; set; }
        public double YM { get; set; }
        public double CARPAN1 { get; set; }
        public double CARPAN2 { get; set; }
        public int BUNDLE_ID { get; set; }
        public int? AMBAR_ID { get; set; }
        public string scanned_code { get; set; }
        public string KUTO_NO { get; set; }

        public FSATIR_CLIENT()
        {

        }

        /// <summary>
        /// Only type 0 copies anything; any other value returns an object with every field at its
        /// default. AMBAR_ID, SKT and KUTO_NO are never copied.
        /// </summary>
        public FSATIR_CLIENT(FSATIR_CLIENT _FSATIR_CLIENT, int type)
        {
            if (type == 0)
            {
                ID = _FSATIR_CLIENT.ID;
                SIPARIS_SATIR_ID = _FSATIR_CLIENT.SIPARIS_SATIR_ID;
                ITEM_ID = _FSATIR_CLIENT.ITEM_ID;
                BIRIM_ID = _FSATIR_CLIENT.BIRIM_ID;
                ADRES_ID = _FSATIR_CLIENT.ADRES_ID;
                LOT_NO = _FSATIR_CLIENT.LOT_NO;
                CARPAN1 = _FSATIR_CLIENT.CARPAN1;
                CARPAN2 = _FSATIR_CLIENT.CARPAN2;
                BUNDLE_ID = _FSATIR_CLIENT.BUNDLE_ID;
                MIKTAR = _FSATIR_CLIENT.MIKTAR;
                // YM is seeded from the source's MIKTAR, not its YM, so a source with MIKTAR 5 and
                // YM 3 yields YM 5.
                YM = _FSATIR_CLIENT.MIKTAR;
                scanned_code = _FSATIR_CLIENT.scanned_code;
            }
        }

        public FSATIR_CLIENT(waybill_item_dto_set _waybill)
        {
            // task_item_id is nullable and .Value throws InvalidOperationException when it has no
            // value, so every waybill item passed here must carry one.
            SIPARIS_SATIR_ID = _waybill.task_item_id.Value;
            ITEM_ID = _waybill.stuff_id;
            BIRIM_ID = _waybill.unit_id;
            ADRES_ID = _waybill.address_id;
            LOT_NO = _waybill.lot_no;
            CARPAN1 = _waybill.factor_1;
            CARPAN2 = _waybill.factor_2;
            BUNDLE_ID = _waybill.bundle_id;
            MIKTAR = _waybill.amount;
            YM = _waybill.amount;
            scanned_code = _waybill.scanned_code;
        }

        /// <summary>
        /// SIPARIS_SATIR_ID, SKT and KUTO_NO are not read and stay at their defaults. LOT_NO and
        /// scanned_code call ToString directly, so a null value for either throws.
        /// </summary>
        public FSATIR_CLIENT(Dictionary<string, object> d)
        {
            ID = convert._to_int(d["ID"]);
            AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
            ITEM_ID = convert._to_int(d["ITEM_ID"]);
            BIRIM_ID = convert._to_int(d["BIRIM_ID"]);
            ADRES_ID = convert._to_int_(d["ADRES_ID"]);
            LOT_NO = d["LOT_NO"].ToString();
            MIKTAR = convert._to_double(d["MIKTAR"]);
            YM = convert._to_double(d["YM"]);
            CARPAN1 = convert._to_double(d["CARPAN1"]);
            CARPAN2 = convert._to_double(d["CARPAN2"]);
            BUNDLE_ID = convert._to_int(d["BUNDLE_ID"]);
            scanned_code = d["scanned_code"].ToString();
        }
    }
}
