/*
 * Checks SqlHelper's readers and writers on the Mikro side. They cover exchange rates from
 * DOVIZ_KURLARI, existence checks over the barcode, stock, aisle, customer and price tables, and
 * customer cards added and updated in both the V16 and V17 forms. They also cover a staff list
 * joined with its user rows, and the next document and reference numbers. Tests seed rows through
 * Calistir, call SqlHelper and read back through Sorgu or Deger. The failure tests first break the
 * connection state, then expect the method to log under its own label and answer a fixed fallback
 * instead of throwing.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace NormeNo.Tests
{
    /// <summary>Jobs 2 to 6: exchange rate, existence checks, customer card, staff list, document numbers.</summary>
    public class MikroTests : TestOrtami
    {
        /// <summary>
        /// One customer card shared by several tests; its SatisFiyatListeSiraNo of 2 is expected
        /// back as cari_satis_fk.
        /// </summary>
        private static readonly CariHesap Cari = new CariHesap { CariKodu = "M001", Unvan1 = "Ayşe Yılmaz", Unvan2 = "Perakende", VergiDairesi = "Kadıköy", KimlikNo = "11111111110", EMail = "ayse@example.com", CepTelefonu = "5550000000", TemsilciKodu = "T01", SatisFiyatListeSiraNo = 2 };

        [Fact]
        public void Exchange_rate_is_the_latest_rate_of_the_calculation_way_or_1()
        {
            // DOVIZ_KURLARI is cleared first so that only these three rates exist, and currency
            // 2's row never serves currency 1. Under the default way 2, the first look-up (3
            // March) takes column 2 of the 1 March row, giving 31.
            using (var sistem = SistemBaglantisi())
                Calistir(sistem, @"DELETE FROM DOVIZ_KURLARI;
                                   INSERT INTO DOVIZ_KURLARI (dov_no,dov_tarih,dov_fiyat1,dov_fiyat2,dov_fiyat3,dov_fiyat4) VALUES (1,'20240301',30,31,32,33);
                                   INSERT INTO DOVIZ_KURLARI (dov_no,dov_tarih,dov_fiyat1,dov_fiyat2,dov_fiyat3,dov_fiyat4) VALUES (1,'20240305',34,35,36,37);
                                   INSERT INTO DOVIZ_KURLARI (dov_no,dov_tarih,dov_fiyat1,dov_fiyat2,dov_fiyat3,dov_fiyat4) VALUES (2,'20240302',40,41,42,43)");

            // One request looks rates up several times.
            Assert.Equal(31, SqlHelper.AlternatifDovizKuru(1, new DateTime(2024, 3, 3)));
            // Switching to way 3 selects column 3. On 9 March the latest row is 5 March, so
            // AlternatifDovizKuru gives its 36.
            Ayar("DovizHesaplamaSekli", "3");
            // GetAlternativeExchangeRate is expected to give 35, column 2 of the same row, so it
            // does not follow the setting just changed.
            Assert.Equal(35, SqlHelper.GetAlternativeExchangeRate(1, new DateTime(2024, 3, 9)));
            Assert.Equal(36, SqlHelper.AlternatifDovizKuru(1, new DateTime(2024, 3, 9)));
            // A date before every rate of the currency gives 1.
            Assert.Equal(1, SqlHelper.AlternatifDovizKuru(1, new DateTime(2024, 2, 1)));
        }

        [Fact]
        public void Exchange_rate_that_fails_is_logged_and_answers_1()
        {
            // The look-ups open the system connection themselves: one already open makes them fail.
            SqlHelper.MikroSysConn.Open();
            // The failed look-up answers 1 and leaves the connection closed. That is why the test
            // opens it again before calling the second method.
            Assert.Equal(1, SqlHelper.AlternatifDovizKuru(1, DateTime.Today));
            SqlHelper.MikroSysConn.Open();
            Assert.Equal(1, SqlHelper.GetAlternativeExchangeRate(1, DateTime.Today));
            // Each failure is logged under its method's label, tab-separated as WriteLog writes
            // it.
            string log = File.ReadAllText(LogDosyasi);
            Assert.Contains("\tAlternatif Döviz Kuru\t", log);
            Assert.Contains("\tAlternative Exchange Rate\t", log);
        }

        [Fact]
        public void Existence_checks_answer_from_the_Mikro_tables()
        {
            // The barcode, stock and aisle rows make each check true for the seeded code and false
            // for an unknown one.
            Calistir(SqlHelper.MikroConn, @"INSERT INTO BARKOD_TANIMLARI (bar_kodu,bar_stokkodu) VALUES ('8690000000011','STK001');
                                           INSERT INTO STOKLAR (sto_kod,sto_isim) VALUES ('STK001','Çay');
                                           INSERT INTO STOK_REYONLARI (ryn_kod,ryn_ismi) VALUES ('R1','Gıda')");
            Assert.True(SqlHelper.BarkodTanimiMevcut("8690000000011"));
            Assert.False(SqlHelper.BarkodTanimiMevcut("8690000000099"));
            Assert.True(SqlHelper.StokKartiMevcut("STK001"));
            Assert.False(SqlHelper.StokKartiMevcut("STK999"));
            Assert.True(SqlHelper.ReyonMevcut("R1"));
            Assert.False(SqlHelper.ReyonMevcut("R9"));
            // A customer is found only once CariKartiEkle has written it.
            Assert.False(SqlHelper.CariKartiMevcut("M001"));
            SqlHelper.CariKartiEkle(Cari);
            Assert.True(SqlHelper.CariKartiMevcut("M001"));

            // The third argument follows sfiyat_deposirano here. A price row with depot 0 also
            // answers depot 1, while a depot 1 row answers depot 1 but not depot 2.
            Assert.False(SqlHelper.SatisFiyatiMevcut("STK001", 1, 1, 1));
            Calistir(SqlHelper.MikroConn, @"INSERT INTO STOK_SATIS_FIYAT_LISTELERI (sfiyat_stokkod,sfiyat_listesirano,sfiyat_deposirano,sfiyat_odemeplan,sfiyat_birim_pntr,sfiyat_fiyati) 
                                           VALUES ('STK001',1,0,0,1,12.5)");
            Assert.True(SqlHelper.SatisFiyatiMevcut("STK001", 1, 1, 1));
            Assert.False(SqlHelper.SatisFiyatiMevcut("STK002", 1, 1, 1));
            Calistir(SqlHelper.MikroConn, @"INSERT INTO STOK_SATIS_FIYAT_LISTELERI (sfiyat_stokkod,sfiyat_listesirano,sfiyat_deposirano,sfiyat_odemeplan,sfiyat_birim_pntr,sfiyat_fiyati) 
                                           VALUES ('STK002',1,1,0,1,7.5)");
            Assert.True(SqlHelper.SatisFiyatiMevcut("STK002", 1, 1, 1));
            Assert.False(SqlHelper.SatisFiyatiMevcut("STK002", 1, 2, 1));
        }

        [Fact]
        public void Existence_check_that_fails_is_logged_and_answers_true()
        {
            // With MikroConn closed the checks fail. The existence checks then answer true and
            // CariEFaturaCinsiGetir answers 0, and the failures are logged.
            SqlHelper.MikroConn.Close();
            Assert.True(SqlHelper.BarkodTanimiMevcut("8690000000011"));
            Assert.True(SqlHelper.CariKartiMevcut("M001"));
            Assert.Equal(0, SqlHelper.CariEFaturaCinsiGetir("M001"));
            string log = File.ReadAllText(LogDosyasi);
            Assert.Contains("\tBarkod Mevcut\t", log);
            Assert.Contains("\tCari Mevcut\t", log);
        }

        [Fact]
        public void Customer_card_is_added_in_the_V16_form_and_updated()
        {
            // In the V16 form the tax office goes to cari_vdaire_adi, KimlikNo to cari_vdaire_no
            // and the price list order to cari_satis_fk.
            SqlHelper.CariKartiEkle(Cari);
            DataRow dr = Sorgu(SqlHelper.MikroConn, "SELECT * FROM CARI_HESAPLAR WHERE cari_kod='M001'").Rows[0];
            Assert.Equal("Ayşe Yılmaz", dr["cari_unvan1"]);
            Assert.Equal("Kadıköy", dr["cari_vdaire_adi"]);
            Assert.Equal("11111111110", dr["cari_vdaire_no"]);
            Assert.Equal(2, Convert.ToInt32(dr["cari_satis_fk"]));
            Assert.Equal("T01", dr["cari_temsilci_kodu"]);
            Assert.Equal("5550000000", dr["cari_CepTel"]);
            // An added card reads back e-invoice kind 1, and an unknown code gives 0.
            Assert.Equal(1, SqlHelper.CariEFaturaCinsiGetir("M001"));
            Assert.Equal(0, SqlHelper.CariEFaturaCinsiGetir("M404"));

            // The update rewrites the title, tax office, price list and e-mail of the row matched
            // by CariKodu.
            SqlHelper.CariKartiGuncelle(new CariHesap { CariKodu = "M001", Unvan1 = "Ayşe Demir", Unvan2 = "", VergiDairesi = "Üsküdar", KimlikNo = "22222222220", EMail = "ayse@demir.com", CepTelefonu = "5551111111", SatisFiyatListeSiraNo = 3 });
            dr = Sorgu(SqlHelper.MikroConn, "SELECT * FROM CARI_HESAPLAR WHERE cari_kod='M001'").Rows[0];
            Assert.Equal("Ayşe Demir", dr["cari_unvan1"]);
            Assert.Equal("Üsküdar", dr["cari_vdaire_adi"]);
            Assert.Equal(3, Convert.ToInt32(dr["cari_satis_fk"]));
            Assert.Equal("ayse@demir.com", dr["cari_EMail"]);
        }

        [Fact]
        public void Customer_card_is_added_in_the_V17_form_with_the_depots_version()
        {
            // Baglan reconnects after the catalog switch, so that MikroConn points at the V17
            // catalog.
            Katalog("MikroConnectionString", "MikroDesktop_" + Firma);
            Baglan();
            // The first card is added before DEPOLAR has any row, the second after a row with
            // version 17.10a.
            SqlHelper.CariKartiEkle(Cari);
            Calistir(SqlHelper.MikroConn, "INSERT INTO DEPOLAR (dep_no,dep_adi,dep_VersionNo) VALUES (1,'Merkez','17.10a')");
            SqlHelper.CariKartiEkle(new CariHesap { CariKodu = "M002", Unvan1 = "Ali", Unvan2 = "", VergiDairesi = "", KimlikNo = "", EMail = "", CepTelefonu = "", TemsilciKodu = "", SatisFiyatListeSiraNo = 1 });

            DataTable dt = Sorgu(SqlHelper.MikroConn, "SELECT cari_kod,cari_VersionNo,cari_MenuNo,cari_unvan1 FROM CARI_HESAPLAR ORDER BY cari_kod");
            Assert.Equal(2, dt.Rows.Count);
            // Without a depot row, the card gets version 17.03d and menu 41110. Once a depot row
            // exists, the card takes its dep_VersionNo.
            Assert.Equal("17.03d", dt.Rows[0]["cari_VersionNo"]);
            Assert.Equal("41110", dt.Rows[0]["cari_MenuNo"]);
            Assert.Equal("Ayşe Yılmaz", dt.Rows[0]["cari_unvan1"]);
            Assert.Equal("17.10a", dt.Rows[1]["cari_VersionNo"]);
        }

        [Fact]
        public void Staff_list_joins_the_users_changed_after_the_date()
        {
            // P1 and P3 were changed in 2024 and P2 in 2023. Only P1 and P2 have a user row, and
            // P2's has a NULL password and a NULL admin flag.
            Calistir(SqlHelper.MikroConn, @"INSERT INTO CARI_PERSONEL_TANIMLARI (cari_per_Guid,cari_per_kod,cari_per_adi,cari_per_soyadi,cari_per_tip,cari_per_lastup_date) 
                                               VALUES ('6f1c2a4e-0000-4000-8000-000000000001','P1','Ali','Kaya',0,'20240501');
                                           INSERT INTO CARI_PERSONEL_TANIMLARI (cari_per_Guid,cari_per_kod,cari_per_adi,cari_per_soyadi,cari_per_tip,cari_per_lastup_date) 
                                               VALUES ('6f1c2a4e-0000-4000-8000-000000000002','P2','Can','Er',1,'20230101');
                                           INSERT INTO CARI_PERSONEL_TANIMLARI (cari_per_Guid,cari_per_kod,cari_per_adi,cari_per_soyadi,cari_per_tip,cari_per_lastup_date) 
                                               VALUES ('6f1c2a4e-0000-4000-8000-000000000003','P3','Ece','Su',0,'20240601');
                                           INSERT INTO CARI_PERSONEL_TANIMLARI_USER (Record_uid,PersonelSifresi,AdminKullanici) VALUES ('6f1c2a4e-0000-4000-8000-000000000001','1234',1);
                                           INSERT INTO CARI_PERSONEL_TANIMLARI_USER (Record_uid,PersonelSifresi,AdminKullanici) VALUES ('6f1c2a4e-0000-4000-8000-000000000002',NULL,NULL)");

            DataTable dt = SqlHelper.CariPersonelleriAlWithUser(new DateTime(2024, 1, 1));
            // P3 is missing despite its date, so staff without a user row are left out; P2 drops
            // out by date.
            Assert.Single(dt.Rows);
            Assert.Equal("P1", dt.Rows[0]["CariPersonelKodu"]);
            Assert.Equal("1234", dt.Rows[0]["CariPersonelSifresi"]);
            Assert.Equal(1, Convert.ToInt32(dt.Rows[0]["IsAdmin"]));

            // From 2022 on both users appear, P2's type 1 included. Its NULL password comes back
            // as an empty string and its NULL admin flag as 0.
            dt = SqlHelper.CariPersonelleriAlWithUser(new DateTime(2022, 1, 1));
            Assert.Equal(2, dt.Rows.Count);
            DataRow p2 = dt.Select("CariPersonelKodu='P2'")[0];
            Assert.Equal("", p2["CariPersonelSifresi"]);
            Assert.Equal(0, Convert.ToInt32(p2["IsAdmin"]));
        }

        [Fact]
        public void Document_numbers_follow_the_series_largest_number()
        {
            // An empty table gives 1 as the first number of a series.
            Assert.Equal(1, SqlHelper.CariHareketiEvrakNoSiraAl(63, "SF001"));
            Calistir(SqlHelper.MikroConn, @"INSERT INTO CARI_HESAP_HAREKETLERI (cha_evrak_tip,cha_evrakno_seri,cha_evrakno_sira) VALUES (63,'SF001',4);
                                           INSERT INTO CARI_HESAP_HAREKETLERI (cha_evrak_tip,cha_evrakno_seri,cha_evrakno_sira) VALUES (63,'SF002',9);
                                           INSERT INTO CARI_HESAP_HAREKETLERI (cha_evrak_tip,cha_evrakno_seri,cha_evrakno_sira) VALUES (0,'SF001',8);
                                           INSERT INTO STOK_HAREKETLERI (sth_evraktip,sth_evrakno_seri,sth_evrakno_sira) VALUES (4,'SF001',6)");
            // Only type 63 rows of series SF001 count, so the maximum of 4 gives 5. SF002's 9 and
            // the type 0 row's 8 are ignored.
            Assert.Equal(5, SqlHelper.CariHareketiEvrakNoSiraAl(63, "SF001"));
            // This method also looks at STOK_HAREKETLERI of the given line type. There 6 beats 4,
            // giving 7; with line type 1 nothing matches there, so 4 + 1 = 5.
            Assert.Equal(7, SqlHelper.SonEvrakSiraNumarasiniAl(63, 4, "SF001"));
            Assert.Equal(5, SqlHelper.SonEvrakSiraNumarasiniAl(63, 1, "SF001"));
        }

        [Fact]
        public void ReferansNoAl_gives_the_next_number_of_the_type_within_the_year()
        {
            // The number after the year is zero-padded to eight digits, and an empty table starts
            // at 1.
            Assert.Equal("MC-000-000-2024-00000001", SqlHelper.ReferansNoAl(0, 2024, 0));
            Calistir(SqlHelper.MikroConn, @"INSERT INTO ODEME_EMIRLERI (sck_tip,sck_refno) VALUES (0,'MC-000-000-2024-00000005');
                                           INSERT INTO ODEME_EMIRLERI (sck_tip,sck_refno) VALUES (0,'MC-000-000-2023-00000009');
                                           INSERT INTO ODEME_EMIRLERI (sck_tip,sck_refno) VALUES (1,'MS-000-000-2024-00000011')");
            // Only references of the same type and year count: 2024's 5 gives 6, and 2023's 9 is
            // ignored.
            Assert.Equal("MC-000-000-2024-00000006", SqlHelper.ReferansNoAl(0, 2024, 0));
            // The prefix changes with the type and the last argument: MS for type 1, and FC for
            // type 2 with a last argument of 1.
            Assert.Equal("MS-000-000-2024-00000012", SqlHelper.ReferansNoAl(1, 2024, 0));
            Assert.Equal("FC-000-000-2024-00000001", SqlHelper.ReferansNoAl(2, 2024, 1));
        }
    }
}
