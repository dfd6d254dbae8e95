/*
 * Order header models for listing and composition. SIPARIS_B reads a full order row, or is built
 * from a shipment header. SIPARIS_B_DTO is the list form: built from an order row it is tagged
 * "order", and built from a shipment DTO it is tagged "plan", so orders and shipment plans can
 * share one list. order_dto_comp and order_dto_v2 bundle an order_dto with its item list, and
 * order_dto_comp also carries waybills.
 */
using DORROLOR.business;
using DORROLOR.data;
using System;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class SIPARIS_B
    {
        public int ID { get; set; }
        public int BASLIK_ID { get; set; }
        public int? SEVKIYAT_ID { get; set; }
        public string MUSTERI_SIPARIS_NO { get; set; }
        public string ACIKLAMASI { get; set; }
        public string FIS_NO { get; set; }
        public int? CARI_ID { get; set; }
        public string BELGE_NO { get; set; }
        public DateTime TARIH { get; set; }
        public DateTime TESLIM_TARIHI { get; set; }
        public int AMBAR_ID { get; set; }
        public int TUR { get; set; }
        public double NET_ { get; set; }
        public bool BIREBIR { get; set; }


        public SIPARIS_B() { }
        /// <summary>
        /// BASLIK_ID is not read from the row and stays 0. SEVKIYAT_ID and CARI_ID go through
        /// _to_int_ into nullable properties.
        /// </summary>
        public SIPARIS_B(Dictionary<string, object> d)
        {
            ID = convert._to_int(d["ID"]);
            SEVKIYAT_ID = convert._to_int_(d["SEVKIYAT_ID"]);
            ACIKLAMASI = d["ACIKLAMASI"].ToString();
            FIS_NO = d["FIS_NO"].ToString(); 
            MUSTERI_SIPARIS_NO = d["MUSTERI_SIPARIS_NO"].ToString();
            CARI_ID = convert._to_int_(d["CARI_ID"]);
            BELGE_NO = d["BELGE_NO"].ToString();
            TARIH = convert._to_datetime(d["TARIH"]);
            TESLIM_TARIHI = convert._to_datetime(d["TESLIM_TARIHI"]);
            AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
            TUR = convert._to_int(d["TUR"]);
            NET_ = convert._to_double(d["NET_"]);
            BIREBIR = convert._to_bool(d["BIREBIR"]);
        }
        /// <summary>
        /// Stands in for an order using a shipment header. The shipment ID fills both ID and
        /// SEVKIYAT_ID, the text fields are empty, the delivery date equals the shipment date,
        /// AMBAR_ID is 0, TUR is 1, and NET_ stays 0.
        /// </summary>
        public SIPARIS_B(SEVKIYAT_B item)
        {
            ID = item.ID;
            SEVKIYAT_ID = item.ID;
            ACIKLAMASI = "";
            FIS_NO = "";
            MUSTERI_SIPARIS_NO = "";
            CARI_ID = item.CARI_ID;
            BELGE_NO = "";
            TARIH = item.TARIH;
            TESLIM_TARIHI = item.TARIH;
            AMBAR_ID = 0;
            TUR = 1;
            BIREBIR = false;
        }
    }

    public class SIPARIS_B_DTO
    {
        public int ID { get; set; }
        public int BASLIK_ID { get; set; }
        public string FIS_NO { get; set; }
        public int? CARI_ID { get; set; }
        public string BELGE_NO { get; set; }
        public string TARIH { get; set; }
        public string EKLEYEN_TARIHI { get; set; }
        public int TUR { get; set; }
        public double TOPLAM { get; set; }
        public bool BIREBIR { get; set; }
        public string CARI { get; set; }
        public string type { get; set; }
        public SIPARIS_B_DTO() { }
        public SIPARIS_B_DTO(Dictionary<string, object> d)
        {
            ID = convert._to_int(d["ID"]);
            BASLIK_ID = convert._to_int(d["BASLIK_ID"]);
            FIS_NO = d["FIS_NO"].ToString();
            CARI_ID = convert._to_int_(d["CARI_ID"]);
            BELGE_NO = d["BELGE_NO"].ToString();
            // TARIH uses entity.date_format while EKLEYEN_TARIHI uses entity.dt_format.
            // order_dto(SIPARIS_B_DTO) parses EKLEYEN_TARIHI back, so both ends must agree on that
            // format.
            TARIH = convert._to_datetime(d["TARIH"]).ToString(entity.date_format);
            EKLEYEN_TARIHI = convert._to_datetime(d["EKLEYEN_TARIHI"]).ToString(entity.dt_format);
            TUR = convert._to_int(d["TUR"]);
            BIREBIR = convert._to_bool(d["BIREBIR"]);
            // TOPLAM is the only optional column here; without it the total is 0.
            if (d.ContainsKey("TOPLAM"))
                TOPLAM = convert._to_double(d["TOPLAM"]);
            else
                TOPLAM = 0;
            CARI = d["CARI"].ToString();
            type = "order";
        }

        /// <summary>
        /// For a plan, FIS_NO shows the account name. CARI_ID and TUR are 0, and EKLEYEN_TARIHI is
        /// left null.
        /// </summary>
        public SIPARIS_B_DTO(SEVKIYAT_B_DTO item)
        {
            ID = item.ID;
            BASLIK_ID = item.BASLIK_ID;
            FIS_NO = item.CARI;
            CARI_ID = 0;
            BELGE_NO = "";
            TARIH = item.TARIH;
            TUR = 0;
            TOPLAM = 0;
            BIREBIR = false;
            CARI = item.CARI;
            type = "plan";
        }
    }

    /// <summary>
    /// Keeps the passed order and lists as given references; nothing is copied.
    /// </summary>
    public class order_dto_comp
    {
        public order_dto order { get; set; }
        public List<order_item_dto> items { get; set; }
        public List<waybill_dto> waybills { get; set; }
        public order_dto_comp() { }    
        public order_dto_comp(order_dto _order, List<order_item_dto> items, List<waybill_dto> waybills)
        {
            order = _order;
            this.items = items;
            this.waybills = waybills;
        }
    }



    public class order_dto_v2
    {
        public order_dto order { get; set; }
        public List<order_item_dto> order_items { get; set; }

        public order_dto_v2() { }
        public order_dto_v2(order_dto _order, List<order_item_dto> order_items)
        {
            order = _order;
            this.order_items = order_items;
        }
    }
}
