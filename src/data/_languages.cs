/*
 * Loads the English and Turkish string tables from languages/en.json and languages/tr.json into
 * the shared entity.languages map, and looks up text by language id and key; val reads that map,
 * so load must run first.
 */
using Newtonsoft.Json;
using DORROLOR.business;
using DORROLOR.model;
using System.Collections.Generic;

namespace DORROLOR.data
{
    public class _languages
    {
        public static void load()
        {
            // A fresh map replaces the old one, so calling load again reloads both files rather
            // than failing on duplicate keys.
            entity.languages = new Dictionary<string, Dictionary<string, string>>();

            string json_text_en = _io.read_text("languages/", "en.json");
            var en = JsonConvert.DeserializeObject<Dictionary<string, string>>(json_text_en);
            entity.languages.Add("en", en);

            string json_text_tr = _io.read_text("languages/", "tr.json");
            var tr = JsonConvert.DeserializeObject<Dictionary<string, string>>(json_text_tr);
            entity.languages.Add("tr", tr);
        }

        public static string val(string id, string key)
        {
            // Every miss falls back to the key itself, so val("de", "save") returns "save".
            if (string.IsNullOrEmpty(id))
            {
                return key;
            }
            if (!entity.languages.ContainsKey(id))
            {
                return key;
            }
            if (!entity.languages[id].ContainsKey(key))
            {
                return key;
            }

            return entity.languages[id][key];
        }
    }
}
