/*
 * Plain auto-properties for one detail row. Fk_MasrafFisId holds the header id as a bare int.
 * Meblag, AraToplam and Vergi are stored as given, not computed from Miktar, Fiyat or VergiYuzde.
 */
namespace NormeNo
{
    public class MasrafFisDetay
    {
        public int MasrafFisDetayId { get; set; }
        public int Fk_MasrafFisId { get; set; }
        public int Fk_MasrafId { get; set; }
        public string MasrafKod { get; set; }
        public double Miktar { get; set; }
        public double Fiyat { get; set; }
        public double Meblag { get; set; }
        public double AraToplam { get; set; }
        public int VergiPntr { get; set; }
        public double VergiYuzde { get; set; }
        public double Vergi { get; set; }
        public string Aciklama { get; set; }
    }
}
