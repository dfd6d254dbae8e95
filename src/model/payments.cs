/*
 * Pairs a current figure with a list of payment_dto transactions.
 */
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class payments
    {
        public double current { get; set; }
        public List<payment_dto> transactions { get; set; }

        public payments() { }
        /// <summary>
        /// The list is stored by reference, so later changes the caller makes to it show here.
        /// </summary>
        public payments(double current, List<payment_dto> transactions)
        {
            this.current = current;
            this.transactions = transactions;
        }
    }
}
