/*
 * Builds a customer summary in one of two ways: from a customer plus two data lookups, or directly
 * from a string dictionary.
 */
using System;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class customer_dto
    {
        public int id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public double current_balance { get; set; }
        public string last_transaction_date { get; set; }

        public customer_dto() { }
        /// <summary>
        /// The last transaction date is looked up by customer id and the balance by customer code,
        /// both under firma_kod.
        /// </summary>
        public customer_dto(string firma_kod, customer _customer)
        {
            id = _customer.id;
            code = _customer.code;
            name = _customer.name;

            string RESULT02 = data._SIPARIS.get_customer_last(firma_kod, _customer.id);
            // A null result leaves last_transaction_date null. Any other text is parsed with
            // DateTime.Parse, which throws FormatException if the text is not a date, and is then
            // reformatted with entity.date_format.
            if (RESULT02 != null)
            {
                last_transaction_date = DateTime.Parse(RESULT02).ToString(entity.date_format);
            }
            current_balance = data._CARI_ODEMELERI_V2.get_balance(firma_kod, _customer.code);
        }

        /// <summary>
        /// This constructor makes no lookups, and last_transaction_date stays null.
        /// </summary>
        public customer_dto(Dictionary<string, string> d)
        {
            id = business.convert._to_int(d["id"]);
            code = d["code"];
            name = d["name"];
            current_balance = business.convert._to_double(d["current_balance"]);
        }
    }
}
