/*
 * Pairs a stock discount code with a cari discount code. Both start null and are stored as given.
 */
namespace NormeNo
{
    public class IskontoTanimBasligi
    {
        private string stokIskontoKodu;
        private string cariIskontoKodu;

        public string StokIskontoKodu { get => stokIskontoKodu; set => stokIskontoKodu = value; }
        public string CariIskontoKodu { get => cariIskontoKodu; set => cariIskontoKodu = value; }
    }
}
