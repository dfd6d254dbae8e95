/*
 * Defines data shapes for the program: a msg response envelope, request wrappers, payment details,
 * stock items per warehouse and address, report summaries and scan results. Report classes take
 * either numbers a caller has already computed or query rows as dictionaries, which are read
 * through the convert helpers. Stock items copy a lot row and add the warehouse text looked up by
 * id in data._AMBARLAR. Scan results either wrap one lot with its product, or turn a list of lots
 * into stock items, looking each product up in data._MALZEME. There are two parallel sets: one
 * built on SERILOT_VIEW and MALZEME_DTO, and a v2 set built on lot_view and product_dto_v2.
 */
using DORROLOR.business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.model
{
    namespace dto
    {
        /// <summary>
        /// Response envelope holding a success flag, a message text, a payload carried as a string,
        /// a status code and a count n.
        /// </summary>
        public class msg
        {
            public bool success { get; set; } 
            public string str { get; set; } = "";
            public string data { get; set; }
            public string code { get; set; } = "200";
            public int n { get; set; }

            public msg()
            {
            }

            /// <summary>
            /// Unlike the parameterless constructor, which keeps the initializers (str "" and code
            /// "200"), this one overwrites every property. Omitting code therefore gives an empty
            /// code rather than "200", and data becomes "" rather than null.
            /// </summary>
            public msg(bool success, string str = "", string data = "", string code = "", int n =0)
            {
                this.success = success;
                this.str = str;
                this.data = data;
                this.code = code;
                this.n = n;
            }
        }

        /// <summary>
        /// Incoming call made of an action name and its payload, which is kept as a string.
        /// </summary>
        public class request
        {
            public string data { get; set; }
            public string action { get; set; }
        }
        public class request_basic
        {
            public string ip { get; set; }
            public int user_code { get; set; }
            public string token { get; set; }
            public string date_from { get; set; }
            public string date_to { get; set; }
        }
        /// <summary>
        /// Has no parameterless constructor, so both key and title are supplied when an instance is
        /// created.
        /// </summary>
        public class kt
        {
            public string key { get; set; }
            public string title { get; set; }
            public kt(string key, string title)
            {
                this.key = key;
                this.title = title;
            }
        }
        /// <summary>
        /// value is typed object, so any reference or boxed value can be stored in it.
        /// </summary>
        public class parameter
        {
            public string name { get; set; }
            public object value { get; set; }
        }
        public class document
        {
            public string name { get; set; }
            public string src { get; set; }
            public string file_type { get; set; }
        }
        /// <summary>
        /// All four strings start as "", so a fresh instance has no null fields.
        /// </summary>
        public class payment_info
        {
            public string bank { get; set; } = "";
            public string bank_code { get; set; } = "";
            public string account_no { get; set; } = "";
            public string iban { get; set; } = "";
        }
        /// <summary>
        /// Uses the same "" defaults as payment_info for the holder, the number, both expiry parts
        /// and cvv.
        /// </summary>
        public class payment_info_card
        {
            public string owner { get; set; } = "";
            public string number { get; set; } = "";
            public string exp_year { get; set; } = "";
            public string exp_month { get; set; } = "";
            public string cvv { get; set; } = "";
        }

        /// <summary>
        /// One stock position: a quantity of a product in a warehouse, optionally at an address,
        /// with a lot code and expiry text. product is a public field, not a property.
        /// </summary>
        public class depot_item
        {
            public MALZEME_DTO product;
            public double MIKTAR { get; set; }
            public string BIRIM { get; set; }
            public int AMBAR_ID { get; set; }
            public int? ADRES_ID { get; set; }
            public string ADRES { get; set; }
            public string AMBAR { get; set; }      
            public string LOT_NO { get; set; }
            public string KODU { get; set; }
            public string ACIKLAMASI { get; set; }
            public string SKT { get; set; }

            /// <summary>
            /// Copies the lot row field by field. Only AMBAR is not on the row; it comes from
            /// data._AMBARLAR.get_, whose result has ACIKLAMASI read directly, so a warehouse must
            /// be found for AMBAR_ID.
            /// </summary>
            public depot_item(SERILOT_VIEW _SERILOT_VIEW, MALZEME_DTO product)
            {
                MIKTAR = _SERILOT_VIEW.MIKTAR;
                AMBAR_ID = _SERILOT_VIEW.AMBAR_ID;
                AMBAR = data._AMBARLAR.get_(_SERILOT_VIEW.AMBAR_ID).ACIKLAMASI;
                BIRIM = _SERILOT_VIEW.BIRIM;
                BIRIM = _SERILOT_VIEW.BIRIM;
                LOT_NO = _SERILOT_VIEW.LOT_NO;
                KODU = _SERILOT_VIEW.KODU;
                ACIKLAMASI = _SERILOT_VIEW.ACIKLAMASI;
                ADRES_ID = _SERILOT_VIEW.ADRES_ID;
                ADRES = _SERILOT_VIEW.ADRES;
                SKT = _SERILOT_VIEW.SKT;
                this.product = product;
            }
        }

        /// <summary>
        /// The v2 form of depot_item, with English member names; the unit is carried as unit_id
        /// instead of unit text.
        /// </summary>
        public class depot_item_v2
        {
            public product_dto_v2 product;
            public double amount { get; set; }
            public int unit_id { get; set; }
            public int depo_id { get; set; }
            public int? address_id { get; set; }
            public string address { get; set; }
            public string depo { get; set; }
            public string lot_no { get; set; }
            public string code { get; set; }
            public string desc { get; set; }
            public string exp_date { get; set; }

            /// <summary>
            /// Does the same copy as depot_item, mapping title to desc and exp_dt to exp_date. depo
            /// is the ACIKLAMASI of the warehouse that data._AMBARLAR.get_ returns for depo_id.
            /// </summary>
            public depot_item_v2(lot_view _lot_view, product_dto_v2 product)
            {
                amount = _lot_view.amount;
                depo_id = _lot_view.depo_id;
                depo = data._AMBARLAR.get_(_lot_view.depo_id).ACIKLAMASI;
                unit_id = _lot_view.unit_id;
                lot_no = _lot_view.lot_no;
                code = _lot_view.code;
                desc = _lot_view.title;
                address_id = _lot_view.address_id;
                address = _lot_view.address;
                exp_date = _lot_view.exp_dt;
                this.product = product;
            }
        }
        /// <summary>
        /// Payment report totals, already formatted as text with two decimals.
        /// </summary>
        public class report_payment_dep
        {
            public string orders_price_total { get; set; }
            public string payments_amount_total { get; set; }
            public string payments_credit_card { get; set; }
            public string payments_cash { get; set; }
            public string payments_ctoc { get; set; }
            public string payments_check { get; set; }

            /// <summary>
            /// Each amount goes through ToString("N2") using the current thread culture, not
            /// entity.culture. For example, 1234.5 becomes "1,234.50" under an English culture. The
            /// orders_amount_total argument fills orders_price_total.
            /// </summary>
            public report_payment_dep(double orders_amount_total, double payments_amount_total, double payments_credit_card, double payments_cash, double payments_ctoc, double payments_check)
            {
                this.orders_price_total = orders_amount_total.ToString("N2");
                this.payments_amount_total = payments_amount_total.ToString("N2");
                this.payments_credit_card = payments_credit_card.ToString("N2");
                this.payments_cash = payments_cash.ToString("N2");
                this.payments_ctoc = payments_ctoc.ToString("N2");
                this.payments_check = payments_check.ToString("N2");
            }
        }

        public class report_payment
        {
            public double sold { get; set; }
            public double income { get; set; }
            public double income_percentage { get; set; }

            /// <summary>
            /// income_percentage is income as a percent of sold: sold 200 and income 50 give 25,
            /// and income above sold gives a value over 100.
            /// </summary>
            public report_payment(double sold, double income)
            {
                this.sold = sold;
                this.income = income;
                // Dividing by a sold value of zero would give infinity or NaN for doubles, so the
                // share is set to 100 and the constructor returns early.
                if(sold==0)
                {
                    income_percentage = 100;
                    return;
                }
                income_percentage = income * 100 / sold;
            }
        }

        public class report_personnel_doner
        {
            public string personnel { get; set; }
            public double amount_total { get; set; }
            public int count { get; set; }
            public double takeover_amount { get; set; }

            /// <summary>
            /// Reads one query row. Every key must exist, and personnel must be non-null because
            /// ToString is called on it. amount_total is taken from the order_amount column.
            /// </summary>
            public report_personnel_doner(Dictionary<string, object> d)
            {
                personnel = d["personnel"].ToString();
                amount_total = convert._to_double(d["order_amount"]);
                count = convert._to_int(d["count"]);
                takeover_amount = convert._to_double(d["takeover_amount"]);
            }
        }

        public class report_personnel_butcher
        {
            public string personnel { get; set; }
            public string product { get; set; }
            public double amount_total { get; set; }
            public double production_total { get; set; }
            public double wastage_amount { get; set; }
            public double wastage_percent { get; set; }

            /// <summary>
            /// Takes wastage_percent as given in the row rather than deriving it from
            /// wastage_amount and amount_total. personnel and product must be non-null, since
            /// ToString is called on them.
            /// </summary>
            public report_personnel_butcher(Dictionary<string, object> d)
            {
                personnel = d["personnel"].ToString();
                product = d["product"].ToString();
                amount_total = convert._to_double(d["amount_total"]);
                production_total = convert._to_double(d["production_total"]);
                wastage_amount = convert._to_double(d["wastage_amount"]);
                wastage_percent = convert._to_double(d["wastage_percent"]);
            }
        }

        /// <summary>
        /// The list is stored as the same reference that was passed in, not a copy.
        /// </summary>
        public class report_production
        {
            public double production_amount { get; set; }
            public List<product_dto_report> items { get; set; }

            public report_production(double production_amount, List<product_dto_report> items)
            {
                this.production_amount = production_amount;
                this.items = items;
            }
        }

        public class report_wastage
        {
            public double amount { get; set; }
            public string name { get; set; }

            public report_wastage(Dictionary<string, object> d)
            {
                amount = convert._to_double(d["amount"]);
                name = d["name"].ToString();
            }
        }

        public class report_other
        {
            public double production_amount { get; set; }
            public double carcass_amount { get; set; }
            public double carcass_sold { get; set; }
            public double carcass_wastage { get; set; }
            public double carcass_wastage_percent { get; set; }
            public double total_food_cost { get; set; }
            /// <summary>
            /// The empty-list initializer only matters when the constructor is not used, because
            /// the constructor replaces it with whatever list is passed, null included.
            /// </summary>
            public List<report_wastage> wastages { get; set; } = new List<report_wastage> { };

            /// <summary>
            /// carcass_sold comes before carcass_amount in the parameters, the reverse of the
            /// property order, so positional calls must follow this signature.
            /// </summary>
            public report_other(double production_amount, double carcass_sold, double carcass_amount, double carcass_wastage, double carcass_wastage_percent, double total_food_cost, List<report_wastage> wastages)
            {
                this.production_amount = production_amount;
                this.carcass_amount = carcass_amount;
                this.carcass_sold = carcass_sold;
                this.carcass_wastage = carcass_wastage;
                this.carcass_wastage_percent = carcass_wastage_percent;
                this.total_food_cost = total_food_cost;
                this.wastages = wastages;
            }
        }
        public class report_general
        {
            public double sold_amount { get; set; }
            public double orders_amount { get; set; }
            public double payments_amount { get; set; }

            public report_general(double sold_amount, double orders_amount, double payments_amount)
            {
                this.sold_amount = sold_amount;
                this.orders_amount = orders_amount;
                this.payments_amount = payments_amount;
            }
        }

        public class report_used
        {
            public string product { get; set; }
            public double used_amount { get; set; }
            public double produced_amount { get; set; }
            public string date { get; set; }

            /// <summary>
            /// The date is not read from the row; it is stamped with the current local date in
            /// yyyy-MM-dd form when the object is built.
            /// </summary>
            public report_used(Dictionary<string, object> d)
            {
                product = d["product"].ToString();
                used_amount = convert._to_double(d["used_amount"]);
                produced_amount = convert._to_double(d["produced_amount"]);
                date = DateTime.Now.ToString(entity.date_format);
            }

            /// <summary>
            /// Keeps only the date part of dt, formatted with entity.date_format.
            /// </summary>
            public report_used(string product, double used_amount, double produced_amount, DateTime dt)
            {
                this.product = product;
                this.used_amount = used_amount;
                this.produced_amount = produced_amount;
                this.date = dt.ToString(entity.date_format);
            }
        }

        /// <summary>
        /// Scan result. It is either one lot with its product, marked is_party true with a
        /// MALZEME_DTO or false with a BARKOD_MALZEME, or a set of depot_items built from many
        /// lots. Both single-lot forms set is_last_level to true.
        /// </summary>
        public class response_scan_all
        {
            public SERILOT_VIEW party;
            public MALZEME_DTO product;
            public BARKOD_MALZEME product_dto;
            /// <summary>
            /// Starts as an empty array, so the single-lot forms still expose a non-null item
            /// array.
            /// </summary>
            public dto.depot_item[] depot_items = new depot_item[0];
            public bool is_party { get; set; }
            public bool is_last_level { get; set; }

            public response_scan_all(SERILOT_VIEW party, MALZEME_DTO product)
            {
                is_party = true;
                this.party = party;
                this.product = product;
                this.is_last_level = true;
            }

            public response_scan_all(SERILOT_VIEW party, BARKOD_MALZEME product_dto)
            {
                is_party = false;
                this.party = party;
                this.product_dto = product_dto;
                this.is_last_level = true;
            }

            /// <summary>
            /// Leaves party and product unset. Each lot becomes a depot_item whose product comes
            /// from data._MALZEME.get_ using firma_kod, the lot's ITEM_ID and its BIRIM_ID. That is
            /// one lookup per lot, and an empty list gives an empty array.
            /// </summary>
            public response_scan_all(string firma_kod, List<SERILOT_VIEW> lots, bool is_last_level, bool is_party)
            {
                this.is_party = is_party;
                this.is_last_level = is_last_level;
                this.depot_items = lots.Select(x => new depot_item(x, data._MALZEME.get_(firma_kod, x.ITEM_ID, x.BIRIM_ID))).ToArray();
            }

        }

        /// <summary>
        /// The v2 form built on lot_view, product_dto_v2 and barcode_product, with the same rules
        /// for is_party and is_last_level.
        /// </summary>
        public class response_scan_all_v2
        {
            public lot_view party;
            public product_dto_v2 product;
            public barcode_product product_dto;
            public dto.depot_item_v2[] depot_items = new depot_item_v2[0];
            public bool is_party { get; set; }
            public bool is_last_level { get; set; }

            public response_scan_all_v2(lot_view party, product_dto_v2 product)
            {
                is_party = true;
                this.party = party;
                this.product = product;
                this.is_last_level = true;
            }

            public response_scan_all_v2(lot_view party, barcode_product product_dto)
            {
                is_party = false;
                this.party = party;
                this.product_dto = product_dto;
                this.is_last_level = true;
            }

            public response_scan_all_v2(string firma_kod, List<lot_view> lots, bool is_last_level, bool is_party)
            {
                this.is_party = is_party;
                this.is_last_level = is_last_level;
                // Products come from data._MALZEME.get_v2 using firma_kod, stuff_id and unit_id,
                // with one call per lot.
                this.depot_items = lots.Select(x => new depot_item_v2(x, data._MALZEME.get_v2(firma_kod, x.stuff_id, x.unit_id))).ToArray();
            }

        }
    }
}
