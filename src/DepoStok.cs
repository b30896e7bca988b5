/*
 * Holds a warehouse name and a decimal quantity. A new instance starts with an empty name and
 * zero. The two-argument constructor stores both values exactly as given, without checks.
 */
namespace NormeNo
{
    public class DepoStok
    {
        private decimal _Miktar;
        private string _DepoAdi = string.Empty;

        public DepoStok()
        {

        }

        public DepoStok(string DepoAdi, decimal Miktar)
        {
            _DepoAdi = DepoAdi;
            _Miktar = Miktar;
        }

        public string DepoAdi
        {
            get
            {
                return _DepoAdi;
            }
            set
            {
                _DepoAdi = value;
            }
        }

        public decimal Miktar
        {
            get
            {
                return _Miktar;
            }
            set
            {
                _Miktar = value;
            }
        }
    }
}
