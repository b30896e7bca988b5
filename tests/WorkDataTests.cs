using System;
using System.Data;
using Xunit;

namespace NormeNo.Tests
{
    /// <summary>Job 8: a POS sale into Mikro's WorkData database.</summary>
    public class WorkDataTests : TestOrtami
    {
        private static readonly DateTime Saat = DateTime.Today.AddHours(9);
        private static readonly string OTablosu = string.Format("[O_{0:yyyyMMdd}_001]", Saat);
        private static readonly string STablosu = string.Format("[S_{0:yyyyMMdd}_001]", Saat);

        private static TransactionHeader Fis(int belgeNo, int zNo, double toplam, string stokKodu = "STK001", string barkod = "8690000000011")
        {
            TransactionHeader fis = new TransactionHeader { DepotNo = 1, PosNo = 1, DocumentNo = belgeNo, ZNo = zNo, DocumentTotal = toplam, TransactionBeginDate = Saat };
            fis.TransactionDetails.Add(new TransactionDetail { RowNumber = 1, StockCode = stokKodu, Barcode = barkod, Quantity = 1, Total = toplam });
            return fis;
        }

        [Fact]
        public void Sale_is_written_as_a_receipt_row_and_line_rows_once()
        {
            new Satis(2001, Saat).WorkDataEkle();
            new Satis(2001, Saat).WorkDataEkle();

            DataTable fisler = Sorgu(SqlHelper.MikroWorkDataConn, "SELECT * FROM " + OTablosu);
            Assert.Single(fisler.Rows);
            DataRow fis = fisler.Rows[0];
            Assert.Equal("K001", fis["po_KasaKodu"]);
            Assert.Equal(2001, Convert.ToInt32(fis["po_BelgeNo"]));
            Assert.Equal(Saat, fis["po_Tarih"]);
            Assert.Equal(5, Convert.ToInt32(fis["po_KasiyerNo"]));
            Assert.Equal("M001", fis["po_CariKodu"]);
            Assert.Equal(148.4, Convert.ToDouble(fis["po_Toplam"]), 6);
            Assert.Equal(100, Convert.ToDouble(fis["po_Odeme1"]), 6);
            Assert.Equal(48.4, Convert.ToDouble(fis["po_Odeme2"]), 6);
            Assert.Equal(100, Convert.ToDouble(fis["po_Matrah3"]), 6);
            Assert.Equal(30, Convert.ToDouble(fis["po_Matrah1"]), 6);
            Assert.Equal(18, Convert.ToDouble(fis["po_Vergi3"]), 6);
            Assert.Equal(0.4, Convert.ToDouble(fis["po_Vergi1"]), 6);

            DataTable satirlar = Sorgu(SqlHelper.MikroWorkDataConn, "SELECT * FROM " + STablosu + " ORDER BY sth_satirno");
            Assert.Equal(2, satirlar.Rows.Count);
            Assert.Equal(4, Convert.ToInt32(satirlar.Rows[0]["sth_evraktip"]));
            Assert.Equal("K001", satirlar.Rows[0]["sth_evrakno_seri"]);
            Assert.Equal(2001, Convert.ToInt32(satirlar.Rows[0]["sth_evrakno_sira"]));
            Assert.Equal("STK001", satirlar.Rows[0]["sth_stok_kod"]);
            Assert.Equal("8690000000028", satirlar.Rows[1]["sth_aciklama"]);
            Assert.Equal(30, Convert.ToDouble(satirlar.Rows[1]["sth_tutar"]), 6);

            Assert.True(SqlHelper.WorkDataTransactionHeaderExists(OTablosu.Trim('[', ']'), "K001", 2001));
            Assert.False(SqlHelper.WorkDataTransactionHeaderExists(OTablosu.Trim('[', ']'), "I001", 2001));
        }

        [Fact]
        public void Return_is_written_in_the_return_series()
        {
            new Satis(2002, Saat, iade: true).WorkDataEkle();

            DataRow satir = Sorgu(SqlHelper.MikroWorkDataConn, "SELECT sth_evraktip,sth_evrakno_seri FROM " + STablosu).Rows[0];
            Assert.Equal(3, Convert.ToInt32(satir["sth_evraktip"]));
            Assert.Equal("I001", satir["sth_evrakno_seri"]);
            Assert.Equal(3, SqlHelper.GetMikroStockDocumentType(3));
            Assert.Equal(4, SqlHelper.GetMikroStockDocumentType(0));
        }

        [Fact]
        public void Document_number_of_another_Z_moves_on_and_of_the_same_Z_is_replaced()
        {
            SqlHelper.AddWorkDataTransaction(Fis(5, 7, 10));
            SqlHelper.AddWorkDataTransaction(Fis(5, 8, 20));
            Assert.Equal(7, SqlHelper.GetWorkDataZNumber(OTablosu.Trim('[', ']'), "K001", 5));
            Assert.Equal(8, SqlHelper.GetWorkDataZNumber(OTablosu.Trim('[', ']'), "K001", 1000005));
            Assert.Equal(-1, SqlHelper.GetWorkDataZNumber(OTablosu.Trim('[', ']'), "K001", 6));

            SqlHelper.AddWorkDataTransaction(Fis(5, 7, 30));
            DataTable fisler = Sorgu(SqlHelper.MikroWorkDataConn, "SELECT po_BelgeNo,po_Toplam FROM " + OTablosu + " ORDER BY po_BelgeNo");
            Assert.Equal(2, fisler.Rows.Count);
            Assert.Equal(30, Convert.ToDouble(fisler.Rows[0]["po_Toplam"]));
            Assert.Equal(1000005, Convert.ToInt32(fisler.Rows[1]["po_BelgeNo"]));
            DataTable satirlar = Sorgu(SqlHelper.MikroWorkDataConn, "SELECT sth_evrakno_sira,sth_tutar FROM " + STablosu + " ORDER BY sth_evrakno_sira");
            Assert.Equal(2, satirlar.Rows.Count);
            Assert.Equal(30, Convert.ToDouble(satirlar.Rows[0]["sth_tutar"]));
        }

        [Fact]
        public void Empty_stock_codes_are_repaired_from_the_Mikro_barcodes()
        {
            Calistir(SqlHelper.MikroConn, "INSERT INTO BARKOD_TANIMLARI (bar_kodu,bar_stokkodu) VALUES ('8690000000011','STK001')");
            SqlHelper.AddWorkDataTransaction(Fis(1, 1, 10, "", "8690000000011"));
            SqlHelper.AddWorkDataTransaction(Fis(2, 1, 10, "", "8690000000099"));

            DataTable satirlar = Sorgu(SqlHelper.MikroWorkDataConn, "SELECT sth_stok_kod FROM " + STablosu + " ORDER BY sth_evrakno_sira");
            Assert.Equal("STK001", satirlar.Rows[0]["sth_stok_kod"]);
            Assert.Equal("TANIMSIZ", satirlar.Rows[1]["sth_stok_kod"]);
        }
    }
}
