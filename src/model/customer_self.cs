/*
 * Maps an object dictionary into a fuller customer record that adds address, phone and email to
 * the fields customer holds.
 */
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class customer_self
    {
        public int id { get; set; }
        public bool status { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string tax_no { get; set; }
        public string tax_zone { get; set; }
        public string address { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public customer_self() { }
        /// <summary>
        /// All nine keys are required. Each text value goes through ToString, so a null under any
        /// of them throws NullReferenceException.
        /// </summary>
        public customer_self(Dictionary<string, object> d)
        {
            id = business.convert._to_int(d["id"]);
            status = business.convert._to_bool(d["status"]);
            code = d["code"].ToString();
            name = d["name"].ToString();
            tax_no = d["tax_no"].ToString();
            tax_zone = d["tax_zone"].ToString();
            address = d["address"].ToString();
            phone = d["phone"].ToString();
            email = d["email"].ToString();
        }
    }
}
