/*
 * Groups a stock code, a list sequence number and a byte unit pointer. The three-argument
 * constructor sets them in one step. The parameterless one leaves the code empty and both numbers
 * at zero.
 */
namespace NormeNo
{
    public class SatisFiyatiBaslik
    {
        private int listeSiraNo;
        /// <summary>
        /// As a byte, BirimPntr can hold only 0 to 255.
        /// </summary>
        private byte birimpntr;
        private string stokKodu = string.Empty;


        public SatisFiyatiBaslik()
        {

        }

        public SatisFiyatiBaslik(string stokKodu, int listeSiraNo, byte birimpntr)
        {
            this.stokKodu = stokKodu;
            this.listeSiraNo = listeSiraNo;
            this.birimpntr = birimpntr;
        }

        public string StokKodu
        {
            get
            {
                return stokKodu;
            }
            set
            {
                stokKodu = value;
            }
        }

        public int ListeSiraNo
        {
            get
            {
                return listeSiraNo;
            }
            set
            {
                listeSiraNo = value;
            }
        }

        public byte BirimPntr
        {
            get
            {
                return birimpntr;
            }
            set
            {
                birimpntr = value;
            }
        }
    }
}
