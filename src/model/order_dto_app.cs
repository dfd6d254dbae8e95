/*
 * Order shapes exchanged with the client app. SIPARIS_B_DTO_CLIENT assembles an order to create:
 * from a product list as TUR 0, or from an order_dto_set as TUR 1 with a generated number and the
 * first depot. Each of its lines is built by SIPARIS_S_DTO_CLIENT. order_dto is the list item,
 * filled from a row or from SIPARIS_B_DTO. order_dto_app resolves a translated status label
 * through _SIPARIS.get_status and _languages.val. order_dto_app_report derives an overall shipment
 * status from its items, and order_dto_set turns an order_dto_pay into an order with empty payment
 * data.
 */
using DORROLOR.business;
using DORROLOR.data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.model
{
    public class SIPARIS_B_DTO_CLIENT
    {
        public string FIS_NO { get; set; }
        public int CARI_ID { get; set; }
        public int AMBAR_ID { get; set; }
        public string BELGE_NO { get; set; }
        public string ACIKLAMASI { get; set; }

        public DateTime TESLIM_TARIHI { get; set; }
        public int TUR { get; set; }
        public int? SEVKIAYT_ADRESI { get; set; }
        public List<SIPARIS_S_DTO_CLIENT> SATIRS { get; set; }
        public int DOVIZ_ID { get; set; }
        public int BIREBIR { get; set; }

        public double TOPLAM { get; set; }
        public double EKSTRALAR_TOPLAMI { get; set; }
        public double GENEL_TOPLAM { get; set; }
        public double KDV_TUTAR { get; set; }
        public double NET_ { get; set; }
        
        public SIPARIS_B_DTO_CLIENT() { }
        /// <summary>
        /// Fills only SATIRS, one SIPARIS_S_DTO_CLIENT per item under firma_kod. All header fields
        /// keep their defaults, and firma_id is not used.
        /// </summary>
        public SIPARIS_B_DTO_CLIENT(int firma_id, string firma_kod, List<order_item_dto_set> _order_items)
        {
            SATIRS = _order_items.Select(x => new SIPARIS_S_DTO_CLIENT(firma_kod, x)).ToList();
        }

        /// <summary>
        /// Delivery is set to the local current time with no delivery address. DOVIZ_ID and the
        /// totals stay 0.
        /// </summary>
        public SIPARIS_B_DTO_CLIENT(string fis_no, string desc, int CARI_ID, int AMBAR_ID, List<product_dto_comp> items)
        {
            TUR = 0;
            FIS_NO = fis_no;
            this.CARI_ID = CARI_ID;
            ACIKLAMASI = desc;
            this.AMBAR_ID = AMBAR_ID;
            SATIRS = items.Select(x => new SIPARIS_S_DTO_CLIENT(x)).ToList();
            TESLIM_TARIHI = DateTime.Now;
            SEVKIAYT_ADRESI = null;
            BIREBIR = 0;
        }

        public SIPARIS_B_DTO_CLIENT(int firma_id, string firma_kod, order_dto_set _order)
        {
            TUR = 1;
            FIS_NO = data.@global.get_order_no(firma_kod, "1");
            CARI_ID = _order.customer_id;
            AMBAR_ID = _AMBARLAR.get(firma_id, firma_kod, false).First().ID;
            BELGE_NO = "";
            ACIKLAMASI = "";
            TESLIM_TARIHI = _order.delivery_date;
            SEVKIAYT_ADRESI = _order.address_id;
            SATIRS = _order.order_items.Select(x => new SIPARIS_S_DTO_CLIENT(firma_kod, x)).ToList();
        }
    }

    public class order_dto
    {
        public int id { get; set; }
        public string no { get; set; }
        public int? customer_id { get; set; }
        public int depot_user_id { get; set; }
        public string doc_no { get; set; }
        public string date { get; set; }
        public int type { get; set; }
        public int state { get; set; }
        public double total { get; set; }
        public string customer { get; set; }
        public string depot_user { get; set; }
        public order_dto() { }
        public order_dto(Dictionary<string, string> d)
        {
            id = convert._to_int(d["id"]);
            no = d["no"];
            customer_id = convert._to_int(d["customer_id"]);
            depot_user_id = convert._to_int(d["depot_user_id"]);
            doc_no = d["doc_no"];
            date = convert._to_datetime(d["date"]).ToString(entity.date_format);
            type = convert._to_int(d["type"]);
            // state is optional and defaults to 0. customer_id is nullable but is filled through
            // _to_int.
            state =d.ContainsKey("state") ? convert._to_int(d["state"]):0;
            customer = d["customer"];
            depot_user = d["depot_user"];
        }
        /// <summary>
        /// depot_user_id, depot_user, state and total keep their defaults. The date is parsed from
        /// EKLEYEN_TARIHI and reformatted with dt_format, and a "plan" DTO leaves that field null.
        /// </summary>
        public order_dto(SIPARIS_B_DTO d)
        {
            id = d.ID;
            no = d.FIS_NO;
            customer_id = d.CARI_ID;
            doc_no = d.BELGE_NO;
            date = convert._to_datetime(d.EKLEYEN_TARIHI).ToString(entity.dt_format);
            type = d.TUR;
            customer = d.CARI;
        }
    }

    public class order_dto_comp_app
    {
        public int id { get; set; }
        public string date { get; set; }
        public string date_delivery { get; set; }
        public List<order_item_dto_app> items { get; set; }
        public order_dto_comp_app(int id, DateTime dt, DateTime dt_delivery, List<order_item_dto_app> items)
        {
            this.id = id;
            this.date = dt.ToString(entity.date_format);
            this.date_delivery = dt_delivery.ToString(entity.date_format);
            this.items = items;

        }
    }

    public class order_dto_app
    {
        public int id { get; set; }
        public string code { get; set; }
        public int status { get; set; }
        public string status_ { get; set; }
        public order_dto_app() { } 
        /// <summary>
        /// get_status is called with firma_kod and the order id. 1, 2 and 3 map to Preparing,
        /// Delivering and Delivered, and any other value keeps "Preparing". The chosen English
        /// label is then passed through _languages.val for lang_id.
        /// </summary>
        public order_dto_app(string lang_id, string firma_kod, Dictionary<string, string> d)
        {
            id = convert._to_int(d["id"]);
            code = d["code"];
            status = _SIPARIS.get_status(firma_kod, id);
            status_ = "Preparing";
            switch (status)
            {
                case 1:
                    status_ = "Preparing";
                    break;
                case 2:
                    status_ = "Delivering";
                    break;
                case 3:
                    status_ = "Delivered";
                    break;
            }
            status_ = _languages.val(lang_id, status_);
        }
    }

    public class order_dto_app_report
    {
        public string code { get; set; }
        public string customer { get; set; }
        public string date { get; set; }
        public double price_total { get; set; }
        public string date_delivery { get; set; }
        public double amount_total { get; set; }
        public int shipment_status { get; set; }
        public int shipment_status_ { get; set; }
        public List<order_item_dto_app_report> items { get; set; }

        public order_dto_app_report() { }
        public order_dto_app_report(Dictionary<string, object> d, List<order_item_dto_app_report> items)
        {
            this.items = items;
            code = d["code"].ToString();
            customer = d["customer"].ToString();
            price_total = convert._to_double(d["price_total"]);
            amount_total = convert._to_double(d["amount_total"]);
            date = convert._to_datetime(d["date"]).ToString(entity.date_format);
            date_delivery = convert._to_datetime(d["date_delivery"]).ToString(entity.date_format);
            // Compares the sum of item statuses to the item count. Statuses 1,1,1 sum to 3, which
            // equals the count, giving 2. Statuses 1,0,0 sum to 1, giving 1. All zeros give 0. An
            // empty list sums to 0, which equals its count of 0, so it gives 2. A null items list
            // throws here.
            if (items.Sum(x=>x.shipment_status)== items.Count)
            {
                shipment_status = 2;
                return;
            }
            if (items.Sum(x => x.shipment_status) > 0)
            {
                shipment_status = 1;
                return;
            }
            shipment_status = 0;

        }
    }

    public class order_dto_set
    {
        public int customer_id { get; set; }
        public int address_id { get; set; }
        public int payment_method { get; set; }
        public DateTime delivery_date { get; set; }

        public dto.document[] payment_documents { get; set; }
        public dto.payment_info payment_info { get; set; }
        public List<order_item_dto_set> order_items { get; set; }
        public order_dto_set() { }
        /// <summary>
        /// Payment documents start as an empty array and payment_info as a new default object.
        /// order_items is the same list reference as in _order.
        /// </summary>
        public order_dto_set(order_dto_pay _order)
        {
            address_id = _order.address_id;
            customer_id = _order.customer_id;
            payment_method = _order.payment_method;
            delivery_date = _order.delivery_date;
            payment_documents = new dto.document[0];
            payment_info = new dto.payment_info();
            order_items = _order.order_items;
        }
    }
}
