/*
 * Posts Satis fixtures to the Mikro database through AnaVeritabaninaEkle and checks what lands in
 * the invoice, stock line, line extra and document note tables. A sale writes an invoice header of
 * type 63 (type 0 for a return) and one stock line per sale line linked back to the header. It
 * also writes type 64 revenue dekonts that total the day's payments per account. Settings switch
 * the post to irsaliye lines with no header or to closing a return from the cash account. A repost
 * must add nothing and a failure must leave nothing. Customer points go either to BraleVioPuan or
 * to a matching Genius card.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace NormeNo.Tests
{
    /// <summary>Job 7: a POS sale into the Mikro database (PosFaturasiEkleAnaVeritabani).</summary>
    public class PosFaturasiTests : TestOrtami
    {
        /// <summary>
        /// A fixed time of 10:15:30 today, whose time of day shows up in cha_belge_no.
        /// </summary>
        private static readonly DateTime Saat = DateTime.Today.AddHours(10).AddMinutes(15).AddSeconds(30);

        /// <summary>
        /// Sorted by date, then cha_tip, then code, so each day's bank entry, cash entry and
        /// closing entry come in that order.
        /// </summary>
        private static DataTable Dekontlar() =>
            Sorgu(SqlHelper.MikroConn, "SELECT cha_tip,cha_cari_cins,cha_kod,cha_meblag FROM CARI_HESAP_HAREKETLERI WHERE cha_evrak_tip=64 ORDER BY cha_tarihi,cha_tip,cha_kod");

        /// <summary>
        /// Asserts one dekont row, comparing the amount to six decimal places.
        /// </summary>
        private static void DekontOlmali(DataRow dr, int tip, int cins, string kod, double meblag)
        {
            Assert.Equal(tip, Convert.ToInt32(dr["cha_tip"]));
            Assert.Equal(cins, Convert.ToInt32(dr["cha_cari_cins"]));
            Assert.Equal(kod, dr["cha_kod"]);
            Assert.Equal(meblag, Convert.ToDouble(dr["cha_meblag"]), 6);
        }

        [Fact]
        public void Sale_is_written_as_invoice_header_lines_and_the_days_hasilat_dekontu()
        {
            Satis satis = new Satis(1001, Saat);
            // The first line's original exchange rate must reach sth_stok_doviz_kuru unchanged.
            satis.Satirlar.Rows[0]["OrjinalDovizKuru"] = 32.45;
            satis.AnaVeritabaninaEkle();

            DataTable baslik = Sorgu(SqlHelper.MikroConn, "SELECT * FROM CARI_HESAP_HAREKETLERI WHERE cha_evrak_tip=63");
            Assert.Single(baslik.Rows);
            DataRow fatura = baslik.Rows[0];
            Assert.Equal("SF001", fatura["cha_evrakno_seri"]);
            Assert.Equal(1, Convert.ToInt32(fatura["cha_evrakno_sira"]));
            // The document number ends with the sale time 10:15:30 written as 101530.
            Assert.Equal("K001_101530", fatura["cha_belge_no"]);
            // The header is dated at midnight of the sale day, without the time.
            Assert.Equal(Saat.Date, fatura["cha_tarihi"]);
            Assert.Equal(0, Convert.ToInt32(fatura["cha_tip"]));
            Assert.Equal(7, Convert.ToInt32(fatura["cha_cinsi"]));
            Assert.Equal(4, Convert.ToInt32(fatura["cha_cari_cins"]));
            Assert.Equal("KASA01", fatura["cha_kod"]);
            Assert.Equal("M001", fatura["cha_ciro_cari_kodu"]);
            Assert.Equal("5", fatura["cha_satici_kodu"]);
            // 148.4 is the 130 subtotal plus taxes of 0.4 and 18 in two tax slots.
            Assert.Equal(148.4, Convert.ToDouble(fatura["cha_meblag"]), 6);
            Assert.Equal(130, Convert.ToDouble(fatura["cha_aratoplam"]), 6);
            Assert.Equal(0.4, Convert.ToDouble(fatura["cha_vergi1"]), 6);
            Assert.Equal(18, Convert.ToDouble(fatura["cha_vergi3"]), 6);
            Assert.Equal("Web Servis Aracılığıyla Eklenmiştir", fatura["cha_aciklama"]);

            DataTable satirlar = Sorgu(SqlHelper.MikroConn, "SELECT * FROM STOK_HAREKETLERI ORDER BY sth_satirno");
            Assert.Equal(2, satirlar.Rows.Count);
            // Each line repeats the header's series and number, and points back to the header by
            // RECno and by Guid.
            foreach (DataRow satir in satirlar.Rows)
            {
                Assert.Equal(4, Convert.ToInt32(satir["sth_evraktip"]));
                Assert.Equal("SF001", satir["sth_evrakno_seri"]);
                Assert.Equal(1, Convert.ToInt32(satir["sth_evrakno_sira"]));
                Assert.Equal(fatura["cha_RECno"], satir["sth_fat_recid_recno"]);
                Assert.Equal(fatura["cha_Guid"], satir["sth_fat_uid"]);
                Assert.Equal(1, Convert.ToInt32(satir["sth_tip"]));
            }
            Assert.Equal("STK001", satirlar.Rows[0]["sth_stok_kod"]);
            // The barcode is kept as the line description. The first line is quantity 2 for 100
            // and the second is 30, adding up to the 130 subtotal.
            Assert.Equal("8690000000011", satirlar.Rows[0]["sth_aciklama"]);
            Assert.Equal(2, Convert.ToDouble(satirlar.Rows[0]["sth_miktar"]));
            Assert.Equal(100, Convert.ToDouble(satirlar.Rows[0]["sth_tutar"]));
            Assert.Equal(3, Convert.ToInt32(satirlar.Rows[0]["sth_vergi_pntr"]));
            Assert.Equal(32.45, Convert.ToDouble(satirlar.Rows[0]["sth_stok_doviz_kuru"]), 6);
            Assert.Equal(30, Convert.ToDouble(satirlar.Rows[1]["sth_tutar"]));

            // Each stock line gets exactly one extra row, tied to it by its Guid.
            DataTable ekler = Sorgu(SqlHelper.MikroConn, "SELECT sthek_related_uid FROM STOK_HAREKETLERI_EK");
            Assert.Equal(2, ekler.Rows.Count);
            Assert.Single(ekler.Select(string.Format("sthek_related_uid='{0}'", satirlar.Rows[0]["sth_Guid"])));
            Assert.Single(ekler.Select(string.Format("sthek_related_uid='{0}'", satirlar.Rows[1]["sth_Guid"])));

            DataTable dekontlar = Dekontlar();
            // Bank 48.4 and cash 100 are entered as type 0, followed by one type 1 cash entry of
            // 148.4, their sum.
            Assert.Equal(3, dekontlar.Rows.Count);
            DekontOlmali(dekontlar.Rows[0], 0, 2, "BANKA01", 48.4);
            DekontOlmali(dekontlar.Rows[1], 0, 4, "KASA01", 100);
            DekontOlmali(dekontlar.Rows[2], 1, 4, "KASA01", 148.4);
        }

        [Fact]
        public void Return_is_written_in_the_return_series_with_negative_dekont_amounts()
        {
            // A closed return is closed from the cash account of its largest payment.
            Ayar("KapaliFaturaOdemeKasasindanKapat", "1");
            // The return must land on cash account KASA01 as a closed return, with cha_tip 1 and
            // cha_normal_Iade 1.
            new Satis(1002, Saat, iade: true).AnaVeritabaninaEkle();

            DataRow fatura = Sorgu(SqlHelper.MikroConn, "SELECT * FROM CARI_HESAP_HAREKETLERI WHERE cha_evrak_tip=0").Rows[0];
            Assert.Equal("IF001", fatura["cha_evrakno_seri"]);
            Assert.Equal(4, Convert.ToInt32(fatura["cha_cari_cins"]));
            Assert.Equal("KASA01", fatura["cha_kod"]);
            Assert.Equal(1, Convert.ToInt32(fatura["cha_tip"]));
            Assert.Equal(1, Convert.ToInt32(fatura["cha_normal_Iade"]));
            DataTable satirlar = Sorgu(SqlHelper.MikroConn, "SELECT sth_evraktip,sth_tip,sth_evrakno_seri FROM STOK_HAREKETLERI");
            Assert.Equal(2, satirlar.Rows.Count);
            // Return lines use document type 3 and line type 0, where a sale uses 4 and 1.
            Assert.All(satirlar.Rows.Cast<DataRow>(), satir => Assert.Equal(3, Convert.ToInt32(satir["sth_evraktip"])));
            Assert.All(satirlar.Rows.Cast<DataRow>(), satir => Assert.Equal(0, Convert.ToInt32(satir["sth_tip"])));

            DataTable dekontlar = Dekontlar();
            // The return's dekonts repeat the sale's amounts with the sign flipped.
            DekontOlmali(dekontlar.Rows[0], 0, 2, "BANKA01", -48.4);
            DekontOlmali(dekontlar.Rows[1], 0, 4, "KASA01", -100);
            DekontOlmali(dekontlar.Rows[2], 1, 4, "KASA01", -148.4);
        }

        [Fact]
        public void Irsaliye_mode_writes_lines_without_an_invoice_header()
        {
            Ayar("SatislarIrsaliyeKaydedilsin", "1");
            new Satis(1003, Saat).AnaVeritabaninaEkle();

            // In irsaliye mode no type 63 header is written and the lines use document type 1 with
            // no invoice reference, yet the dekonts are still written.
            Assert.Equal(0, Convert.ToInt32(Deger(SqlHelper.MikroConn, "SELECT COUNT(1) FROM CARI_HESAP_HAREKETLERI WHERE cha_evrak_tip=63")));
            DataTable satirlar = Sorgu(SqlHelper.MikroConn, "SELECT sth_evraktip,sth_fat_recid_recno,sth_fat_uid FROM STOK_HAREKETLERI");
            Assert.Equal(2, satirlar.Rows.Count);
            foreach (DataRow satir in satirlar.Rows)
            {
                Assert.Equal(1, Convert.ToInt32(satir["sth_evraktip"]));
                Assert.Equal(0, Convert.ToInt32(satir["sth_fat_recid_recno"]));
                Assert.Equal(Guid.Empty, satir["sth_fat_uid"]);
            }
            Assert.Equal(3, Dekontlar().Rows.Count);
        }

        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void Sale_posted_twice_is_written_once(string irsaliye)
        {
            Ayar("SatislarIrsaliyeKaydedilsin", irsaliye);
            // In either mode the second post of the same sale number adds nothing: one header or
            // none, two lines, and a closing entry still at 148.4 rather than doubled.
            new Satis(1004, Saat).AnaVeritabaninaEkle();
            new Satis(1004, Saat).AnaVeritabaninaEkle();

            Assert.Equal(irsaliye == "1" ? 0 : 1, Convert.ToInt32(Deger(SqlHelper.MikroConn, "SELECT COUNT(1) FROM CARI_HESAP_HAREKETLERI WHERE cha_evrak_tip=63")));
            Assert.Equal(2, Convert.ToInt32(Deger(SqlHelper.MikroConn, "SELECT COUNT(1) FROM STOK_HAREKETLERI")));
            Assert.Equal(148.4, Convert.ToDouble(Dekontlar().Rows[2]["cha_meblag"]), 6);
        }

        [Fact]
        public void Sale_whose_line_fails_leaves_nothing_and_is_written_whole_when_posted_again()
        {
            Satis satis = new Satis(1008, Saat);
            // A missing quantity on the second line makes the post throw. Both tables must then be
            // empty, so the header, the first line and the dekonts roll back together.
            satis.Satirlar.Rows[1]["Miktar"] = DBNull.Value;
            Assert.ThrowsAny<Exception>(() => satis.AnaVeritabaninaEkle());
            Assert.Equal(0, Convert.ToInt32(Deger(SqlHelper.MikroConn, "SELECT COUNT(1) FROM CARI_HESAP_HAREKETLERI")));
            Assert.Equal(0, Convert.ToInt32(Deger(SqlHelper.MikroConn, "SELECT COUNT(1) FROM STOK_HAREKETLERI")));

            // With the quantity restored, the same sale posts in full, so the failed try left
            // nothing that the repost check would see.
            satis.Satirlar.Rows[1]["Miktar"] = 1;
            satis.AnaVeritabaninaEkle();
            Assert.Equal(1, Convert.ToInt32(Deger(SqlHelper.MikroConn, "SELECT COUNT(1) FROM CARI_HESAP_HAREKETLERI WHERE cha_evrak_tip=63")));
            Assert.Equal(2, Convert.ToInt32(Deger(SqlHelper.MikroConn, "SELECT COUNT(1) FROM STOK_HAREKETLERI")));
            Assert.Equal(3, Dekontlar().Rows.Count);
        }

        [Fact]
        public void Hasilat_dekontu_adds_up_the_days_payments_per_account()
        {
            // Two sales today and one yesterday: each day gets its own three dekonts.
            new Satis(1005, Saat).AnaVeritabaninaEkle();
            new Satis(1006, Saat.AddMinutes(5)).AnaVeritabaninaEkle();
            new Satis(1007, Saat.AddDays(-1)).AnaVeritabaninaEkle();

            DataTable dekontlar = Dekontlar();
            Assert.Equal(6, dekontlar.Rows.Count);
            // Yesterday's rows sort first. Today's bank entry is 96.8 = 2 × 48.4, cash is 200 = 2
            // × 100, and the closing entry is 296.8 = 96.8 + 200.
            DekontOlmali(dekontlar.Rows[0], 0, 2, "BANKA01", 48.4);
            DekontOlmali(dekontlar.Rows[3], 0, 2, "BANKA01", 96.8);
            DekontOlmali(dekontlar.Rows[4], 0, 4, "KASA01", 200);
            DekontOlmali(dekontlar.Rows[5], 1, 4, "KASA01", 296.8);
            // The three invoices took numbers 1 to 3, so the next number is 4.
            Assert.Equal(4, SqlHelper.SonEvrakSiraNumarasiniAl(63, 4, "SF001"));
        }

        [Fact]
        public void Customer_points_go_to_BraleVioPuan_or_to_the_Genius_card()
        {
            // With the two extra arguments, two point rows are written for invoice 1010: 10
            // points, and 48.4 points on customer M001 with NormalIade 0.
            new Satis(1010, Saat).AnaVeritabaninaEkle(50, 10);
            DataTable puanlar = Sorgu(SqlHelper.BraleVioPuanConn, "SELECT HareketTipi,CariKodu,PlasiyerKodu,Puan,NormalIade FROM MUSTERI_PUAN_HAREKETLERI WHERE FaturaID=1010 ORDER BY HareketTipi");
            Assert.Equal(2, puanlar.Rows.Count);
            Assert.Equal(10, Convert.ToDouble(puanlar.Rows[0]["Puan"]), 6);
            Assert.Equal(48.4, Convert.ToDouble(puanlar.Rows[1]["Puan"]), 6);
            Assert.Equal("M001", puanlar.Rows[1]["CariKodu"]);
            Assert.Equal(0, Convert.ToInt32(puanlar.Rows[1]["NormalIade"]));

            Calistir(SqlHelper.Genius3Conn, @"INSERT INTO GENIUS3.CUSTOMER (ID,CODE,NAME,BONUS) VALUES (1,'C100','Ayşe',10);
                                             INSERT INTO GENIUS3.CARD (ID,CODE,FK_CUSTOMER) VALUES (5,'C100',1);
                                             INSERT INTO GENIUS3.REASON_TYPE (ID,CODE,NAME) VALUES (43,'3','Satış')");
            // With C100 as kesideci, which matches a Genius card, the 48.4 points go to that card
            // instead. BONUS becomes 10 + 48.4 = 58.4 under sale reason type 43, and BraleVioPuan
            // gets no row.
            new Satis(1011, Saat.AddMinutes(1), kesideci: "C100").AnaVeritabaninaEkle();
            Assert.Equal(58.4, Convert.ToDouble(Deger(SqlHelper.Genius3Conn, "SELECT BONUS FROM GENIUS3.CUSTOMER WHERE CODE='C100'")), 6);
            Assert.Equal(43, Convert.ToInt32(Deger(SqlHelper.Genius3Conn, "SELECT FK_REASON_TYPE FROM GENIUS3.CUSTOMER_BONUS WHERE FK_CARD=5")));
            Assert.Equal(0, Convert.ToInt32(Deger(SqlHelper.BraleVioPuanConn, "SELECT COUNT(1) FROM MUSTERI_PUAN_HAREKETLERI WHERE FaturaID=1011")));
        }

        [Fact]
        public void Retail_customer_is_stored_with_the_invoice_header()
        {
            // The retail customer table has the columns Unvan, VergiNo and Adres.
            DataTable perakendeCari = Tablo("Unvan VergiNo Adres");
            perakendeCari.Rows.Add("Ayşe Yılmaz", "11111111110", "Kadıköy");
            new Satis(1012, Saat).AnaVeritabaninaEkle(dtPerakendeCari: perakendeCari);

            // The retail customer is stored against the invoice's type, series and number, with
            // the title in egk_evracik1 and the address in egk_evracik3.
            DataRow aciklama = Sorgu(SqlHelper.MikroConn, "SELECT * FROM EVRAK_ACIKLAMALARI").Rows[0];
            Assert.Equal(63, Convert.ToInt32(aciklama["egk_evr_tip"]));
            Assert.Equal("SF001", aciklama["egk_evr_seri"]);
            Assert.Equal(1, Convert.ToInt32(aciklama["egk_evr_sira"]));
            Assert.Equal("Ayşe Yılmaz", aciklama["egk_evracik1"]);
            Assert.Equal("Kadıköy", aciklama["egk_evracik3"]);
        }
    }
}
