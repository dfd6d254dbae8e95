/*
 * Builds the same record as BARKOD_MALZEME from the same upper-case keys, but stores it under
 * lower-case English property names. For example, BARKOD goes into barcode and SERI_LOT into
 * has_lot. Required keys are read with the indexer, and optional ones are read behind ContainsKey
 * with fixed defaults.
 */
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class barcode_product
    {
        public int id { get; set; }
        public int unit_id { get; set; }
        public int stuff_id { get; set; }
        public string barcode { get; set; }
        public string mark_code { get; set; }
        public int category_id { get; set; }
        public string category { get; set; }
        public int main_unit_id { get; set; }
        public int user_id { get; set; }
        public int status { get; set; }
        public string code { get; set; }
        public string desc { get; set; }
        public bool has_lot { get; set; }
        public bool check_party_exp_date { get; set; }
        public string exp_date { get; set; }
        public int type { get; set; }
        public string unit { get; set; }
        public double factor1 { get; set; }
        public double factor2 { get; set; }
        public double processed_amount { get; set; }
        public bool is_party { get; set; }
        public double amount_section { get; set; }
        public double amount_depo { get; set; }
        public double width { get; set; }
        public double height { get; set; }
        public double depth { get; set; }
        public double weight { get; set; }

        public barcode_product() { }
        /// <summary>
        /// Seventeen keys must be present, or the indexer throws KeyNotFoundException. A null value
        /// under a text key fails at ToString. is_party is not filled here and stays false.
        /// </summary>
        public barcode_product(Dictionary<string, object> d)
        {
            id = business.convert._to_int(d["ID"]);
            unit_id = business.convert._to_int(d["BIRIM_ID"]);
            stuff_id = business.convert._to_int(d["ITEM_ID"]);
            barcode = d["BARKOD"].ToString();
            mark_code = d["MARKA_KODU"].ToString();
            category_id = business.convert._to_int(d["KATEGORI_ID"]);
            category = d["KATEGORI"].ToString();
            main_unit_id = business.convert._to_int(d["ANABIRIM_ID"]);
            user_id = business.convert._to_int(d["KULLANICI_ID"]);
            status = business.convert._to_int(d["DURUMU"]);
            code = d["KODU"].ToString();
            desc = d["ACIKLAMASI"].ToString();
            has_lot = business.convert._to_bool(d["SERI_LOT"]);
            // A missing check_party_exp_date means false, and a missing SKT leaves exp_date as an
            // empty string.
            check_party_exp_date = d.ContainsKey("check_party_exp_date") ? business.convert._to_bool(d["check_party_exp_date"]) : false;
            exp_date = d.ContainsKey("SKT") ? d["SKT"].ToString() : "";
            type = business.convert._to_int(d["TURU"]);
            unit = d["BIRIM"].ToString();
            factor1 = business.convert._to_double(d["CARPAN1"]);
            factor2 = business.convert._to_double(d["CARPAN2"]);
            // An absent SAYILAN_M, MIKTAR_BOLUM or MIKTAR_DEPO gives -1, which keeps a missing
            // amount apart from a real 0. A row with MIKTAR_BOLUM = 0 yields amount_section 0,
            // while a row without the key yields -1.
            processed_amount = d.ContainsKey("SAYILAN_M") ? business.convert._to_double(d["SAYILAN_M"]) : -1;
            amount_section = d.ContainsKey("MIKTAR_BOLUM") ? business.convert._to_double(d["MIKTAR_BOLUM"]) : -1;
            amount_depo = d.ContainsKey("MIKTAR_DEPO") ? business.convert._to_double(d["MIKTAR_DEPO"]) : -1;
            // Width, height, depth and weight fall back to 0, so absence and a stored zero cannot
            // be told apart here.
            width = d.ContainsKey("EN") ? business.convert._to_double(d["EN"]) : 0;
            height = d.ContainsKey("BOY") ? business.convert._to_double(d["BOY"]) : 0;
            depth = d.ContainsKey("DERINLIK") ? business.convert._to_double(d["DERINLIK"]) : 0;
            weight = d.ContainsKey("AGIRLIK") ? business.convert._to_double(d["AGIRLIK"]) : 0;
        }
    }
}
