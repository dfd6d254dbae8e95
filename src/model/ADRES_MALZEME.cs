/*
 * Holds a product quantity at one address, built from a row of object values. LOT_NO is the only
 * optional column.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{    
    public class ADRES_MALZEME { public int ADRESID { get; set; } public string ADDRESS_NAME { get; set; } public string PRODUCT_CODE { get; set; } public string LOT_NO { get; set; } public double QTY { get; set; }
        public ADRES_MALZEME()
        {
        }

        /// <summary>
        /// The other four keys are required. A null value under a string column throws when
        /// ToString is called.
        /// </summary>
        public ADRES_MALZEME(Dictionary<string,object> d)
        {
            this.ADRESID = convert._to_int(d["ADRESID"]);
            this.ADDRESS_NAME = d["ADDRESS_NAME"].ToString();
            this.PRODUCT_CODE = d["PRODUCT_CODE"].ToString();
            this.LOT_NO = d.ContainsKey("LOT_NO") ? d["LOT_NO"].ToString() : "";
            this.QTY = convert._to_double(d["QTY"]);
        }
    }
}
