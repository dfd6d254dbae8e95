/*
 * Maps shipment rows, given as string-keyed dictionaries, into typed models and slimmer transfer
 * objects. SEVKIYAT_ADRES reads an address row, and address_dto cuts it down to id, code-as-name,
 * address text and first phone. SEVKIYAT_B and SEVKIYAT_B_DTO both read a shipment header row. The
 * DTO turns the date into text with entity.date_format and adds display strings for the account
 * and the lock user. SEVKIYAT_S and SEVKIYAT_S_ITEM read line rows; the item takes an
 * object-valued dictionary and converts each value with the convert helpers or ToString.
 */
using DORROLOR.business;
using System;
using System.Collections.Generic;

namespace DORROLOR.model
{
    // SEVKIYAT ADRES
    public class SEVKIYAT_ADRES
    {
        public int ID { get; set; }
        public int CARI_ID { get; set; }
        public string KODU { get; set; }
        public int ULKE_ID { get; set; }
        public int BOLGE_ID { get; set; }
        public int IL_ID { get; set; }
        public int ILCE_ID { get; set; }
        public string ADRES { get; set; }
        public string TELEFON1 { get; set; }
        public int KULLANICI_ID { get; set; }

        public SEVKIYAT_ADRES() { }
        /// <summary>
        /// Every listed key must be present, since the Dictionary indexer throws
        /// KeyNotFoundException for a missing one. KODU, ADRES and TELEFON1 are copied as raw
        /// strings, while all ids go through convert._to_int.
        /// </summary>
        public SEVKIYAT_ADRES(Dictionary<string, string> d)
        {
            ID = convert._to_int(d["ID"]);
            CARI_ID = convert._to_int(d["CARI_ID"]);
            KODU = d["KODU"];
            ULKE_ID = convert._to_int(d["ULKE_ID"]);
            BOLGE_ID = convert._to_int(d["BOLGE_ID"]);
            IL_ID = convert._to_int(d["IL_ID"]);
            ILCE_ID = convert._to_int(d["ILCE_ID"]);
            ADRES = d["ADRES"];
            TELEFON1 = d["TELEFON1"];
            KULLANICI_ID = convert._to_int(d["KULLANICI_ID"]);
        }
    }

    // SEVKIYAT ADRES
    public class address_dto
    {
        public int id { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string phone { get; set; }
        public address_dto() { }
        /// <summary>
        /// Reads the source object directly, so a null argument throws NullReferenceException. The
        /// name comes from KODU, and the account, location ids and user id are dropped.
        /// </summary>
        public address_dto(SEVKIYAT_ADRES _SEVKIYAT_ADRES)
        {
            id = _SEVKIYAT_ADRES.ID;
            name = _SEVKIYAT_ADRES.KODU;
            address = _SEVKIYAT_ADRES.ADRES;
            phone = _SEVKIYAT_ADRES.TELEFON1;
        }
    }


    // SEVKIYAT_B
    public class SEVKIYAT_B
    {
        public int ID { get; set; }
        public string NOT_ { get; set; }
        public DateTime TARIH { get; set; }
        public int AMBAR_ID { get; set; }
        public int DURUM { get; set; }
        public int TOPLAMA_DURUMU { get; set; }
        public bool KILIT { get; set; }
        public int? KILIT_USER_ID { get; set; }
        public int CARI_ID { get; set; }
        public SEVKIYAT_B() { }
        public SEVKIYAT_B(Dictionary<string, string> d)
        {
            ID = convert._to_int(d["ID"]);
            TARIH = convert._to_datetime(d["TARIH"]);
            AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
            // The row column is "DURUMU" while the property is DURUM, so the dictionary must carry
            // the "DURUMU" key.
            DURUM = convert._to_int(d["DURUMU"]);
            TOPLAMA_DURUMU = convert._to_int(d["TOPLAMA_DURUMU"]);
            KILIT = convert._to_bool(d["KILIT"]);
            // Unlike the other ids, this one is read through _to_int_ into a nullable property;
            // SEVKIYAT_B_DTO reads the same column with _to_int into a plain int.
            KILIT_USER_ID = convert._to_int_(d["KILIT_USER_ID"]);
            NOT_ = d["NOT_"];
            CARI_ID = convert._to_int(d["CARI_ID"]);
        }
    }

