/*
 * Holds one document line: stock and barcode, shelf codes, price, quantities, per-line discount
 * and expense arrays, tax, lot, and currency values in both current and original form. Every
 * property passes straight through to its field, with no checks or derived values. The constructor
 * only sizes the discount array to six slots and the expense array to four, both zero-filled.
 */
using System;

namespace NormeNo
{
    public class EvrakDetayi
    {
        private int detayID;
        private Guid guid;
        private string girisRafKodu;
        private string cikisRafKodu;
        private string stokKodu;
        private string barkod;
        private string isEmriGiderKodu;
        /// <summary>
        /// BirimFiyat, Miktar and Tutar are independent. Tutar is not worked out from price times
        /// quantity in this class, so a caller changing one must update the others itself.
        /// </summary>
        private double birimFiyat;
        private double miktar;
        private double miktar2;
        private byte birimPntr;
        private double tutar;
        private double[] iskonto;
        private double[] masraf;
        private byte vergiID;
        /// <summary>
        /// Vergi holds a tax amount while VergiID is a separate byte code, and no code here links
        /// the two.
        /// </summary>
        private double vergi;
        private int fiyatListeNo;
        private byte siparisKarsilama;
        private string partiKodu;
        private int lotNo;
        private byte dovizCinsi;
        private double dovizKuru;
        /// <summary>
        /// The Orjinal currency pair is stored apart from DovizCinsi/DovizKuru and is never copied
        /// from them, so both pairs need setting.
        /// </summary>
        private byte orjinalDovizCinsi;
        private double orjinalDovizKuru;
        private byte _posSatis;

        public EvrakDetayi()
        {
            iskonto = new double[6];
            iskonto.Initialize();
            masraf = new double[4];
            masraf.Initialize();
        }

        public int DetayID { get => detayID; set => detayID = value; }
        public Guid Guid { get => guid; set => guid = value; }
        public string GirisRafKodu { get => girisRafKodu; set => girisRafKodu = value; }
        public string CikisRafKodu { get => cikisRafKodu; set => cikisRafKodu = value; }
        public string StokKodu { get => stokKodu; set => stokKodu = value; }
        public string Barkod { get => barkod; set => barkod = value; }
        public string IsEmriGiderKodu { get => isEmriGiderKodu; set => isEmriGiderKodu = value; }
        public double BirimFiyat { get => birimFiyat; set => birimFiyat = value; }
        public double Miktar { get => miktar; set => miktar = value; }
        public double Miktar2 { get => miktar2; set => miktar2 = value; }
        public byte BirimPntr { get => birimPntr; set => birimPntr = value; }
        public double Tutar { get => tutar; set => tutar = value; }
        public double[] Iskonto { get => iskonto; set => iskonto = value; }
        public double[] Masraf { get => masraf; set => masraf = value; }
        public byte VergiID { get => vergiID; set => vergiID = value; }
        public double Vergi { get => vergi; set => vergi = value; }
        public int FiyatListeNo { get => fiyatListeNo; set => fiyatListeNo = value; }
        public byte SiparisKarsilama { get => siparisKarsilama; set => siparisKarsilama = value; }
        public string PartiKodu { get => partiKodu; set => partiKodu = value; }
        public int LotNo { get => lotNo; set => lotNo = value; }
        public byte DovizCinsi { get => dovizCinsi; set => dovizCinsi = value; }
        public double DovizKuru { get => dovizKuru; set => dovizKuru = value; }
        public byte OrjinalDovizCinsi { get => orjinalDovizCinsi; set => orjinalDovizCinsi = value; }
        public double OrjinalDovizKuru { get => orjinalDovizKuru; set => orjinalDovizKuru = value; }
        public byte PosSatis { get => _posSatis; set => _posSatis = value; }
    }
}
