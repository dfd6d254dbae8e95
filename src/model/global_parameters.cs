/*
 * Reads a single flag from a parameters row into check_party_exp_date; the column key must be
 * present or the constructor throws.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class global_parameters
    {
        public bool check_party_exp_date { get; set; }

        public global_parameters(Dictionary<string, object> d)
        {
            check_party_exp_date = convert._to_bool(d["LOT_TAKIBINDE_TARIH_KONTROLU_OLACAK"]);
        }
    }
}
