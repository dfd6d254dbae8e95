/*
 * Describes one lot of an item with its unit, unit factors, depot, storage address and expiry
 * text. It can be built empty, from explicit values, from a separation plus a box number, or from
 * a stock row in which some columns are optional.
 */
using System.Collections.Generic;

using DORROLOR.business;
using DORROLOR.data;

namespace DORROLOR.model
{
    public class lot_view
    {
        public int id { get; set; }
        public string category { get; set; }
        public double amount { get; set; }
        public string lot_no { get; set; }
        public string title { get; set; }
        public string code { get; set; }
        public string unit_ { get; set; }
        public int unit_id { get; set; }
        public int stuff_id { get; set; }
        public int depo_id { get; set; }
        public double factor1 { get; set; }
        public double factor2 { get; set; }
        public int? address_id { get; set; }
        public string address { get; set; }
        public string exp_dt { get; set; }
        public string box_no { get; set; }
        /// <summary>
        /// Defaults to true, and every non-empty constructor also sets it to true.
        /// </summary>
        public bool is_party { get; set; } = true;

        public lot_view() { }
        public lot_view(double amount, string lot_no, string unit_, int unit_id, double factor1, double factor2)
        {
            this.amount = amount;
            this.lot_no = lot_no;
            this.is_party = true;
            this.unit_ = unit_;
            this.unit_id = unit_id;
            this.factor1 = factor1;
            this.factor2 = factor2;
        }

        /// <summary>
        /// Each box counts as amount 1. unit_id takes the separation's main_unit_id. The unit code
        /// and both factors come from the record that _MALZEME_BIRIMI.get_ looks up by
        /// _separation.unit_id under firma_kod, so they can describe a different unit than unit_id.
        /// </summary>
        public lot_view(string firma_kod, separation _separation, string box_no)
        {
            amount = 1;
            this.box_no = box_no;
            lot_no = _separation.lot_no;
            stuff_id = _separation.stuff_id;
            title = _separation.desc;
            unit_id = _separation.main_unit_id;
            MALZEME_BIRIMI birim = _MALZEME_BIRIMI.get_(firma_kod, _separation.unit_id);
            unit_ = birim.KODU;
            factor1 = birim.CARPAN1;
            factor2 = birim.CARPAN2;
            exp_dt = _separation.exp_date.ToString(entity.date_format);
            is_party = true;
        }
        /// <summary>
        /// ID, KATEGORI, ADRES_ID, ADRES and SKT are optional and fall back to 0, "", null, "" and
        /// "". Every other key is required and throws KeyNotFoundException if absent.
        /// </summary>
        public lot_view(Dictionary<string, object> d)
        {
            id = d.ContainsKey("ID") ? convert._to_int(d["ID"]) : 0;
            category = d.ContainsKey("KATEGORI") ? d["KATEGORI"].ToString() : "";
            amount = convert._to_double(d["MIKTAR"]);
            lot_no = d["LOT_NO"].ToString();
            title = d["ACIKLAMASI"].ToString();
            code = d["KODU"].ToString();
            unit_ = d["BIRIM"].ToString();
            unit_id = convert._to_int(d["BIRIM_ID"]);
            stuff_id = convert._to_int(d["ITEM_ID"]);
            depo_id = convert._to_int(d["AMBAR_ID"]);
            factor1 = convert._to_double(d["CARPAN1"]);
            factor2 = convert._to_double(d["CARPAN2"]);
            address_id = d.ContainsKey("ADRES_ID") ? convert._to_int_(d["ADRES_ID"]) : null;
            address = d.ContainsKey("ADRES") ? d["ADRES"].ToString() : "";
            exp_dt = d.ContainsKey("SKT") ? convert._to_datetime(d["SKT"]).ToString(entity.date_format) : "";
        }
    }
}
