/*
 * A reduced customer summary that carries only id, code and name.
 */
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class customer_dto_teltalio
    {
        public int id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public customer_dto_teltalio() { }
        /// <summary>
        /// firma_kod is not used. Unlike customer_dto, this constructor makes no data lookups and
        /// only copies three fields.
        /// </summary>
        public customer_dto_teltalio(string firma_kod, customer _customer)
        {
            id = _customer.id;
            code = _customer.code;
            name = _customer.name;
        }

        /// <summary>
        /// The id, code and name keys must exist.
        /// </summary>
        public customer_dto_teltalio(Dictionary<string, string> d)
        {
            id = business.convert._to_int(d["id"]);
            code = d["code"];
            name = d["name"];
        }
    }
}
