/*
 * Maps a string dictionary with lower-case keys into a customer record. customer_dto and
 * customer_dto_teltalio copy its id, code and name.
 */
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class customer
    {
        public int id { get; set; }
        public bool status { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string tax_no { get; set; }
        public string tax_zone { get; set; }

        public customer() { }
        /// <summary>
        /// All six keys must exist. Text values are taken as stored, so nulls pass through, and
        /// tax_zone stays text.
        /// </summary>
        public customer(Dictionary<string, string> d)
        {
            id = business.convert._to_int(d["id"]);
            status = business.convert._to_bool(d["status"]);
            code = d["code"];
            name = d["name"];
            tax_no = d["tax_no"];
            tax_zone = d["tax_zone"];
        }
    }
}
