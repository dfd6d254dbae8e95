/*
 * Holds a total and four per-method amounts.
 */
namespace DORROLOR.model
{
    public class payment_dto_amounts
    {
        public double total { get; set; }
        public double credit_card { get; set; }
        public double bank_transfer { get; set; }
        public double cash { get; set; }
        public double cheque { get; set; }
        public payment_dto_amounts() { }
        /// <summary>
        /// total is stored as passed, not computed from the other four, so nothing here makes them
        /// add up.
        /// </summary>
        public payment_dto_amounts(double total, double credit_card, double bank_transfer, double cash, double cheque)
        {
            this.total = total;
            this.credit_card = credit_card;
            this.bank_transfer = bank_transfer;
            this.cash = cash;
            this.cheque = cheque;
        }
    }
}