    /// <summary>
    /// List form of a shipment header. SIPARIS_B_DTO(SEVKIYAT_B_DTO) in order_dto.cs copies its ID,
    /// BASLIK_ID, TARIH and CARI to show a shipment plan next to orders.
    /// </summary>
    public class SEVKIYAT_B_DTO
    {
        public int ID { get; set; }
        public int BASLIK_ID { get; set; }
        public string NOT_ { get; set; }
        public string TARIH { get; set; }
        public int AMBAR_ID { get; set; }
        public int DURUMU { get; set; }
        public int TOPLAMA_DURUMU { get; set; }
        public bool KILIT { get; set; }
        public int KILIT_USER_ID { get; set; }
        public string CARI { get; set; }
        public bool ADRESLEMELI_TAKIP { get; set; }
        public string KILIT_USER { get; set; }
        public SEVKIYAT_B_DTO() { }
        public SEVKIYAT_B_DTO(Dictionary<string, string> d)
        {
            ID = convert._to_int(d["ID"]);
            BASLIK_ID = convert._to_int(d["BASLIK_ID"]);
            NOT_ = d["NOT_"];
            // The date is stored as preformatted text, so anything reading TARIH back must parse
            // it with the same entity.date_format.
            TARIH = convert._to_datetime(d["TARIH"]).ToString(entity.date_format);
            AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
            DURUMU = convert._to_int(d["DURUMU"]);
            TOPLAMA_DURUMU = convert._to_int(d["TOPLAMA_DURUMU"]);
            KILIT = convert._to_bool(d["KILIT"]);
            KILIT_USER_ID = convert._to_int(d["KILIT_USER_ID"]);
            CARI = d["CARI"];
            ADRESLEMELI_TAKIP = convert._to_bool(d["ADRESLEMELI_TAKIP"]);
            KILIT_USER = d["KILIT_USER"];
        }
    }


    // SEVKIYAT_S
    public class SEVKIYAT_S
    {
        public int ID { get; set; }
        public int BASLIK_ID { get; set; }
        public SEVKIYAT_S() { }
        public SEVKIYAT_S(Dictionary<string, string> d)
        {
            ID = convert._to_int(d["ID"]);
            // The header id is read from the "BID" key, not "BASLIK_ID", so the row must use that
            // alias.
            BASLIK_ID = convert._to_int(d["BID"]);
        }
    }


    // SEVKIYAT_S_ITEM
    public class SEVKIYAT_S_ITEM
    {
        public int ID { get; set; }
        public int SIPARIS_SATIR_ID { get; set; }
        public int AMBAR_ID { get; set; }
        public int BASLIK_ID { get; set; }
        public double MIKTAR { get; set; }
        public String BIRIM { get; set; }
        public int BIRIM_ID { get; set; }
        public int ITEM_ID { get; set; }
        public double CARPAN1 { get; set; }
        public double CARPAN2 { get; set; }
        public String KODU { get; set; }
        public String ACIKLAMASI { get; set; }
        public String KATEGORI { get; set; }
        public int BUNDLE_ID { get; set; }
        public String BUNDLE { get; set; }
        public double BUNDLE_CARPAN { get; set; }
        public double YM { get; set; }

        public SEVKIYAT_S_ITEM() { }
        /// <summary>
        /// String fields call ToString on the dictionary value, so a key that is present but holds
        /// null throws NullReferenceException. Quantity, YM and the three multipliers go through
        /// _to_double.
        /// </summary>
        public SEVKIYAT_S_ITEM(Dictionary<string, object> d)
        {
            ID = convert._to_int(d["ID"]);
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
            YM =  convert._to_double(d["YM"]);
            CARPAN1 = convert._to_double(d["CARPAN1"]);
            CARPAN2 =convert._to_double(d["CARPAN2"]);
            BUNDLE_ID = convert._to_int(d["BUNDLE_ID"]);
            BUNDLE = d["BUNDLE"].ToString();
            BUNDLE_CARPAN = convert._to_double(d["BUNDLE_CARPAN"]);
        }
    }
}
