/*
 * Builds SAYIM_TASK from a string dictionary, storing its dates as formatted text, then projects
 * it into three lighter shapes. counting copies five fields; counting_dto copies seven and can
 * also be built straight from the dictionary; counting_task reads the same keys as SAYIM_TASK
 * under other property names. The dictionary constructors need every key they read, including
 * KULLANICI and ADRESLEMELI_TAKIP. The SAYIM_TASK-based constructors copy the already formatted
 * strings without parsing them again.
 */
using System.Collections.Generic;

using DORROLOR.business;

namespace DORROLOR.model
{
    public class SAYIM_TASK
    {
        public int ID { get; set; }
        public string TARIH { get; set; }
        public string SAAT { get; set; }
        public int KULLANICI_ID { get; set; }
        public string ACIKLAMA { get; set; }
        public bool DURUM { get; set; }
        public string KAPATILMA_ZAMANI { get; set; }
        public bool SAATI_GELMEDEN_SAYILAMASIN { get; set; }
        public int DEPO_ID { get; set; }
        public bool FISI_KESILDI { get; set; }
        public string KULLANICI { get; set; }
        public bool ADRESLEMELI_TAKIP { get; set; }

        public SAYIM_TASK()
        {

        }

        public SAYIM_TASK(Dictionary<string, string> d)
        {
            this.ID = convert._to_int(d["ID"]);
            // TARIH and SAAT both come from the one TARIH column, formatted once with
            // entity.date_format and once with entity.time_format, so the time part of TARIH is
            // the only source of SAAT.
            this.TARIH = convert._to_datetime(d["TARIH"]).ToString(entity.date_format);
            this.SAAT = convert._to_datetime(d["TARIH"]).ToString(entity.time_format);
            this.KULLANICI_ID = convert._to_int(d["KULLANICI_ID"]);
            this.ACIKLAMA = d["ACIKLAMA"];
            this.DURUM = convert._to_bool(d["DURUM"]);
            // KAPATILMA_ZAMANI is formatted with date_format, the same pattern as TARIH, not with
            // time_format.
            this.KAPATILMA_ZAMANI = convert._to_datetime(d["KAPATILMA_ZAMANI"]).ToString(entity.date_format);
            this.SAATI_GELMEDEN_SAYILAMASIN = convert._to_bool(d["SAATI_GELMEDEN_SAYILAMASIN"]);
            this.DEPO_ID = convert._to_int(d["DEPO_ID"]);
            this.FISI_KESILDI = convert._to_bool(d["FISI_KESILDI"]);
            this.KULLANICI = d["KULLANICI"];
            this.ADRESLEMELI_TAKIP = convert._to_bool(d["ADRESLEMELI_TAKIP"]);
        }
    }

    public class counting
    {
        public int id { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public string title { get; set; }
        public int DEPO_ID { get; set; }
        public counting()
        {

        }
        /// <summary>
        /// Copies from an existing SAYIM_TASK, so date and time are the strings already formatted
        /// there; a task built with the empty constructor yields nulls for them.
        /// </summary>
        public counting(SAYIM_TASK item)
        {        
            id = item.ID;
            date = item.TARIH;
            time = item.SAAT;
            title = item.ACIKLAMA;
            DEPO_ID = item.DEPO_ID;
        }
    }

    public class counting_dto
    {
        public int id { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public int user_id { get; set; }
        public string description { get; set; }
        public bool status { get; set; }
        public int warehouse_id { get; set; }

        public counting_dto()
        {

        }

        /// <summary>
        /// Parses the dictionary directly with the same TARIH split as SAYIM_TASK, giving matching
        /// date and time strings for the same row; only the six keys read here are required.
        /// </summary>
        public counting_dto( Dictionary<string, string> d)
        {
            id = convert._to_int(d["ID"]);
            date =  convert._to_datetime(d["TARIH"]).ToString(entity.date_format);
            time =  convert._to_datetime(d["TARIH"]).ToString(entity.time_format);
            user_id = convert._to_int(d["KULLANICI_ID"]);
            description = d["ACIKLAMA"];
            status = convert._to_bool(d["DURUM"]);
            warehouse_id = convert._to_int(d["DEPO_ID"]);
        }

        public counting_dto(SAYIM_TASK item)
        {
            id = item.ID;
            date = item.TARIH;
            time = item.SAAT;
            user_id = item.KULLANICI_ID;
            description = item.ACIKLAMA;
            status = item.DURUM;
            warehouse_id = item.DEPO_ID;
        }
    }

    public class counting_task
    {
        public int id { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public int user_id { get; set; }
        public string desc { get; set; }
        public bool status { get; set; }
        public string closing_date { get; set; }
        public bool disallow_count_time { get; set; }
        public int warehouse_id { get; set; }
        public bool waybill_interrupted { get; set; }
        public string user { get; set; }
        public bool has_address { get; set; }

        public counting_task()
        {

        }

        /// <summary>
        /// Reads the same eleven keys as the SAYIM_TASK constructor and fills each field the same
        /// way, so a change to one mapping must be made in both to keep the two shapes consistent.
        /// </summary>
        public counting_task(Dictionary<string, string> d)
        {
            this.id = convert._to_int(d["ID"]);
            this.date = convert._to_datetime(d["TARIH"]).ToString(entity.date_format);
            this.time = convert._to_datetime(d["TARIH"]).ToString(entity.time_format);
            this.user_id = convert._to_int(d["KULLANICI_ID"]);
            this.desc = d["ACIKLAMA"];
            this.status = convert._to_bool(d["DURUM"]);
            this.closing_date = convert._to_datetime(d["KAPATILMA_ZAMANI"]).ToString(entity.date_format);
            this.disallow_count_time = convert._to_bool(d["SAATI_GELMEDEN_SAYILAMASIN"]);
            this.warehouse_id = convert._to_int(d["DEPO_ID"]);
            this.waybill_interrupted = convert._to_bool(d["FISI_KESILDI"]);
            this.user = d["KULLANICI"];
            this.has_address = convert._to_bool(d["ADRESLEMELI_TAKIP"]);
        }
    }

}
