/*
 * Holds a cari code and an address number that can be set at any time. The parameterless
 * constructor leaves the code as an empty string and the number at zero. Neither value is checked.
 */
namespace NormeNo
{
    public class CariAdres
    {
        private int adresNo;

        private string cariKodu = string.Empty;

        public CariAdres()
        {

        }

        public CariAdres(string cariKodu, int adresNo)
        {
            this.cariKodu = cariKodu;
            this.adresNo = adresNo;
        }

        public string CariKodu
        {
            get
            {
                return cariKodu;
            }
            set
            {
                cariKodu = value;
            }
        }

        public int AdresNo
        {
            get
            {
                return adresNo;
            }
            set
            {
                adresNo = value;
            }
        }
    }
}
