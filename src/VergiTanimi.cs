/*
 * Holds a byte tax id, a tax name and a byte percentage behind plain pass-through properties. As a
 * byte, VergiYuzdesi takes only whole numbers from 0 to 255, so a rate such as 1.5 cannot be
 * stored.
 */
namespace NormeNo
{
    public class VergiTanimi
    {
        private byte _vergiId;
        private string _vergiIsmi;
        private byte _vergiYuzdesi;

        public byte VergiId
        {
            get
            {
                return _vergiId;
            }
            set
            {
                _vergiId = value;
            }
        }

        public string VergiIsmi
        {
            get
            {
                return _vergiIsmi;
            }
            set
            {
                _vergiIsmi = value;
            }
        }

        public byte VergiYuzdesi
        {
            get
            {
                return _vergiYuzdesi;
            }
            set
            {
                _vergiYuzdesi = value;
            }
        }
    }
}
