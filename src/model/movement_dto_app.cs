/*
 * Pairs an array of movement lines with a total; the total is passed in, not computed from the
 * items.
 */
namespace DORROLOR.model
{
    public class movement_dto_app
    {
        public movement_app[] items { get; set; }
        public double total { get; set; }

        public movement_dto_app()
        {

        }

        public movement_dto_app(movement_app[] items, double total)
        {
            this.items = items;
            this.total = total;
        }
    }
}
