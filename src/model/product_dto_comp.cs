/*
 * Fills the product_dto_comp transfer object along four paths. One reads a stock row, where
 * missing quantity keys become marker values. One reads a lot row and flags it with is_party. One
 * copies a waybill_item_dto_set line together with its order ID. The last builds a single unit
 * from an AYIRMA record. Each path fills a different subset of fields and leaves the rest at their
 * defaults, so callers should read only the fields their path sets.
 */
using System.Collections.Generic;

using DORROLOR.business;

namespace DORROLOR.model
{
    public class product_dto_comp
    {
        public int id { get; set; }

        public int unit_id { get; set; }
        public int stuff_id { get; set; }

        public string barcode { get; set; }

        public string category { get; set; }
        public string code { get; set; }
        public string title { get; set; }

        public string exp_dt { get; set; }

        public string unit_ { get; set; }

        public double factor_1 { get; set; }
        public double factor_2 { get; set; }

        public double amount_depo { get; set; }
        public double ? amount_address { get; set; }
        public double ? amount_lot { get; set; }
        public double amount { get; set; }

        public bool is_party { get; set; }

        public bool has_party { get; set; }

        public string lot_no { get; set; }
        public string lot { get; set; }
        public string spec_code_2 { get; set; }
        public string box_no { get; set; }
        public int? address_id { get; set; }
        public int? order_id { get; set; }
        public int? order_item_id { get; set; }

        public product_dto_comp()
        {

        }
        public product_dto_comp(Dictionary<string, object> d)
        {
            this.id = convert._to_int(d["ID"]);

            this.unit_id    = convert._to_int(d["BIRIM_ID"]);
            this.stuff_id = convert._to_int(d["ITEM_ID"]);

            this.barcode = d.ContainsKey("BARKOD") ? d["BARKOD"].ToString() : "";

            this.category = d["KATEGORI"].ToString();
            this.code = d["KODU"].ToString();
            this.title = d["ACIKLAMASI"].ToString();

            this.lot_no = d.ContainsKey("LOT_NO") ? d["LOT_NO"].ToString() : "";
            this.exp_dt = d.ContainsKey("SKT") ? d["SKT"].ToString() : "";

            this.unit_ = d["BIRIM"].ToString();

            this.factor_1 = convert._to_double(d["CARPAN1"]);
            this.factor_2 = convert._to_double(d["CARPAN2"]);

            this.spec_code_2 = d.ContainsKey("OZELKODU2") ? d["OZELKODU2"].ToString() : "";

            // A missing MIKTAR_DEPO yields -1, while a missing MIKTAR_ADRES or MIKTAR_LOT yields
            // null. An absent depot amount is therefore told apart from zero by the negative
            // value, and the other two by null.
            this.amount_depo =  d.ContainsKey("MIKTAR_DEPO") ? convert._to_double(d["MIKTAR_DEPO"]) : -1;
            this.amount_address = (d.ContainsKey("MIKTAR_ADRES") ? convert._to_double(d["MIKTAR_ADRES"]) : null);
            this.amount_lot = (d.ContainsKey("MIKTAR_LOT") ? convert._to_double(d["MIKTAR_LOT"]) : null);

            // has_party is true only when SERI_LOT converts to exactly 1; a value of 0 or 2 gives
            // false.
            this.has_party = convert._to_int(d["SERI_LOT"]) == 1;
            this.is_party = false;
        }

        /// <summary>
        /// Choosing this overload sets is_party to true. MIKTAR fills amount_depo, and a missing
        /// MIKTAR_LOT gives -1 here rather than the null the other dictionary constructor uses.
        /// </summary>
        public product_dto_comp(Dictionary<string, object> d, bool party)
        {
            this.id = d.ContainsKey("ID") ? convert._to_int(d["ID"]) : 0;

            this.category = d.ContainsKey("KATEGORI") ? d["KATEGORI"].ToString() : "";

            this.amount_depo = convert._to_double(d["MIKTAR"]);
            this.amount_lot = (d.ContainsKey("MIKTAR_LOT") ? convert._to_double(d["MIKTAR_LOT"]) : -1);
            this.lot_no = d["LOT_NO"].ToString();
            this.title = d["ACIKLAMASI"].ToString();
            this.code = d["KODU"].ToString();
            this.unit_ = d["BIRIM"].ToString();
            this.unit_id = convert._to_int(d["BIRIM_ID"]);
            this.stuff_id = convert._to_int(d["ITEM_ID"]);
            this.factor_1 = convert._to_double(d["CARPAN1"]);
            this.factor_2 = convert._to_double(d["CARPAN2"]);
            this.spec_code_2 = d["OZELKODU2"].ToString();

            // The first constructor copies SKT text as it is; this one parses it and rewrites it
            // with entity.date_format.
            this.exp_dt = d.ContainsKey("SKT") ? convert._to_datetime(d["SKT"]).ToString(entity.date_format) : "";

            this.has_party = convert._to_int(d["SERI_LOT"]) == 1;
            this.is_party = true;

        }

        /// <summary>
        /// Copies the waybill line fields one to one, taking order_item_id from task_item_id; text
        /// fields such as code and title stay null.
        /// </summary>
        public product_dto_comp(waybill_item_dto_set x, int? order_id)
        {
            address_id = x.address_id;
            amount = x.amount;
            exp_dt = x.exp_date;
            factor_1 = x.factor_1;
            factor_2 = x.factor_2;
            lot_no = x.lot_no;
            stuff_id = x.stuff_id;
            this.order_id = order_id;
            order_item_id = x.task_item_id;
            unit_id = x.unit_id;
        }

        /// <summary>
        /// Follows the AYIRMA constructor of SERILOT_VIEW. amount is 1 and unit_id comes from
        /// ANABIRIM_ID, while unit_, factor_1 and factor_2 come from the unit row fetched for
        /// firma_kod by _AYIRMA.BIRIM_ID. Both has_party and is_party are set.
        /// </summary>
        public product_dto_comp (string firma_kod, AYIRMA _AYIRMA, string KUTO_NO)
        {
            amount = 1;
            box_no = KUTO_NO;
            lot_no = _AYIRMA.LOT_NO;
            has_party = true;
            
            stuff_id = _AYIRMA.ITEM_ID;
            title = _AYIRMA.ACIKLAMASI;

            unit_id = _AYIRMA.ANABIRIM_ID;
            var birim = data._MALZEME_BIRIMI.get_(firma_kod, _AYIRMA.BIRIM_ID);
            unit_ = birim.KODU;
            factor_1 = birim.CARPAN1;
            factor_2 = birim.CARPAN2;

            exp_dt = _AYIRMA.SKT.ToString(entity.date_format); 

            is_party = true;
        }
    }
}
