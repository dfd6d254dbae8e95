/*
 * Bundles one header object with its list of row objects so both travel as a single value; the
 * parameterless constructor leaves both null.
 */
using System.Collections.Generic;
using System.Web;

namespace DORROLOR.model
{
    public class FBASLIK_DTO_COMP
    {
        public FBASLIK_DTO BASLIK { get; set; }
        public List<FSATIR> SATIRS { get; set; }

        public FBASLIK_DTO_COMP()
        {

        }

        public FBASLIK_DTO_COMP(FBASLIK_DTO BASLIK, List<FSATIR > SATIRS)
        {
            this.BASLIK=BASLIK;
            this.SATIRS=SATIRS;
        }
    }
}
