/*
 * A mutable header with no logic: each property passes its value straight to a private field.
 * Strings start null, numbers at zero, and IslemTarihi at default(DateTime).
 */
using System;
namespace NormeNo
{
	public class TahsilatBasligi
	{
		private Int32 kasaNo;
		private Int32 evrakSiraNo;
		/// <summary>
		/// GenelToplam is stored as given. Nothing here sums it from TahsilatDetayi rows or
		/// converts it by DovizKuru.
		/// </summary>
		private double genelToplam;
		private string personelKodu;
		private string evrakSeri;
		private string dovizSembolu;
		private string cariKodu;
		private string cariUnvani;
		private DateTime islemTarihi;
		/// <summary>
		/// OrtalamaGun is an int of its own and is not worked out from any detail due days in this
		/// class.
		/// </summary>
		private Int32 ortalamaGun;
		private Int32 depoNo;
		private byte dovizCinsi;
		private double dovizKuru;
		/// <summary>
		/// A byte whose values this class does not restrict.
		/// </summary>
		private byte tahsilatTediye;
		
		
		
		
		public Int32 KasaNo
		{
		  get {return kasaNo;}
		  set { kasaNo = value; }
		}
		public string EvrakSeri
		{
		  get {return evrakSeri;}
		  set { evrakSeri = value; }
		}
		public Int32 EvrakSiraNo
		{
		  get {return evrakSiraNo;}
		  set { evrakSiraNo = value; }
		}
		public string DovizSembolu
		{
		  get {return dovizSembolu;}
		  set { dovizSembolu = value; }
		}
		public double GenelToplam
		{
		  get {return genelToplam;}
		  set { genelToplam = value; }
		}
		public string PersonelKodu
		{
		  get {return personelKodu;}
		  set { personelKodu = value; }
		}
		public string CariKodu
		{
		  get {return cariKodu;}
		  set { cariKodu = value; }
		}
		public string CariUnvani
		{
		  get {return cariUnvani;}
		  set { cariUnvani = value; }
		}
		public DateTime IslemTarihi
		{
		  get {return islemTarihi;}
		  set { islemTarihi = value; }
		}
		public Int32 OrtalamaGun
		  {
		  get {return ortalamaGun;}
		  set { ortalamaGun = value; }
		 }
		public Int32 DepoNo
		  {
		  get {return depoNo;}
		  set { depoNo = value; }
		 }
		public byte DovizCinsi
		 {
		  get {return dovizCinsi;}
		  set { dovizCinsi = value; }
		 }
		public double DovizKuru
		 {
		  get {return dovizKuru;}
		  set { dovizKuru = value; }
		 }
		
		public byte TahsilatTediye
		{
			get { return tahsilatTediye; }
			set { tahsilatTediye = value; }
		}
	}
}
