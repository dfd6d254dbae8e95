/*
 * Turns one row, given as a dictionary of objects keyed by upper-case column names, into a typed
 * record. barcode_product reads the same keys into English-named properties. Numbers and flags go
 * through business.convert and text goes through ToString. Keys checked with ContainsKey get fixed
 * defaults when they are absent.
 */
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class BARKOD_MALZEME
    {
        public int ID { get; set; }
        public int BIRIM_ID { get; set; }
        public int ITEM_ID { get; set; }
        public string BARKOD { get; set; }
        public string MARKA_KODU { get; set; }
        public int KATEGORI_ID { get; set; }
        public string KATEGORI { get; set; }
        public int ANABIRIM_ID { get; set; }
        public int KULLANICI_ID { get; set; }
        public int DURUMU { get; set; }
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public bool SERI_LOT { get; set; }
        public bool check_party_exp_date { get; set; }
        public string SKT { get; set; }
        public int TURU { get; set; }
        public string BIRIM { get; set; }
        public double CARPAN1 { get; set; }
        public double CARPAN2 { get; set; }
        public double SAYILAN_M { get; set; }
        public bool is_party { get; set; }
        public double MIKTAR_BOLUM { get; set; }
        public double MIKTAR_DEPO { get; set; }
        public double EN { get; set; }
        public double BOY { get; set; }
        public double DERINLIK { get; set; }
        public double AGIRLIK { get; set; }

        public BARKOD_MALZEME() { }
        /// <summary>
        /// Seventeen keys are read directly and must exist, or the dictionary indexer throws
        /// KeyNotFoundException. A null value under a text key fails at ToString. is_party is never
        /// read here and stays false.
        /// </summary>
        public BARKOD_MALZEME(Dictionary<string, object> d)
        {
            ID = business.convert._to_int(d["ID"]);
            BIRIM_ID = business.convert._to_int(d["BIRIM_ID"]);
            ITEM_ID = business.convert._to_int(d["ITEM_ID"]);
            BARKOD = d["BARKOD"].ToString();
            MARKA_KODU = d["MARKA_KODU"].ToString();
            KATEGORI_ID = business.convert._to_int(d["KATEGORI_ID"]);
            KATEGORI = d["KATEGORI"].ToString();
            ANABIRIM_ID = business.convert._to_int(d["ANABIRIM_ID"]);
            KULLANICI_ID = business.convert._to_int(d["KULLANICI_ID"]);
            DURUMU = business.convert._to_int(d["DURUMU"]);
            KODU = d["KODU"].ToString();
            ACIKLAMASI = d["ACIKLAMASI"].ToString();
            SERI_LOT = business.convert._to_bool(d["SERI_LOT"]);
            // These two keys are optional: a missing check_party_exp_date gives false, and a
            // missing SKT gives an empty string.
            check_party_exp_date = d.ContainsKey("check_party_exp_date") ? business.convert._to_bool(d["check_party_exp_date"]) : false;
            SKT = d.ContainsKey("SKT") ? d["SKT"].ToString() : "";
            TURU = business.convert._to_int(d["TURU"]);
            BIRIM = d["BIRIM"].ToString();
            CARPAN1 = business.convert._to_double(d["CARPAN1"]);
            CARPAN2 = business.convert._to_double(d["CARPAN2"]);
            // A missing SAYILAN_M, MIKTAR_BOLUM or MIKTAR_DEPO becomes -1, not 0, so a caller can
            // tell an absent amount from a stored zero. For example, a row with MIKTAR_DEPO = 0
            // keeps 0, while a row without that key gets -1.
            SAYILAN_M = d.ContainsKey("SAYILAN_M") ? business.convert._to_double(d["SAYILAN_M"]) : -1;
            MIKTAR_BOLUM = d.ContainsKey("MIKTAR_BOLUM") ? business.convert._to_double(d["MIKTAR_BOLUM"]) : -1;
            MIKTAR_DEPO = d.ContainsKey("MIKTAR_DEPO") ? business.convert._to_double(d["MIKTAR_DEPO"]) : -1;
            // The four size and weight keys default to 0 instead, so an absent value and a real
            // zero look the same.
            EN = d.ContainsKey("EN") ? business.convert._to_double(d["EN"]) : 0;
            BOY = d.ContainsKey("BOY") ? business.convert._to_double(d["BOY"]) : 0;
            DERINLIK = d.ContainsKey("DERINLIK") ? business.convert._to_double(d["DERINLIK"]) : 0;
            AGIRLIK = d.ContainsKey("AGIRLIK") ? business.convert._to_double(d["AGIRLIK"]) : 0;
        }
    }
}
