/*
 * Carries the four bank fields of a CARI_ODEME as text.
 */
namespace DORROLOR.model
{
    public class payment_dto_bank_info
    {
        /// <summary>
        /// Because of these empty-string defaults, an instance made with the empty constructor has
        /// no null fields.
        /// </summary>
        public string bank { get; set; } = "";
        public string bank_code { get; set; } = "";
        public string account_no { get; set; } = "";
        public string iban { get; set; } = "";
        public payment_dto_bank_info() { }
        /// <summary>
        /// The strings are copied as they are, so a CARI_ODEME built with its empty constructor can
        /// still pass nulls through.
        /// </summary>
        public payment_dto_bank_info(CARI_ODEME item)
        {
            bank = item.BANKA_ADI;
            bank_code = item.BANKA_KODU;
            account_no = item.HESAP_NO;
            iban = item.IBAN;
        }
    }
}
