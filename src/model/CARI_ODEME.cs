/*
 * Holds one payment row read from an object dictionary: identifiers, a date, a payment type, an
 * amount and five text fields. payment_dto takes its ID, TARIH and TUTAR, and
 * payment_dto_bank_info takes its four bank fields.
 */
using System;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class CARI_ODEME
    {
        public int ID { get; set; }
        public int CARI_ID { get; set; }
        public DateTime TARIH { get; set; }
        public int ODEME_TIPI { get; set; }
        public double TUTAR { get; set; }
        public string IP { get; set; }
        public string BANKA_ADI { get; set; }
        public string BANKA_KODU { get; set; }
        public string HESAP_NO { get; set; }
        public string IBAN { get; set; }
        /// <summary>
        /// With the empty constructor, the text fields stay null and TARIH stays DateTime.MinValue
        /// until they are set.
        /// </summary>
        public CARI_ODEME() { }
        /// <summary>
        /// Every key read here must exist. A null IP, bank name, bank code, account number or IBAN
        /// fails at ToString().
        /// </summary>
        public CARI_ODEME(Dictionary<string, object> d)
        {
            ID = business.convert._to_int(d["ID"]);
            CARI_ID = business.convert._to_int(d["CARI_ID"]);
            TARIH = business.convert._to_datetime(d["TARIH"]);
            ODEME_TIPI = business.convert._to_int(d["ODEME_TIPI"]);
            TUTAR = business.convert._to_double(d["TUTAR"]);
            IP = d["IP"].ToString();
            BANKA_ADI = d["BANKA_ADI"].ToString();
            BANKA_KODU = d["BANKA_KODU"].ToString();
            HESAP_NO = d["HESAP_NO"].ToString();
            IBAN = d["IBAN"].ToString();
        }
    }
}
