/*
 * Holds one exchange-rate row: a currency name, a date, and four rates, which are forex and
 * banknote buying and selling. currency picks one of the two selling rates from it for display.
 */
using System;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class DOVIZ
    {
        public int ID { get; set; }
        public DateTime Date_ { get; set; }
        public string CurrencyName { get; set; }
        public Double ForexBuying { get; set; }
        public Double ForexSelling { get; set; }
        public Double BanknoteBuying { get; set; }
        public Double BanknoteSelling { get; set; }

        public DOVIZ() { }
        /// <summary>
        /// The type argument is not read. Every key, including all four rate keys, must be present,
        /// and a null CurrencyName fails at ToString.
        /// </summary>
        public DOVIZ(Dictionary<string, object> d, int type)
        {
            ID = business.convert._to_int(d["ID"]);
            Date_ = business.convert._to_datetime(d["Date_"]);
            CurrencyName = d["CurrencyName"].ToString();
            ForexBuying = business.convert._to_double(d["ForexBuying"]);
            ForexSelling = business.convert._to_double(d["ForexSelling"]);
            BanknoteBuying = business.convert._to_double(d["BanknoteBuying"]);
            BanknoteSelling = business.convert._to_double(d["BanknoteSelling"]);
        }
    }
}
