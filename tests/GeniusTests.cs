/*
 * Drives SqlHelper's writes to the Genius3Conn database. AddTransactionHeader turns a Satis
 * fixture's lines, payments and header row into TRANSACTION_HEADER, TRANSACTION_SALE and
 * TRANSACTION_PAYMENT rows. GeniusPuanEkleCikar moves a customer's BONUS and records each move in
 * CUSTOMER_BONUS. Each test first seeds TB_DINAMIK_ESLESME mapping rows and Genius3 lookup rows,
 * since the writes resolve store, POS, VAT, unit, payment type and reason type from them. Both
 * failure cases require that a thrown error leaves no rows and no balance change behind.
 */
using System;
using System.Data;
using Xunit;

namespace NormeNo.Tests
{
    /// <summary>Job 9 (a POS sale into Genius3) and job 10 (Genius loyalty points).</summary>
    public class GeniusTests : TestOrtami
    {
        /// <summary>
        /// A fixed time keeps TRANS_DATE, TRANS_END_DATE and FK_CLOSURE predictable within a test.
        /// </summary>
        private static readonly DateTime Saat = DateTime.Today.AddHours(11);

        // POS 1 is Genius POS 12 of store 3; VAT, unit and cash payment of the sale's lines (no card payment).
        private const string Eslesmeler = @"INSERT INTO TB_DINAMIK_ESLESME (KAYNAK,HEDEF,HEDEF1,TIP) VALUES (1,12,3,3);
                                            INSERT INTO TB_DINAMIK_ESLESME (KAYNAK,HEDEF,HEDEF1,TIP) VALUES (1,18,501,1);
                                            INSERT INTO TB_DINAMIK_ESLESME (KAYNAK,HEDEF,HEDEF1,TIP) VALUES (1,7,0,2);
                                            INSERT INTO TB_DINAMIK_ESLESME (KAYNAK,HEDEF,HEDEF1,TIP) VALUES (1,21,0,4)";

