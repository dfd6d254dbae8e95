/*
 * Reduces a CARI_ODEME to its ID, its TARIH as text, and its TUTAR.
 */
namespace DORROLOR.model
{
    public class payment_dto
    {
        public int id { get; set; }
        public string date { get; set; }
        public double amount { get; set; }
        public payment_dto() { }
        public payment_dto(CARI_ODEME item)
        {
            id = item.ID;
            // The date string follows entity.date_format, the same pattern customer_dto uses.
            date = item.TARIH.ToString(entity.date_format);
            amount = item.TUTAR;
        }
    }
}
