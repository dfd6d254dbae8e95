/*
 * Carries one SAYIM_B row read from an object dictionary, converting each column through the
 * convert helpers. Every listed key must be present, since the dictionary indexer throws
 * KeyNotFoundException on a missing one.
 */
using System;
using System.Collections.Generic;

using DORROLOR.business;

namespace DORROLOR.model
{
    public class SAYIM_B
    {
        public int ID { get; set; }
        public DateTime TARIH { get; set; }
        public string SAAT { get; set; }
        public int KULLANICI_ID { get; set; }
        public string ACIKLAMA { get; set; }
        public bool DURUM { get; set; }
        public DateTime KAPATILMA_ZAMANI { get; set; }
        public bool SAATI_GELMEDEN_SAYILAMASIN { get; set; }
        public int DEPO_ID { get; set; }
        public bool FISI_KESILDI { get; set; }

        public SAYIM_B()
        {

        }

        public SAYIM_B(Dictionary<string, object> d)
        {
            this.ID = convert._to_int(d["ID"]);
            this.TARIH = convert._to_datetime(d["TARIH"]);
            // SAAT arrives as a number, is read as a long and turned into text by
            // stringify.saat_to_dt, so the property holds a string, not a time value.
            this.SAAT = stringify.saat_to_dt(convert._to_long(d["SAAT"]));
            this.KULLANICI_ID = convert._to_int(d["KULLANICI_ID"]);
            this.ACIKLAMA = (d["ACIKLAMA"]).ToString();
            this.DURUM = convert._to_bool(d["DURUM"]);
            this.KAPATILMA_ZAMANI = convert._to_datetime(d["KAPATILMA_ZAMANI"]);
            this.SAATI_GELMEDEN_SAYILAMASIN = convert._to_bool(d["SAATI_GELMEDEN_SAYILAMASIN"]);
            this.DEPO_ID = convert._to_int(d["DEPO_ID"]);
            this.FISI_KESILDI = convert._to_bool(d["FISI_KESILDI"]);
        }
    }
}
