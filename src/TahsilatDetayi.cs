/*
 * One detail line with no logic, where each property maps to its own field. VadeGun and VadeTarihi
 * are stored independently, so setting VadeGun to 30 does not move VadeTarihi. Callers must keep
 * the two consistent.
 */
using System;
namespace NormeNo
{
	public class TahsilatDetayi
	{
		private string dovizSembolu;
		private byte hareketCinsi;
		private string hareketCinsiAciklama;
		private Int32 vadeGun;
		private DateTime vadeTarihi;
		private string hesapKodu;
		private double tutar;
		private string aciklama;
		
		
		public string DovizSembolu
		{
		  get {return dovizSembolu;}
		  set { dovizSembolu = value; }
		}
		public byte HareketCinsi
		{
			get { return hareketCinsi; }
			set { hareketCinsi = value; }
		}
		public string HareketCinsiAciklama
		{
			get { return hareketCinsiAciklama; }
			set { hareketCinsiAciklama = value; }
		}
		public Int32 VadeGun
		{
			get { return vadeGun; }
			set { vadeGun = value; }
		}
		public DateTime VadeTarihi
		  {
		  get {return vadeTarihi;}
		  set { vadeTarihi = value; }
		 }
		public string HesapKodu
		{
			get { return hesapKodu; }
			set { hesapKodu = value; }
		}
		public double Tutar
		 {
		  get {return tutar;}
		  set { tutar = value; }
		 }
		public string Aciklama
		  {
		  get {return aciklama;}
		  set { aciklama = value; }
		 }
	}
}
