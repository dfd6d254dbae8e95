using System.Collections.Generic;

namespace DORROLOR.model
{
    public class CARI
    {
        public int ID { get; set; }
        public bool DURUMU { get; set; }
        public string DOVIZ_CINSI { get; set; }
        public int KATEGORI_ID { get; set; }
        public string KODU { get; set; }
        public string ACIKLAMASI { get; set; }
        public string VERGINO { get; set; }
        public int VERGIDAIRESI { get; set; }
        public CARI() { }
        /// <summary>
        /// Every key is required. The tax office is parsed as an integer here, while the tax number
        /// stays text, as the customer class keeps it.
        /// </summary>
        public CARI(Dictionary<string, string> d)
        {
            ID = business.convert._to_int(d["ID"]);
            // DURUMU goes through _to_bool, so the status column holds a flag rather than a
            // numeric code.
            DURUMU = business.convert._to_bool(d["DURUMU"]);
            DOVIZ_CINSI = d["DOVIZ_CINSI"];
            KATEGORI_ID = business.convert._to_int(d["KATEGORI_ID"]);
            KODU = d["KODU"];
            ACIKLAMASI = d["ACIKLAMASI"];
            VERGINO = d["VERGINO"];
            VERGIDAIRESI = business.convert._to_int(d["VERGIDAIRESI"]);
        }
    }
}
