/*
 * Builds a shipment summary in two steps. The constructor reads id, code and a yyyy-MM-dd date
 * from a header row. Then set fills the totals, unit and order id from a second row and returns
 * the same instance, so the two calls can be chained.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class shipment_dto
    {
        public int id { get; set; }
        public string code { get; set; }
        public string date { get; set; }
        public double amount_total { get; set; }
        public string unit { get; set; }
        public double price_total { get; set; }
        public int order_id { get; set; }

        public shipment_dto()
        {
        }

        public shipment_dto(Dictionary<string, string> fb)
        {
            id = convert._to_int(fb["id"]);
            code = fb["code"];
            date = convert._to_datetime(fb["date"]).ToString(entity.date_format);
        }

        public shipment_dto set(Dictionary<string, object> s)
        {
            amount_total = convert._to_double(s["amount_total"]);
            price_total = convert._to_double(s["price_total"]);
            unit = s["unit"].ToString();
            order_id = convert._to_int(s["order_id"]);
            return this;
        }
    }
}
