/*
 * Defines two classes with the same four fields and the same row constructor. Code can fill either
 * one from a row of object values holding BARKOD, ACIKLAMASI, KODU and MIKTAR.
 */
using System.Collections.Generic;
using DORROLOR.business;

namespace DORROLOR.model
{
    public class ADRES_MALZEME_MIKTAR
    {
        public string BARKOD { get; set; }
        public string ACIKLAMASI { get; set; }
        public string KODU { get; set; }
        public double MIKTAR { get; set; }
        public ADRES_MALZEME_MIKTAR(){}
        /// <summary>
        /// All four keys are required. MIKTAR goes through convert._to_double, while the other
        /// values are taken with ToString.
        /// </summary>
        public ADRES_MALZEME_MIKTAR(Dictionary<string,object>d)
        {
            this.BARKOD = d["BARKOD"].ToString();
            this.ACIKLAMASI = d["ACIKLAMASI"].ToString();
            this.KODU = d["KODU"].ToString();
            this.MIKTAR = convert._to_double(d["MIKTAR"]);
        }
    }



    public class address_product_amount
    {
        public string BARKOD { get; set; }
        public string ACIKLAMASI { get; set; }
        public string KODU { get; set; }
        public double MIKTAR { get; set; }
        public address_product_amount() { }
        /// <summary>
        /// Reads the same columns as ADRES_MALZEME_MIKTAR, so the two classes fill identically from
        /// one row.
        /// </summary>
        public address_product_amount(Dictionary<string, object> d)
        {
            this.BARKOD = d["BARKOD"].ToString();
            this.ACIKLAMASI = d["ACIKLAMASI"].ToString();
            this.KODU = d["KODU"].ToString();
            this.MIKTAR = convert._to_double(d["MIKTAR"]);
        }
    }
}
