/*
 * Carries one requested item: the product id, the amount and the amount per one, with no mapping
 * logic.
 */
using DORROLOR.model.dto;
using DORROLOR.business;
using DORROLOR.data;

namespace DORROLOR.model
{
    public class order_item_dto_set
    {
        public double amount { get; set; }
        public double amount_per_one { get; set; }
        public int product_id { get; set; }
    }
}
