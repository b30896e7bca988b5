/*
 * Carries every header value of one document as a flat, mutable set of fields: identifiers,
 * numbering, dates, totals, warehouse numbers, byte-coded kinds, currency and account codes.
 * Nothing here computes or checks a value, and each property reads or writes its backing field
 * directly. The constructor's only work is to give the three per-document amount arrays fixed
 * lengths. Until a setter swaps an array out, code that indexes them by position can rely on six
 * discounts, four expenses and ten taxes.
 */
using System;

namespace NormeNo
{
    public class Evrak
    {
        private int _mobileEvrakTipId;
        /// <summary>
        /// Several numeric identities sit side by side (_evrakId, _mikroEvrakId, _dinamikEvrakId,
        /// _mobileEvrakTipId), and none is derived from another, so each must be set on its own.
        /// </summary>
        private int _evrakId;
        /// <summary>
        /// The document number is kept as a string series plus an int sequence. _mikroEvrakNoSira
        /// is a separate sequence field and is not kept in step with _evrakNoSira here.
        /// </summary>
        private string _evrakNoSeri;
        private int _evrakNoSira;
        private int _mikroEvrakNoSira;
        private DateTime _evrakTarihi;
        private string _belgeNo;
        private DateTime _belgeTarihi;
        /// <summary>
        /// The string fields have no initializer, so they stay null until assigned, unlike the
        /// empty-string defaults in CariAdres.
        /// </summary>
        private string _cariKodu;
        private DateTime _sevkTarihi;
        private double _meblag;
        private double _araToplam;
        private int _vade;
        /// <summary>
        /// The getters return the stored arrays themselves, so writing an element through Iskonto,
        /// Masraf or Vergi changes this object.
        /// </summary>
        private double[] _iskonto;
        private double[] _masraf;
        private double _yuvarlama;
        private double[] _vergi;
        /// <summary>
        /// There are three separate warehouse numbers. An unset one reads as zero, and nothing here
        /// can tell that apart from a real warehouse zero.
        /// </summary>
        private int _girisDepoNo;
        private int _nakliyeDepoNo;
        private int _cikisDepoNo;
        private string _cariSorMerKodu;
        private string _stokSorMerKodu;
        private string _plasiyerKodu;
        private string _kasaKodu;
        /// <summary>
        /// The byte-coded fields hold only 0 to 255. A wider int must be cast by the caller, and an
        /// unchecked cast keeps only the low eight bits, so 300 becomes 44.
        /// </summary>
        private byte _baslikEvrakTipi;
        private byte _baslikHareketTipi;
        private byte _baslikCinsi;
        private byte _acikKapali;
        private byte _ticaretTuru;
        private byte _normalIade;
        private byte _detayEvrakTipi;
        private byte _detayHareketTipi;
        private byte _detayCinsi;
        private byte _dovizCinsi;
        private double _dovizKuru;
        private byte _tabloTipi;
        private byte _kasaHizmetCinsi;
        private string _kasaHizmetKodu;
        private string _aciklama;
        private string _siparisEvrakNoSeri;
        private int _siparisEvrakNoSira;
        private string _projeKodu;
        private int _mikroEvrakId;
        /// <summary>
        /// Reads as Guid.Empty until assigned.
        /// </summary>
        private Guid _mikroGuid;
        private int _dinamikEvrakId;
        private byte _cariCinsi;
        private string _cariHesapKodu;
        private byte _cariKarsidgrupno;
        private byte _posSatis;

        /// <summary>
        /// Only the arrays are sized here. Every other field keeps its CLR default: zero, null,
        /// default(DateTime) or Guid.Empty. A new double[] is already zero-filled, so each array
        /// starts as all zeros.
        /// </summary>
        public Evrak()
        {
            _iskonto = new double[6];
            _iskonto.Initialize();
            _masraf = new double[4];
            _masraf.Initialize();
            _vergi = new double[10];
            _vergi.Initialize();
        }

