/*
 * Maps one inventory row from an object dictionary whose keys are the property names themselves,
 * all of them required. Numbers go through the convert helpers and text through ToString.
 */
using System.Collections.Generic;

using DORROLOR.business;

namespace DORROLOR.model
{
    public class product_dto_inventory
    {
        public int id { get; set; }
        public string code { get; set; }
        public string name { get; set; }

        public double amount { get; set; }

        public string unit_ { get; set; }

        public int count { get; set; }

        public double cost { get; set; }

        /// <summary>
        /// cost_total is read as given; it is not computed here from cost and amount or count.
        /// </summary>
        public double cost_total { get; set; }

        public product_dto_inventory()
        {

        }

        public product_dto_inventory(Dictionary<string, object> d)
        {
            this.id = convert._to_int(d["id"]);

            this.code = d["code"].ToString();
            this.name = d["name"].ToString();

            this.amount = convert._to_double(d["amount"]);

            this.unit_ = d["unit_"].ToString();

            this.count = convert._to_int(d["count"]);

            this.cost = convert._to_double(d["cost"]);
            this.cost_total = convert._to_double(d["cost_total"]);
        }
    }
}
