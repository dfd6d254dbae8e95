/*
 * Turns one row, given as a string-keyed dictionary, into either a full header record (FBASLIK) or
 * a lighter list view (FBASLIK_DTO) whose date and time are already display text. Field values go
 * through the convert helpers. The list view formats TARIH with entity.date_format and turns the
 * numeric SAAT into text with stringify.saat_to_dt.
 */
using DORROLOR.business;
using System;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class FBASLIK
    {
        public int ID { get; set; }
        public int BASLIK_ID { get; set; }
        public int SEVKIYAT_ID { get; set; }
        public string FIS_NO { get; set; }
        public string BELGE_NO { get; set; }
        public DateTime TARIH { get; set; }
        public Int64 SAAT { get; set; }
        public int AMBAR_ID1 { get; set; }
        public int AMBAR_ID2 { get; set; }
        public int TUR { get; set; }
        public string CARI { get; set; }
        public bool ADRESLEMELI_TAKIP { get; set; }

        public FBASLIK()
        {
        }

        /// <summary>
        /// Every key read with the plain indexer must be present, or Dictionary throws
        /// KeyNotFoundException. Only BASLIK_ID, CARI and ADRESLEMELI_TAKIP are optional; when
        /// missing they fall back to 0, an empty string and false.
        /// </summary>
        public FBASLIK(Dictionary<string, string> d)
        {
            ID = convert._to_int(d["ID"]);
            BASLIK_ID = d.ContainsKey("BASLIK_ID") ? convert._to_int(d["BASLIK_ID"]) : 0;
            SEVKIYAT_ID = convert._to_int(d["SEVKIYAT_ID"]);
            FIS_NO = d["FIS_NO"];
            BELGE_NO = d["BELGE_NO"];
            TARIH = convert._to_datetime(d["TARIH"]);
            SAAT = convert._to_long(d["SAAT"]);
            AMBAR_ID1 = convert._to_int(d["AMBAR_ID1"]);
            AMBAR_ID2 = convert._to_int(d["AMBAR_ID2"]);
            TUR = convert._to_int(d["TUR"]);
            CARI = d.ContainsKey("CARI") ? d["CARI"] : "";
            ADRESLEMELI_TAKIP = d.ContainsKey("ADRESLEMELI_TAKIP") ? convert._to_bool(d["ADRESLEMELI_TAKIP"]) : false;
        }
    }

    public class FBASLIK_DTO
    {
        public int ID { get; set; }
        public string FIS_NO { get; set; }
        public int AMBAR_ID { get; set; }
        public string AMBAR { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public int items_count { get; set; }

        public FBASLIK_DTO()
        {
        }

        /// <summary>
        /// Needs the keys ID, FIS_NO, AMBAR_ID, AMBAR, TARIH, SAAT and items_count. The date keeps
        /// only the day part in yyyy-MM-dd form, and any time of day in TARIH is dropped; the time
        /// text comes from SAAT instead.
        /// </summary>
        public FBASLIK_DTO(Dictionary<string, string> d)
        {
            ID = convert._to_int(d["ID"]);
            FIS_NO = d["FIS_NO"];
            AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
            AMBAR = d["AMBAR"];
            date = convert._to_datetime(d["TARIH"]).ToString(entity.date_format);
            time = DORROLOR.business.stringify.saat_to_dt(convert._to_long(d["SAAT"]));
            items_count = convert._to_int(d["items_count"]);
        }

        /// <summary>
        /// Stores the values exactly as given, with no formatting, so date and time should already
        /// be in the text form the dictionary constructor produces.
        /// </summary>
        public FBASLIK_DTO(int ID, string FIS_NO, int AMBAR_ID, string AMBAR, string date, string time, int items_count)
        {
            this.ID = ID;
            this.FIS_NO = FIS_NO;
            this.AMBAR_ID = AMBAR_ID;
            this.AMBAR = AMBAR;
            this.date = date;
            this.time = time;
            this.items_count = items_count;
        }
    }
}