        [Fact]
        public void Sale_is_written_as_Genius_transaction_header_sales_and_payments()
        {
            // The extra TIP 4 row maps the sale's second payment to payment type 22. The
            // DEPARTMENT_VAT and UNIT rows are behind the ids 777 and 9 expected on the first sale
            // line.
            Calistir(SqlHelper.Genius3Conn, Eslesmeler + @";
                                             INSERT INTO TB_DINAMIK_ESLESME (KAYNAK,HEDEF,HEDEF1,TIP) VALUES (2,22,0,4);
                                             INSERT INTO GENIUS3.DEPARTMENT_VAT (ID,NUM,VAT_PERCENT) VALUES (777,3,18);
                                             INSERT INTO GENIUS3.UNIT (ID,NUM,NAME) VALUES (9,0,'Adet')");
            Satis satis = new Satis(3001, Saat);
            // Discounts from either discount column end up in DISCOUNT_TOTAL: 5 from Iskonto1 on
            // the first line and 2 from Iskonto2 on the second.
            satis.Satirlar.Rows[0]["Iskonto1"] = 5;
            satis.Satirlar.Rows[1]["Iskonto2"] = 2;

            // The returned value is the header's ID, which the sale and payment rows carry back as
            // FK_TRANSACTION_HEADER.
            long baslikId = SqlHelper.AddTransactionHeader(1, satis.Satirlar, satis.Odemeler, satis.DrBaslik, 1);

            // Header, sale and payment ids are each counted separately from 120000000001, so the
            // first header and the first sale line share a value.
            Assert.Equal(120000000001, baslikId);
            DataRow baslik = Sorgu(SqlHelper.Genius3Conn, "SELECT * FROM GENIUS3.TRANSACTION_HEADER").Rows[0];
            Assert.Equal(baslikId, Convert.ToInt64(baslik["ID"]));
            Assert.Equal(3, Convert.ToInt64(baslik["FK_STORE"]));
            Assert.Equal(12, Convert.ToInt64(baslik["FK_POS"]));
            Assert.Equal(3001, Convert.ToInt32(baslik["NUM"]));
            Assert.Equal(1, Convert.ToInt32(baslik["PTYPE"]));
            Assert.Equal(Saat, baslik["TRANS_DATE"]);
            // The end time is the start plus ten seconds, and FK_CLOSURE is the sale date as a
            // yyyyMMdd number.
            Assert.Equal(Saat.AddSeconds(10), baslik["TRANS_END_DATE"]);
            Assert.Equal(Convert.ToInt64(Saat.ToString("yyyyMMdd")), Convert.ToInt64(baslik["FK_CLOSURE"]));
            // The gross of 148.4 less its 18.4 VAT leaves 130 for the lines before tax.
            Assert.Equal(148.4, Convert.ToDouble(baslik["GROSS_TOTAL"]), 6);
            Assert.Equal(18.4, Convert.ToDouble(baslik["GROSS_VAT_TOTAL"]), 6);
            Assert.Equal("M001", baslik["CUSTOMER_CODE"]);

            DataTable satirlar = Sorgu(SqlHelper.Genius3Conn, "SELECT * FROM GENIUS3.TRANSACTION_SALE ORDER BY LINE_NO");
            Assert.Equal(2, satirlar.Rows.Count);
            Assert.Equal(120000000001, Convert.ToInt64(satirlar.Rows[0]["ID"]));
            Assert.Equal(120000000002, Convert.ToInt64(satirlar.Rows[1]["ID"]));
            Assert.Equal(5, Convert.ToDouble(satirlar.Rows[0]["DISCOUNT_TOTAL"]));
            Assert.Equal(2, Convert.ToDouble(satirlar.Rows[1]["DISCOUNT_TOTAL"]));
            // The first line's VAT resolves through the seeded DEPARTMENT_VAT row (777), the
            // second through the mapping to 501.
            Assert.Equal(777, Convert.ToInt64(satirlar.Rows[0]["FK_DEPARTMENT_VAT"]));
            Assert.Equal(501, Convert.ToInt64(satirlar.Rows[1]["FK_DEPARTMENT_VAT"]));
            Assert.Equal(9, Convert.ToInt64(satirlar.Rows[0]["FK_UNIT"]));
            Assert.Equal(18, Convert.ToDouble(satirlar.Rows[0]["VAT_PERCENT"]));
            Assert.Equal(baslikId, Convert.ToInt64(satirlar.Rows[1]["FK_TRANSACTION_HEADER"]));
            Assert.Equal("STK002", satirlar.Rows[1]["CODE"]);
            Assert.Equal(30, Convert.ToDouble(satirlar.Rows[1]["TOTAL_PRICE"]));

            DataTable odemeler = Sorgu(SqlHelper.Genius3Conn, "SELECT * FROM GENIUS3.TRANSACTION_PAYMENT ORDER BY LINE_NO");
            Assert.Equal(2, odemeler.Rows.Count);
            Assert.Equal(120000000002, Convert.ToInt64(odemeler.Rows[1]["ID"]));
            // Cash maps to 21 through the shared mapping and the second payment to 22 through the
            // row added above. Its 48.4 leaves 100 of the 148.4 gross for the cash line.
            Assert.Equal(21, Convert.ToInt64(odemeler.Rows[0]["FK_PAYMENT_TYPE"]));
            Assert.Equal(22, Convert.ToInt64(odemeler.Rows[1]["FK_PAYMENT_TYPE"]));
            Assert.Equal(48.4, Convert.ToDouble(odemeler.Rows[1]["PAYMENT_TOTAL"]), 6);
            Assert.Equal(baslikId, Convert.ToInt64(odemeler.Rows[1]["FK_TRANSACTION_HEADER"]));

            // A second call writes a new header with the next id rather than reusing the first.
            Assert.Equal(120000000002, SqlHelper.AddTransactionHeader(1, satis.Satirlar, satis.Odemeler, satis.DrBaslik, 1));
        }

        [Fact]
        public void Sale_that_fails_partway_leaves_no_Genius_transaction()
        {
            // Only the shared mapping is seeded, so the card payment has no type and the call
            // fails partway through the sale.
            Calistir(SqlHelper.Genius3Conn, Eslesmeler);
            Satis satis = new Satis(3002, Saat);

            // The card payment has no Genius payment type.
            Assert.ThrowsAny<Exception>(() => SqlHelper.AddTransactionHeader(1, satis.Satirlar, satis.Odemeler, satis.DrBaslik, 1));
            // All three tables must be empty, so the header and any lines written before the error
            // are rolled back together.
            foreach (string tablo in new[] { "TRANSACTION_HEADER", "TRANSACTION_SALE", "TRANSACTION_PAYMENT" })
                Assert.Equal(0, Convert.ToInt32(Deger(SqlHelper.Genius3Conn, "SELECT COUNT(1) FROM GENIUS3." + tablo)));
        }

        [Fact]
        public void Points_are_added_spent_and_refunded_on_the_customer_and_its_cards()
        {
            // The customer starts at 10 points with card 5. Reason types exist only for codes 1, 2
            // and 4.
            Calistir(SqlHelper.Genius3Conn, @"INSERT INTO GENIUS3.CUSTOMER (ID,CODE,NAME,BONUS) VALUES (1,'C100','Ayşe',10);
                                             INSERT INTO GENIUS3.CARD (ID,CODE,FK_CUSTOMER) VALUES (5,'C100',1);
                                             INSERT INTO GENIUS3.REASON_TYPE (ID,CODE,NAME) VALUES (41,'1','Kazanma');
                                             INSERT INTO GENIUS3.REASON_TYPE (ID,CODE,NAME) VALUES (42,'2','Harcama');
                                             INSERT INTO GENIUS3.REASON_TYPE (ID,CODE,NAME) VALUES (44,'4','İade')");

            // 12.5 is earned, 2.5 spent and 1 refunded: 10 + 12.5 − 2.5 + 1 = 21 on
            // CUSTOMER.BONUS.
            SqlHelper.GeniusPuanEkleCikar("B1", "C100", GeniusPuanIslemTipi.Kazanma, 12.5);
            SqlHelper.GeniusPuanEkleCikar("B2", "C100", GeniusPuanIslemTipi.Harcama, 2.5);
            SqlHelper.GeniusPuanEkleCikar("B3", "C100", GeniusPuanIslemTipi.NormalIade, 1);

            Assert.Equal(21, Convert.ToDouble(Deger(SqlHelper.Genius3Conn, "SELECT BONUS FROM GENIUS3.CUSTOMER WHERE CODE='C100'")), 6);
            DataTable bonuslar = Sorgu(SqlHelper.Genius3Conn, "SELECT * FROM GENIUS3.CUSTOMER_BONUS ORDER BY ID");
            Assert.Equal(3, bonuslar.Rows.Count);
            // CUSTOMER_BONUS ids start at 1 and count up per row. Each row points at the
            // customer's card and at the reason type matching the operation.
            Assert.Equal(1, Convert.ToInt64(bonuslar.Rows[0]["ID"]));
            Assert.Equal(3, Convert.ToInt64(bonuslar.Rows[2]["ID"]));
            Assert.Equal(5, Convert.ToInt64(bonuslar.Rows[0]["FK_CARD"]));
            Assert.Equal(41, Convert.ToInt64(bonuslar.Rows[0]["FK_REASON_TYPE"]));
            // REASON_PARAM holds a label, the card code, the signed amount with two decimals and a
            // comma, and the first argument. Spending is stored as a negative AMOUNT.
            Assert.Equal("PUAN ARTIRMA::C100;PUAN:12,50;B1", bonuslar.Rows[0]["REASON_PARAM"]);
            Assert.Equal(-2.5, Convert.ToDouble(bonuslar.Rows[1]["AMOUNT"]), 6);
            Assert.Equal("PUAN HARCAMA::C100;PUAN:-2,50;B2", bonuslar.Rows[1]["REASON_PARAM"]);
            Assert.Equal(44, Convert.ToInt64(bonuslar.Rows[2]["FK_REASON_TYPE"]));
            Assert.Equal("PUAN İADE::C100;PUAN:1,00;B3", bonuslar.Rows[2]["REASON_PARAM"]);

            // No reason type for a sale here: nothing of the failed change stays.
            Assert.ThrowsAny<Exception>(() => SqlHelper.GeniusPuanEkleCikar("B4", "C100", GeniusPuanIslemTipi.Satis, 5));
            // The balance stays at 21, so the failed sale leaves no half-applied change.
            Assert.Equal(21, Convert.ToDouble(Deger(SqlHelper.Genius3Conn, "SELECT BONUS FROM GENIUS3.CUSTOMER WHERE CODE='C100'")), 6);
        }
    }
}
