/*
 * Holds a storage address with English property names, read from the same row columns as ADRES. It
 * also carries a title, which is looked up through _ADRESLER from the section id. is_open defaults
 * to true.
 */
using DORROLOR.business;
using DORROLOR.data;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class address
    {
        public int id { get; set; }
        public int section_id { get; set; }
        public string barcode { get; set; }
        public string section { get; set; }
        public string floor { get; set; }
        public string door { get; set; }
        public string street { get; set; }
        public string area { get; set; }
        public string warehouse { get; set; }
        public string title { get; set; }
        public bool is_open { get; set; } = true;
        public address()
        {

        }
        /// <summary>
        /// All columns except IS_ACIK are required. Each construction makes one _ADRESLER lookup.
        /// </summary>
        public address(Dictionary<string, string> d)
        {
            this.id = convert._to_int(d["ID"]);
            this.section_id = convert._to_int(d["BOLUM_ID"]);
            this.barcode = d["BARKOD"];
            this.section = d["BOLUM"];
            this.floor = d["KAT"];
            this.door = d["KAPI"];
            this.street = d["CADDE"];
            this.area = d["ALAN"];
            this.warehouse = d["AMBAR"];
            // Runs after section_id is set, because the lookup uses it. Moving this line above
            // that assignment would pass 0.
            this.title = _ADRESLER.get_name_all(this.section_id);
            // Without IS_ACIK, is_open stays true.
            if (d.ContainsKey("IS_ACIK")) this.is_open = convert._to_bool(d["IS_ACIK"]);
        }
    }
}
