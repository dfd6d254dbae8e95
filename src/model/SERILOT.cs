/*
 * Models SERILOT rows and SERILOT_VIEW rows, each filled from an object dictionary through the
 * convert helpers. SERILOT_VIEW has three more constructors. One takes explicit quantity, lot and
 * unit values; one is built from an AYIRMA record and looks up the unit code and factors through
 * data._MALZEME_BIRIMI.get_; the dictionary one tolerates missing ID, KATEGORI, ADRES_ID, ADRES
 * and SKT keys. Dates are kept as DateTime in SERILOT but as entity.date_format strings in
 * SERILOT_VIEW.
 */
using System;
using System.Collections.Generic;

using DORROLOR.business;

namespace DORROLOR.model
{
    public class SERILOT
    {

        public int ID { get; set; }

        public int TURU { get; set; }
        public int SATIR_ID { get; set; }
        public int ITEM_ID { get; set; }
        public int BIRIM_ID { get; set; }
        public string BIRIM { get; set; }

        public double MIKTAR { get; set; }

        public string LOT_NO { get; set; }
        public string ACIKLAMA { get; set; }

        public int AMBAR_ID { get; set; }

        public int PERSONEL_ID { get; set; }
        public bool FIS_KILIT { get; set; }
        public bool G_C { get; set; }
        public DateTime SKT { get; set; }

        public SERILOT()
        {

        }

        public SERILOT(Dictionary<string, object> d)
        {

            this.ID = convert._to_int(d["ID"]);

            this.TURU = convert._to_int(d["TURU"]);
            this.SATIR_ID = convert._to_int(d["SATIR_ID"]);
            this.ITEM_ID = convert._to_int(d["ITEM_ID"]);
            this.BIRIM_ID = convert._to_int(d["BIRIM_ID"]);

            this.MIKTAR = convert._to_double(d["MIKTAR"]);

            // LOT_NO and ACIKLAMA call ToString on the raw value, so both keys must exist, and a
            // null value throws NullReferenceException.
            this.LOT_NO = d["LOT_NO"].ToString();
            this.ACIKLAMA = d["ACIKLAMA"].ToString();

            this.AMBAR_ID = convert._to_int(d["AMBAR_ID"]);

            this.PERSONEL_ID = convert._to_int(d["PERSONEL_ID"]);
            this.FIS_KILIT = convert._to_bool(d["FIS_KILIT"]);
            this.G_C = convert._to_bool(d["G_C"]);
            this.SKT = convert._to_datetime(d["SKT"]);
        }

    }

    public class SERILOT_VIEW
    {
        public int ID { get; set; }

        public string KATEGORI { get; set; }
        public double MIKTAR { get; set; }

        public string KUTO_NO { get; set; }
        public string LOT_NO { get; set; }

        public string ACIKLAMASI { get; set; }
        public string KODU { get; set; }

        public string BIRIM { get; set; }

        public int BIRIM_ID { get; set; }

        public int ITEM_ID { get; set; }

        public int AMBAR_ID { get; set; }

        public int ? ADRES_ID { get; set; }
        public string ADRES { get; set; }

        public double CARPAN1 { get; set; }
        public double CARPAN2 { get; set; }

        public string SKT { get; set; }

        public bool SERI_LOT { get; set; }

        public bool is_party { get; set; }

        public SERILOT_VIEW()
        {

        }

        /// <summary>
        /// Sets SERI_LOT to true alongside the given values; ID, ITEM_ID, AMBAR_ID and the text
        /// fields keep their defaults.
        /// </summary>
        public SERILOT_VIEW(double MIKTAR, string LOT_NO, string BIRIM, int BIRIM_ID, double CARPAN1, double CARPAN2)
        {
            this.MIKTAR = MIKTAR;
            this.LOT_NO = LOT_NO;
            this.SERI_LOT = true;
            this.BIRIM = BIRIM;
            this.BIRIM_ID = BIRIM_ID;
            this.CARPAN1 = CARPAN1;
            this.CARPAN2 = CARPAN2;
        }

        /// <summary>
        /// MIKTAR is fixed at 1 and is_party is set. BIRIM_ID takes ANABIRIM_ID, while BIRIM,
        /// CARPAN1 and CARPAN2 come from the unit row fetched for firma_kod by _AYIRMA.BIRIM_ID.
        /// </summary>
        public SERILOT_VIEW (string firma_kod, AYIRMA _AYIRMA, string KUTO_NO)
        {
            MIKTAR = 1;
            this.KUTO_NO = KUTO_NO; 
            LOT_NO = _AYIRMA.LOT_NO;
            SERI_LOT = true;

            ITEM_ID = _AYIRMA.ITEM_ID;
            ACIKLAMASI = _AYIRMA.ACIKLAMASI;

            BIRIM_ID = _AYIRMA.ANABIRIM_ID;
            var birim = data._MALZEME_BIRIMI.get_(firma_kod, _AYIRMA.BIRIM_ID);
            BIRIM = birim.KODU;
            CARPAN1 = birim.CARPAN1;
            CARPAN2 = birim.CARPAN2;

            SKT = _AYIRMA.SKT.ToString(entity.date_format);
           
            is_party = true;
        }

        public SERILOT_VIEW(Dictionary<string, object> d)
        {
            // ID and KATEGORI fall back to 0 and an empty string when missing; every key read
            // without a ContainsKey check must be present.
            this.ID = d.ContainsKey("ID") ? convert._to_int(d["ID"]) : 0;
            this.KATEGORI = d.ContainsKey("KATEGORI") ? d["KATEGORI"].ToString() : "";
            this.MIKTAR = convert._to_double(d["MIKTAR"]);
            this.LOT_NO = d["LOT_NO"].ToString();
            this.ACIKLAMASI = d["ACIKLAMASI"].ToString();
            this.KODU = d["KODU"].ToString();
            this.BIRIM = d["BIRIM"].ToString();
            this.BIRIM_ID = convert._to_int(d["BIRIM_ID"]);
            this.ITEM_ID = convert._to_int(d["ITEM_ID"]);
            this.AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
            this.ADRES_ID = (d.ContainsKey("ADRES_ID")) ? convert._to_int_(d["ADRES_ID"]) : null;
            this.ADRES = d.ContainsKey("ADRES") ? d["ADRES"].ToString() : "";
            this.CARPAN1 = convert._to_double(d["CARPAN1"]);
            this.CARPAN2 = convert._to_double(d["CARPAN2"]);
            this.SERI_LOT = convert._to_bool(d["SERI_LOT"]);
            // When present, SKT is parsed to DateTime and rewritten with entity.date_format, so
            // any form that convert._to_datetime reads ends up in one text layout.
            this.SKT = d.ContainsKey("SKT") ? convert._to_datetime(d["SKT"]).ToString(entity.date_format) : "";
        }
    }
}
