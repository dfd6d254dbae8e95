/*
 * Holds a last paid amount, a total paid amount and a current figure.
 */
namespace DORROLOR.model
{
    public class balance
    {
        public double paid_last { get; set; }
        public double paid_total { get; set; }
        public double current { get; set; }
        public balance() { }
        /// <summary>
        /// current starts equal to total, and last is kept only in paid_last.
        /// </summary>
        public balance(double last, double total)
        {
            paid_last = last;
            paid_total = total;
            current = total;
        }
    }
}
