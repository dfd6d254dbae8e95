/*
 * Turns a shipment report row of strings into a client shape and reformats both dates with the
 * shared entity.date_format.
 */
using System.Collections.Generic;
using DORROLOR.business;

namespace DORROLOR.model
{
    public class report_shipment_dto
    {
        public string code { get; set; }
        public string customer { get; set; }
        public string shipment_date { get; set; }
        public string shipment_address { get; set; }
        public string delivery_date { get; set; }
        public double amount_total { get; set; }
        public string shipment_staff { get; set; }

        public report_shipment_dto()
        {

        }

        public report_shipment_dto(Dictionary<string, string> fb)
        {
            code = fb["code"];
            customer = fb["customer"];
            // Both dates are parsed and then rendered again, so the output follows
            // entity.date_format rather than the row's own text. Every key is required.
            shipment_date = convert._to_datetime(fb["shipment_date"]).ToString(entity.date_format);
            delivery_date = convert._to_datetime(fb["delivery_date"]).ToString(entity.date_format);
            shipment_address = fb["shipment_address"].ToString();
            amount_total = convert._to_double(fb["amount_total"]);
            shipment_staff = fb["shipment_staff"];
        }
    }
}
