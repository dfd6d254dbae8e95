/*
 * Maps order lines between stored rows, client requests and app responses. SIPARIS_S,
 * SIPARIS_S_ITEM, SIPARIS_S_DTO, order_item_dto, order_item_dto_teltalio and
 * order_item_dto_app_report copy a column-keyed Dictionary<string, object> into typed properties
 * through the convert helpers. Every key is read with the indexer, so a missing key throws
 * KeyNotFoundException. SIPARIS_S_DTO_CLIENT turns a client item into a priced line by looking up
 * the product and its price through _MALZEME. order_item_dto_app joins a SIPARIS_S_ITEM with a
 * product lookup to build what the app shows. No class holds shared state, and each constructor
 * works only on its arguments and those lookups.
 */
using DORROLOR.business;
using DORROLOR.data;
using System;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class SIPARIS_S
    {
        public SIPARIS_S()
        {
        }
        /// <summary>
        /// Each column is read through the indexer and converted on the spot. BUNDLE_ID alone goes
        /// through _to_int_ rather than _to_int, and it is the one nullable property. Adding a
        /// column means adding both the property and its key read here.
        /// </summary>
        public SIPARIS_S(Dictionary<string, object> d)
        {
            ID =  convert._to_int(d["ID"]);
            BASLIK_ID = convert._to_int(d["BASLIK_ID"]);
            ITEM_ID = convert._to_int(d["ITEM_ID"]);
            BIRIM_ID = convert._to_int(d["BIRIM_ID"]);
            MIKTAR = convert._to_double(d["MIKTAR"]);
            YUKLENEN_MIKTAR = convert._to_double(d["YUKLENEN_MIKTAR"]);
            SATIR_NO = convert._to_int(d["SATIR_NO"]);
            CARPAN1 = convert._to_double(d["CARPAN1"]);
            CARPAN2 = convert._to_double(d["CARPAN2"]);
            TUR = convert._to_int(d["TUR"]);
            AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
            BUNDLE_ID = convert._to_int_(d["BUNDLE_ID"]);
        }
        public int ID { get; set; }
        public int BASLIK_ID { get; set; }
        public int ITEM_ID { get; set; }
        public int BIRIM_ID { get; set; }
        public double MIKTAR { get; set; }
        public double YUKLENEN_MIKTAR { get; set; }
        public int SATIR_NO { get; set; }
        /// <summary>
        /// These initial values matter only for the parameterless constructor, because the
        /// dictionary constructor assigns every property, these included.
        /// </summary>
        public double CARPAN1 { get; set; } = 0;
        public double CARPAN2 { get; set; } = 0;
        public int TUR { get; set; } = 0;
        public int AMBAR_ID { get; set; } = 0;
        public int? BUNDLE_ID { get; set; } = null;
    }
    /// <summary>
    /// A wider form of an order line that also carries the item's code, description, category, unit
    /// text, prices and delivery date, so its source row must supply every one of these keys. Text
    /// columns call ToString on the raw value, which throws NullReferenceException for a null
    /// entry. Numeric and date columns go through convert.
    /// </summary>
    public class SIPARIS_S_ITEM
    {
        public SIPARIS_S_ITEM()
        {

        }
        public SIPARIS_S_ITEM(Dictionary<string, object> d)
        {
            SIPARIS_SATIR_ID = convert._to_int(d["SIPARIS_SATIR_ID"]);
            AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
            BASLIK_ID = convert._to_int(d["BASLIK_ID"]);
            ITEM_ID = convert._to_int(d["ITEM_ID"]);
            BIRIM_ID = convert._to_int(d["BIRIM_ID"]);
            BIRIM = d["BIRIM"].ToString();
            KODU = d["KODU"].ToString();
            ACIKLAMASI = d["ACIKLAMASI"].ToString();
            KATEGORI = d["KATEGORI"].ToString();
            MIKTAR = convert._to_double(d["MIKTAR"]);
            AdetMiktar = convert._to_double(d["AdetMiktar"]);
            Adet = convert._to_double(d["Adet"]);
            YM = convert._to_double(d["YM"]);
            CARPAN1 = convert._to_double(d["CARPAN1"]);
            CARPAN2 = convert._to_double(d["CARPAN2"]);
            BIRIM_FIYAT = convert._to_double(d["BIRIM_FIYAT"]);
            TUTAR = convert._to_double(d["TUTAR"]);
            KDV_TUTAR = convert._to_double(d["KDV_TUTAR"]);
            // TESLIM_TARIHI is a non-nullable DateTime, so the converted value is stored as is;
            // order_item_dto_app later formats it as text.
            TESLIM_TARIHI = convert._to_datetime(d["TESLIM_TARIHI"]);
            // Unlike in SIPARIS_S, BUNDLE_ID here is a plain int read with _to_int, not read
            // through _to_int_ into an int?.
            BUNDLE_ID =convert._to_int(d["BUNDLE_ID"]);
            BUNDLE = d["BUNDLE"].ToString();
            BUNDLE_CARPAN = convert._to_double(d["BUNDLE_CARPAN"]);
        }

        public int SIPARIS_SATIR_ID { get; set; }
        public int AMBAR_ID { get; set; }
        public int BASLIK_ID { get; set; }

        public double MIKTAR { get; set; }
        public double Adet { get; set; }
        public double AdetMiktar { get; set; }

        public string BIRIM { get; set; }
        public int BIRIM_ID { get; set; }

        public int ITEM_ID { get; set; }
        public double CARPAN1 { get; set; }
        public double CARPAN2 { get; set; }
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public string KATEGORI { get; set; }

        public double BIRIM_FIYAT { get; set; }
        public double TUTAR { get; set; }
        public double KDV_TUTAR { get; set; }
        public DateTime TESLIM_TARIHI { get; set; }
        public int BUNDLE_ID { get; set; }
        public string BUNDLE { get; set; }
        public double BUNDLE_CARPAN { get; set; }
        public double YM { get; set; }




    }

    /// <summary>
    /// Reads the same columns as SIPARIS_S, plus the price columns BIRIM_FIYAT, KDV_ORAN, KDV_TUTAR
    /// and TUTAR. The two classes share no base type, so a change to a shared column must be made
    /// in both constructors.
    /// </summary>
    public class SIPARIS_S_DTO
    {
        public SIPARIS_S_DTO() { }
        public SIPARIS_S_DTO(Dictionary<string, object> d)
        {
            ID = convert._to_int(d["ID"]);
            BASLIK_ID = convert._to_int(d["BASLIK_ID"]);
            ITEM_ID = convert._to_int(d["ITEM_ID"]);
            BIRIM_ID = convert._to_int(d["BIRIM_ID"]);
            MIKTAR = convert._to_double(d["MIKTAR"]);
            YUKLENEN_MIKTAR = convert._to_double(d["YUKLENEN_MIKTAR"]);
            SATIR_NO = convert._to_int(d["SATIR_NO"]);
            CARPAN1 = convert._to_double(d["CARPAN1"]);
            CARPAN2 = convert._to_double(d["CARPAN2"]);
            TUR = convert._to_int(d["TUR"]);
            AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
            BUNDLE_ID = convert._to_int_(d["BUNDLE_ID"]);

            BIRIM_FIYAT = convert._to_double(d["BIRIM_FIYAT"]);
            KDV_ORAN = convert._to_double(d["KDV_ORAN"]);
            KDV_TUTAR = convert._to_double(d["KDV_TUTAR"]);
            TUTAR = convert._to_double(d["TUTAR"]);
        }
        public int ID { get; set; }
        public int BASLIK_ID { get; set; }
        public int ITEM_ID { get; set; }
        public int BIRIM_ID { get; set; }
        public double MIKTAR { get; set; }
        public double YUKLENEN_MIKTAR { get; set; }
        public int SATIR_NO { get; set; }
        public double CARPAN1 { get; set; } = 0;
        public double CARPAN2 { get; set; } = 0;
        public int TUR { get; set; } = 0;
        public int AMBAR_ID { get; set; } = 0;
        public int? BUNDLE_ID { get; set; } = null;
        public double BIRIM_FIYAT { get; set; } = 0.0;
        public double KDV_ORAN { get; set; } = 0.0;
        public double KDV_TUTAR { get; set; } = 0.0;
        public double TUTAR { get; set; } = 0.0;
    }
    /// <summary>
    /// An order line built from client input rather than from a row. Neither constructor sets
    /// CARPAN1, CARPAN2, KDV_TUTAR or TUTAR, so these stay at 0. ADET starts at -1 and ADET_MIKTAR
    /// at 1 until a constructor overwrites them.
    /// </summary>
    public class SIPARIS_S_DTO_CLIENT
    {
        public int ITEM_ID { get; set; }
        public int BIRIM_ID { get; set; }
        public double MIKTAR { get; set; }
        public double BIRIM_FIYAT { get; set; } = 0.0;
        public double KDV_ORAN { get; set; } = 0.0;
        public bool INDIRIM_TURU { get; set; } = false;
        public double INDIRIM { get; set; } = 0.0;
        public double KDV_TUTAR { get; set; } = 0.0;
        public double TUTAR { get; set; } = 0.0;
        public double CARPAN1 { get; set; }
        public double CARPAN2 { get; set; }
        public double ADET { get; set; } = -1;
        public double ADET_MIKTAR { get; set; } = 1;

        public SIPARIS_S_DTO_CLIENT() { }
        /// <summary>
        /// Prices one client item for firma_kod. The product is fetched once, and its ANABIRIM_ID
        /// becomes the unit, so the unit comes from the product record and not from the request.
        /// The price is then looked up for that product and unit. ADET is not set and keeps -1, and
        /// the discount is forced to none.
        /// </summary>
        public SIPARIS_S_DTO_CLIENT(string firma_kod, order_item_dto_set _order_item)
        {
            var MALZEME = _MALZEME.get_(firma_kod, _order_item.product_id);
            ITEM_ID = _order_item.product_id;
            BIRIM_ID = MALZEME.ANABIRIM_ID;
            MIKTAR = _order_item.amount;
            ADET_MIKTAR = _order_item.amount_per_one;
            // This call reads the ITEM_ID and BIRIM_ID assigned just above, so those assignments
            // must stay before it.
            BIRIM_FIYAT = _MALZEME.get_price_(firma_kod, ITEM_ID, BIRIM_ID);
            KDV_ORAN = MALZEME.KDV;
            INDIRIM_TURU = false;
            INDIRIM = 0;
        }

        /// <summary>
        /// Builds an unpriced line from a product_dto_comp: the price and tax rate are zero, and
        /// ADET is 1. Both MIKTAR and ADET_MIKTAR take the item's amount, so an amount of 2.5 gives
        /// ADET 1, ADET_MIKTAR 2.5 and MIKTAR 2.5.
        /// </summary>
        public SIPARIS_S_DTO_CLIENT(product_dto_comp _order_item)
        {
            ITEM_ID = _order_item.stuff_id;
            BIRIM_ID = _order_item.unit_id;
            ADET = 1;
            MIKTAR = _order_item.amount;
            ADET_MIKTAR = _order_item.amount;
            BIRIM_FIYAT = 0;
            KDV_ORAN = 0;
            INDIRIM_TURU = false;
            INDIRIM = 0;
        }
    }
    /// <summary>
    /// An English-named view of an order line row with product text, bundle data and processed
    /// amounts. amount_remaining is the only property derived rather than read.
    /// </summary>
    public class order_item_dto
    {
        public int id { get; set; }
        public int id_parent { get; set; }
        public double amount { get; set; }
        public string unit { get; set; }
        public int unit_id { get; set; }
        public int product_id { get; set; }
        public double factor_1 { get; set; }
        public double factor_2 { get; set; }
        public string product_code { get; set; }
        public string product_name { get; set; }
        public string product_category { get; set; }
        public int bundle_id { get; set; }
        public string bundle_name { get; set; }
        public double bundle_factor { get; set; }
        public double amount_processed { get; set; }
        public double amount_remaining { get; set; }

        public order_item_dto() { }
        public order_item_dto(Dictionary<string, object> d)
        {
            id = convert._to_int(d["id"]);
            id_parent = convert._to_int(d["id_parent"]);
            product_id = convert._to_int(d["product_id"]);
            unit_id = convert._to_int(d["unit_id"]);
            unit = d["unit"].ToString();
            product_code = d["product_code"].ToString();
            product_name = d["product_name"].ToString();
            product_category = d["product_category"].ToString();
            amount = convert._to_double(d["amount"]);
            amount_processed = convert._to_double(d["amount_processed"]);
            // This must follow both reads it uses. With amount 10 and amount_processed 4 it is 6.
            // Nothing clamps it, so a processed amount above the total gives a negative value,
            // e.g. 10 and 12 give -2.
            amount_remaining = amount - amount_processed;
            factor_1 = convert._to_double(d["factor_1"]);
            factor_2 = convert._to_double(d["factor_2"]);
            bundle_id = convert._to_int(d["bundle_id"]);
            bundle_name = d["bundle_name"].ToString();
            bundle_factor = convert._to_double(d["bundle_factor"]);
        }
    }
    /// <summary>
    /// Reads the same keys as order_item_dto, but stores the product_id column in stuff_id and has
    /// no amount_remaining.
    /// </summary>
    public class order_item_dto_teltalio
    {
        public int id { get; set; }
        public int id_parent { get; set; }
        public double amount { get; set; }
        public string unit { get; set; }
        public int stuff_id { get; set; }
        public int unit_id { get; set; }
        public double factor_1 { get; set; }
        public double factor_2 { get; set; }
        public string product_code { get; set; }
        public string product_name { get; set; }
        public string product_category { get; set; }
        public int bundle_id { get; set; }
        public string bundle_name { get; set; }
        public double bundle_factor { get; set; }
        public double amount_processed { get; set; }

        public order_item_dto_teltalio() { }
        public order_item_dto_teltalio(Dictionary<string, object> d)
        {
            id = convert._to_int(d["id"]);
            id_parent = convert._to_int(d["id_parent"]);
            // The key stays "product_id" even though the property is stuff_id.
            stuff_id = convert._to_int(d["product_id"]);
            unit_id = convert._to_int(d["unit_id"]);
            unit = d["unit"].ToString();
            product_code = d["product_code"].ToString();
            product_name = d["product_name"].ToString();
            product_category = d["product_category"].ToString();
            amount = convert._to_double(d["amount"]);
            amount_processed = convert._to_double(d["amount_processed"]);
            factor_1 = convert._to_double(d["factor_1"]);
            factor_2 = convert._to_double(d["factor_2"]);
            bundle_id = convert._to_int(d["bundle_id"]);
            bundle_name = d["bundle_name"].ToString();
            bundle_factor = convert._to_double(d["bundle_factor"]);
        }
    }
    /// <summary>
    /// An app-facing line built from a SIPARIS_S_ITEM plus a product lookup by ITEM_ID. Image, name
    /// and unit come from the product; amounts, prices and the delivery date come from the line.
    /// </summary>
    public class order_item_dto_app
    {
        public order_item_dto_app() { }
        public order_item_dto_app(string firma_kod, SIPARIS_S_ITEM item)
        {
            product_dto_app itm = _MALZEME.get_with_image(firma_kod,item.ITEM_ID);
            id = item.SIPARIS_SATIR_ID;
            image = itm.image;
            name = itm.name;
            unit = itm.unit;
            // Names shift between the two types: AdetMiktar becomes amount_per_one, Adet becomes
            // amount and MIKTAR becomes amount_total.
            amount_per_one = item.AdetMiktar;
            amount = item.Adet;
            amount_total = item.MIKTAR;
            price_unit = item.BIRIM_FIYAT;
            price_tax = item.KDV_TUTAR;
            price_total = item.TUTAR;
            _ = item.TESLIM_TARIHI;
            // The delivery date leaves as text formatted with entity.date_format.
            date_delivery = item.TESLIM_TARIHI.ToString(entity.date_format);
        }

        public int id { get; set; }
        public string image { get; set; }
        public string name { get; set; }
        public string unit { get; set; }
        public double amount_per_one { get; set; }
        public double amount { get; set; }
        public double amount_total { get; set; }
        public double price_unit { get; set; }
        public double price_tax { get; set; }
        public double price_total { get; set; }
        public string date_delivery { get; set; }
    }
    /// <summary>
    /// A report row read from a query that already supplies product and unit as text, so unlike
    /// order_item_dto_app it needs no product lookup. shipment_status is kept as a raw int.
    /// </summary>
    public class order_item_dto_app_report
    {
        public order_item_dto_app_report() { }
        public order_item_dto_app_report(Dictionary<string,object> d)
        {
            id = convert._to_int(d["id"]);
            product = d["product"].ToString();
            unit = d["unit"].ToString();
            amount_per_one = convert._to_double(d["amount_per_one"]);
            amount = convert._to_double(d["amount"]);
            amount_total = convert._to_double(d["amount_total"]);
            price_unit = convert._to_double(d["price_unit"]);
            price_tax = convert._to_double(d["price_tax"]);
            price_total = convert._to_double(d["price_total"]);
            shipment_status = convert._to_int(d["shipment_status"]);
        }
        public int id { get; set; }
        public string product { get; set; }
        public string unit { get; set; }
        public double amount_per_one { get; set; }
        public double amount { get; set; }
        public double amount_total { get; set; }
        public double price_unit { get; set; }
        public double price_tax { get; set; }
        public double price_total { get; set; }
        public int shipment_status { get; set; }
    }
}
