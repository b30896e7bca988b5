/*
 * Holds a byte type code, VergiKimlikNumarasi as a string and a title, with properties that pass
 * values straight through. A string keeps leading zeros that an integer type would drop.
 */
namespace NormeNo
{
    public class Mukellefler
    {
        private byte _tur;
        private string _vergiKimlikNumarasi;
        private string _unvan;

        public byte Tur
        {
            get
            {
                return _tur;
            }
            set
            {
                _tur = value;
            }
        }

        public string VergiKimlikNumarasi
        {
            get
            {
                return _vergiKimlikNumarasi;
            }
            set
            {
                _vergiKimlikNumarasi = value;
            }
        }

        public string Unvan
        {
            get
            {
                return _unvan;
            }
            set
            {
                _unvan = value;
            }
        }
    }
}
