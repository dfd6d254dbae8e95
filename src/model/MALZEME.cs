/*
 * Defines an item record and three slimmer item shapes, each built from a dictionary of column
 * values. Every constructor reads its keys without checks. A missing key throws
 * KeyNotFoundException, and a null value read with ToString throws NullReferenceException.
 * MALZEME_DTO_STEEL maps upper-case column keys onto lower-case English property names.
 */
using System.Collections.Generic;
using DORROLOR.business;

namespace DORROLOR.model
{
    public class MALZEME
    {
        public int ID { get; set; }
        public int KATEGORI_ID { get; set; }
        public int ANABIRIM_ID { get; set; }
        public int KULLANICI_ID { get; set; }
        public int DURUMU { get; set; }
        public string URETICIKODU { get; set; }
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public string BIRIMSETKODU { get; set; }
        public int KDV { get; set; }
        public string UZUN_ACIKLAMASI { get; set; }
        public bool SERI_LOT { get; set; }
        public int TURU { get; set; }
        public bool KRITIK_STOK { get; set; }

        public MALZEME()
        {

        }

        /// <summary>
        /// All 14 properties are filled here, so the source row must supply all 14 columns.
        /// </summary>
        public MALZEME(Dictionary<string, object> d)
        {
            ID =  convert._to_int(d["ID"]);
            KATEGORI_ID = convert._to_int(d["KATEGORI_ID"]);
            KULLANICI_ID = convert._to_int(d["KULLANICI_ID"]);
            DURUMU = convert._to_int(d["DURUMU"]);
            ID = convert._to_int(d["ID"]);
            ANABIRIM_ID = convert._to_int(d["ANABIRIM_ID"]);
            URETICIKODU = d["URETICIKODU"].ToString();
            KODU = d["KODU"].ToString();
            ACIKLAMASI = d["ACIKLAMASI"].ToString();
            BIRIMSETKODU = d["BIRIMSETKODU"].ToString();
            KDV = convert._to_int(d["KDV"]);
            UZUN_ACIKLAMASI = d["UZUN_ACIKLAMASI"].ToString();
            SERI_LOT = convert._to_bool(d["SERI_LOT"]);
            TURU =convert._to_int(d["TURU"]);
            KRITIK_STOK = convert._to_bool(d["KRITIK_STOK"]);
        }
    }

    /// <summary>
    /// Pairs an item with one unit and its two CARPAN factors, read from the same column keys as
    /// the property names except ID.
    /// </summary>
    public class MALZEME_DTO
    {
        public int ID { get; set; }
        public string ACIKLAMASI { get; set; }
        public int BIRIM_ID { get; set; }
        public string BIRIM { get; set; }
        public double CARPAN1 { get; set; }
        public double CARPAN2 { get; set; }

        public MALZEME_DTO()
        {

        }

        public MALZEME_DTO(Dictionary<string, object> d)
        {
            ID = convert._to_int(d["ID"]);
            ACIKLAMASI = d["ACIKLAMASI"].ToString();
            BIRIM = d["BIRIM"].ToString();
            BIRIM_ID = convert._to_int(d["BIRIM_ID"]);
            CARPAN1 = convert._to_double(d["CARPAN1"]);
            CARPAN2 = convert._to_double(d["CARPAN2"]);
        }
    }

    /// <summary>
    /// Holds one lot number and its quantity.
    /// </summary>
    public class MALZEME_DTO_DEPO_LOT
    {
        public string LOT_NO { get; set; }
        public double MIKTAR { get; set; }

        public MALZEME_DTO_DEPO_LOT()
        {

        }

        public MALZEME_DTO_DEPO_LOT(Dictionary<string, object> d)
        {
            LOT_NO = d["LOT_NO"].ToString();
            MIKTAR = convert._to_double(d["MIKTAR"]);
        }
    }

    public class MALZEME_DTO_STEEL
    {
        public int id { get; set; }
        public int item_id { get; set; }
        public string title { get; set; }
        public string quality { get; set; }
        public string tormevio_code { get; set; }
        public string supplier { get; set; }
        public string origin { get; set; }
        public string shape { get; set; }
        public string surface { get; set; }
        public double width { get; set; }
        public double thickness { get; set; }
        public string factor_code { get; set; }
        public int unit_id { get; set; }
        public string unit { get; set; }
        public bool has_lot { get; set; }
        public double lot_height { get; set; }
        public string lot_no { get; set; }
        public bool lot_already_exist { get; set; }



        public MALZEME_DTO_STEEL()
        {

        }

        /// <summary>
        /// id and item_id both come from the ID column, so this constructor always leaves them
        /// equal. lot_height, lot_no and lot_already_exist are not read and keep 0, null and false
        /// unless a caller sets them.
        /// </summary>
        public MALZEME_DTO_STEEL(Dictionary<string, object> d)
        {
            id = convert._to_int(d["ID"]);
            item_id = convert._to_int(d["ID"]);
            quality = d["KALITE"].ToString();
            tormevio_code = d["TORMEVIO_KODU"].ToString();
            supplier = d["TEDARIKCI"].ToString();
            origin = d["MENSEI"].ToString();
            shape = d["SEKIL"].ToString();
            surface = d["YUZEY"].ToString();
            // width reads EN_ET, thickness reads CAP_KALINLIK and factor_code reads FATURA_KODU.
            width = convert._to_double(d["EN_ET"]);
            thickness = convert._to_double(d["CAP_KALINLIK"]);
            factor_code = d["FATURA_KODU"].ToString();
            unit_id =  convert._to_int(d["BIRIM_ID"]);
            has_lot = convert._to_bool(d["SERI_LOT"]);
            title = d["ACIKLAMA"].ToString();
            unit = d["BIRIM"].ToString();
        }
    }



}
