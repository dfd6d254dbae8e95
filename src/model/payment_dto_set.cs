/*
 * Carries an amount, a payment_method number, a document array and a payment_info object. No
 * constructor fills them, so each one is 0 or null until it is assigned.
 */
namespace DORROLOR.model
{
    public class payment_dto_set
    {
        public double amount { get; set; }
        public int payment_method { get; set; }
        public dto.document[] payment_documents { get; set; }
        public dto.payment_info payment_info { get; set; }
        public payment_dto_set() { }
    }
}
