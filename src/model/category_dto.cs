/*
 * Shapes categories for clients. category_dto copies a category and adds a product list and count.
 * category_dto_min reads only an id and title from the ID and ACIKLAMA columns.
 */
using System.Collections.Generic;
using DORROLOR.business;

namespace DORROLOR.model
{
    public class category_dto
    {
        public int id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string color { get; set; }
        public int products_n { get; set; }
        public double min_amount { get; set; }
        public List<product_dto_app> products { get; set; }

        public category_dto()
        {

        }

        /// <summary>
        /// products stays null and products_n stays 0 until a caller fills them.
        /// </summary>
        public category_dto(category _category)
        {
            id = _category.id;
            code = _category.code;
            name = _category.name;
            color = _category.color;
            min_amount = _category.min_amount;
        }
    }

    public class category_dto_min
    {
        public int id { get; set; }
        public string title { get; set; }

        public category_dto_min(Dictionary<string, object> dic)
        {
            id = convert._to_int(dic["ID"]);
            title = dic["ACIKLAMA"].ToString();
        }
    }
}
