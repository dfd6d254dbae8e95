/*
 * Holds unit rows in two shapes: MALZEME_BIRIMI, read from uppercase columns, and product_unit,
 * read from lowercase keys. Each maps an ID, an owner ID, a code, a main-unit flag and two factors
 * with the convert helpers, and both dictionary constructors require every key they read.
 */
using System.Collections.Generic;

using DORROLOR.business;

namespace DORROLOR.model
{
    public class MALZEME_BIRIMI
    {
        // item unit

        public int ID { get; set; }

        public int ITEM_ID { get; set; }

        public string KODU { get; set; }

        public bool ANABIRIM { get; set; }

        /// <summary>
        /// CARPAN1 and CARPAN2 are copied as read; the AYIRMA-based constructors in SERILOT_VIEW
        /// and product_dto_comp take their factor values from these two fields.
        /// </summary>
        public double CARPAN1 { get; set; }
        public double CARPAN2 { get; set; }

        public MALZEME_BIRIMI ()
        {

        }

        public MALZEME_BIRIMI (Dictionary<string, object> d)
        {
            this.ID = convert._to_int(d["ID"]);
            this.ITEM_ID = convert._to_int(d["ITEM_ID"]);
            this.KODU = d["KODU"].ToString();
            this.ANABIRIM = convert._to_bool(d["ANABIRIM"]);
            this.CARPAN1 = convert._to_double(d["CARPAN1"]);
            this.CARPAN2 = convert._to_double(d["CARPAN2"]);
        }

    }

    public class product_unit
    {
        public int id { get; set; }

        public int product_id { get; set; }

        public string code { get; set; }

        /// <summary>
        /// unit_main goes through convert._to_bool, as ANABIRIM does in MALZEME_BIRIMI.
        /// </summary>
        public bool unit_main { get; set; }

        public double factor_1 { get; set; }
        public double factor_2 { get; set; }

        public product_unit()
        {

        }

        public product_unit (Dictionary<string, object> d)
        {
            this.id = convert._to_int(d["id"]);

            this.product_id = convert._to_int(d["product_id"]);

            this.code = d["code"].ToString();
            this.unit_main = convert._to_bool(d["unit_main"]);
            this.factor_1 = convert._to_double(d["factor_1"]);
            this.factor_2 = convert._to_double(d["factor_2"]);
        }
    }
}
