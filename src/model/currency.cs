/*
 * Turns a DOVIZ row into a title and value pair for display, using one of its two selling rates.
 */
namespace DORROLOR.model
{
    public class currency
    {
        public int id { get; set; }
        public string title { get; set; }
        public string value { get; set; }
        public currency(DOVIZ item, int type)
        {
            id = item.ID;
            // type 0 picks ForexSelling, and any other value picks BanknoteSelling. N4 gives four
            // decimals with the current culture's separators; for example, 1234.5 shows as
            // "1,234.5000" under en-US.
            if (type == 0)
            {
                title = item.CurrencyName + " (" + item.ForexSelling.ToString("N4") + ")";
                value = item.ForexSelling.ToString("N4");
            }
            else
            {
                title = item.CurrencyName + " (" + item.BanknoteSelling.ToString("N4") + ")";
                value = item.BanknoteSelling.ToString("N4");
            }
        }
    }
}
