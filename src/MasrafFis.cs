/*
 * Plain auto-properties with no logic. Numeric fields start at zero and strings at null. Toplam is
 * stored as given rather than summed from any detail rows.
 */
using System;

namespace NormeNo
{
    public class MasrafFis
    {
        public int MasrafFisId { get; set; }
        public DateTime Tarih { get; set; }
        public string Tipi { get; set; }
        public string CariKod { get; set; }
        public string NakitKasa { get; set; }
        public string FirmaKrediKarti { get; set; }
        public double Toplam { get; set; }
        public string EvrakSeri { get; set; }
        public Int32 EvrakSira { get; set; }
        public Int32 DepoNo { get; set; }
        public Int32 KasaNo { get; set; }
        public string SorumlulukMerkezi { get; set; }
        public string ProjeKodu { get; set; }
    }
}