        public int MobileEvrakTipId { get => _mobileEvrakTipId; set => _mobileEvrakTipId = value; }
        public int EvrakId { get => _evrakId; set => _evrakId = value; }
        public string EvrakNoSeri { get => _evrakNoSeri; set => _evrakNoSeri = value; }
        public int EvrakNoSira { get => _evrakNoSira; set => _evrakNoSira = value; }
        public int MikroEvrakNoSira { get => _mikroEvrakNoSira; set => _mikroEvrakNoSira = value; }
        public DateTime EvrakTarihi { get => _evrakTarihi; set => _evrakTarihi = value; }
        public string BelgeNo { get => _belgeNo; set => _belgeNo = value; }
        public DateTime BelgeTarihi { get => _belgeTarihi; set => _belgeTarihi = value; }
        public string CariKodu { get => _cariKodu; set => _cariKodu = value; }
        public DateTime SevkTarihi { get => _sevkTarihi; set => _sevkTarihi = value; }
        public double Meblag { get => _meblag; set => _meblag = value; }
        public double AraToplam { get => _araToplam; set => _araToplam = value; }
        public int Vade { get => _vade; set => _vade = value; }
        /// <summary>
        /// The setter accepts any array, including null or one of another length. After such a
        /// swap, the six-, four- and ten-slot shapes set in the constructor no longer hold.
        /// </summary>
        public double[] Iskonto { get => _iskonto; set => _iskonto = value; }
        public double[] Masraf { get => _masraf; set => _masraf = value; }
        public double Yuvarlama { get => _yuvarlama; set => _yuvarlama = value; }
        public double[] Vergi { get => _vergi; set => _vergi = value; }
        public int GirisDepoNo { get => _girisDepoNo; set => _girisDepoNo = value; }
        public int NakliyeDepoNo { get => _nakliyeDepoNo; set => _nakliyeDepoNo = value; }
        public int CikisDepoNo { get => _cikisDepoNo; set => _cikisDepoNo = value; }
        public string CariSorMerKodu { get => _cariSorMerKodu; set => _cariSorMerKodu = value; }
        public string StokSorMerKodu { get => _stokSorMerKodu; set => _stokSorMerKodu = value; }
        public string PlasiyerKodu { get => _plasiyerKodu; set => _plasiyerKodu = value; }
        public string KasaKodu { get => _kasaKodu; set => _kasaKodu = value; }
        public byte BaslikEvrakTipi { get => _baslikEvrakTipi; set => _baslikEvrakTipi = value; }
        public byte BaslikHareketTipi { get => _baslikHareketTipi; set => _baslikHareketTipi = value; }
        public byte BaslikCinsi { get => _baslikCinsi; set => _baslikCinsi = value; }
        public byte AcikKapali { get => _acikKapali; set => _acikKapali = value; }
        public byte TicaretTuru { get => _ticaretTuru; set => _ticaretTuru = value; }
        public byte NormalIade { get => _normalIade; set => _normalIade = value; }
        public byte DetayEvrakTipi { get => _detayEvrakTipi; set => _detayEvrakTipi = value; }
        public byte DetayHareketTipi { get => _detayHareketTipi; set => _detayHareketTipi = value; }
        public byte DetayCinsi { get => _detayCinsi; set => _detayCinsi = value; }
        public byte DovizCinsi { get => _dovizCinsi; set => _dovizCinsi = value; }
        /// <summary>
        /// DovizKuru starts at zero rather than one, so an amount multiplied by an unset rate comes
        /// out as zero.
        /// </summary>
        public double DovizKuru { get => _dovizKuru; set => _dovizKuru = value; }
        public byte TabloTipi { get => _tabloTipi; set => _tabloTipi = value; }
        public byte KasaHizmetCinsi { get => _kasaHizmetCinsi; set => _kasaHizmetCinsi = value; }
        public string KasaHizmetKodu { get => _kasaHizmetKodu; set => _kasaHizmetKodu = value; }
        public string Aciklama { get => _aciklama; set => _aciklama = value; }
        public string SiparisEvrakNoSeri { get => _siparisEvrakNoSeri; set => _siparisEvrakNoSeri = value; }
        public int SiparisEvrakNoSira { get => _siparisEvrakNoSira; set => _siparisEvrakNoSira = value; }
        public string ProjeKodu { get => _projeKodu; set => _projeKodu = value; }
        public int MikroEvrakId { get => _mikroEvrakId; set => _mikroEvrakId = value; }
        public Guid MikroGuid { get => _mikroGuid; set => _mikroGuid = value; }
        public int DinamikEvrakId { get => _dinamikEvrakId; set => _dinamikEvrakId = value; }
        public byte CariCinsi { get => _cariCinsi; set => _cariCinsi = value; }
        public string CariHesapKodu { get => _cariHesapKodu; set => _cariHesapKodu = value; }
        public byte CariKarsidgrupno { get => _cariKarsidgrupno; set => _cariKarsidgrupno = value; }
        public byte PosSatis { get => _posSatis; set => _posSatis = value; }
    }
}
