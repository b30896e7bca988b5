/*
 * Plain data holder: eight string properties and one int property, all settable, with no logic,
 * checks or defaults beyond the language's null and zero.
 */
namespace NormeNo
{
    public class CariHesap
    {
        public string CariKodu { get; set; }
        public string Unvan1 { get; set; }
        public string Unvan2 { get; set; }
        public string VergiDairesi { get; set; }
        public string KimlikNo { get; set; }
        public string EMail { get; set; }
        public string CepTelefonu { get; set; }
        public string TemsilciKodu { get; set; }
        public int SatisFiyatListeSiraNo { get; set; }
    }
}
