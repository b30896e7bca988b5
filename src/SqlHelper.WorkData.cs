/*
 * Moves POS transactions into a pair of work-data tables and tidies them afterwards.
 * CreateWorkDataTables makes O_ and S_ tables named after a suffix. The insert, lookup and delete
 * methods take table names as arguments and key each document by POS code and document number.
 * RepairWorkDataStockCodes later fills blank stock codes from the barcode table. Every method
 * except GetAlternativeExchangeRate runs on MikroWorkDataConn without opening or closing it, so
 * the caller must have it open.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace NormeNo
{
    public static partial class SqlHelper
    {
        /// <summary>
        /// Inserts one transaction line. Type 3 is the one case mapped differently: it gives
        /// sth_tip 0, sth_normal_iade 1 and sth_evraktip 3, while every other type gives 1, 0 and
        /// 4. The POS code fills sth_evrakno_seri and the document number fills sth_evrakno_sira,
        /// the pair that DeleteWorkDataTransaction matches on. The barcode goes into sth_aciklama,
        /// where RepairWorkDataStockCodes looks it up.
        /// </summary>
        public static void AddWorkDataTransactionDetail(string transactionDetailTableName, string mikroPosCode, double alternativeExchangeRate, TransactionHeader transactionHeader, TransactionDetail transactionDetail)
        {
            SqlCommand cmd = new SqlCommand { Connection = MikroWorkDataConn };
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@Tarih", transactionHeader.TransactionBeginDate);
            cmd.Parameters.AddWithValue("@Tip", (byte)(transactionHeader.TransactionType == 3 ? 0 : 1));
            cmd.Parameters.AddWithValue("@EvrakTipi", GetMikroStockDocumentType(transactionHeader.TransactionType));
            cmd.Parameters.AddWithValue("@KasaKodu", mikroPosCode);
            cmd.Parameters.AddWithValue("@BelgeNo", transactionHeader.DocumentNo);
            cmd.Parameters.AddWithValue("@SatirNo", transactionDetail.RowNumber);
            cmd.Parameters.AddWithValue("@NormalIade", (byte)(transactionHeader.TransactionType == 3 ? 1 : 0));
            cmd.Parameters.AddWithValue("@StokKodu", transactionDetail.StockCode);
            cmd.Parameters.AddWithValue("@Barkod", transactionDetail.Barcode);
            cmd.Parameters.AddWithValue("@CariKodu", transactionHeader.CurrentCode);
            // The cashier number is sent as text because sth_plasiyer_kodu is NVARCHAR. The header
            // insert sends it as a number for the SMALLINT po_KasiyerNo.
            cmd.Parameters.AddWithValue("@KasiyerNo", transactionHeader.CashierNo.ToString());
            cmd.Parameters.AddWithValue("@DepoNo", transactionHeader.DepotNo);
            cmd.Parameters.AddWithValue("@Miktar", transactionDetail.Quantity);
            cmd.Parameters.AddWithValue("@Tutar", transactionDetail.Total);
            cmd.Parameters.AddWithValue("@VergiPntr", transactionDetail.TaxPntr);
            cmd.Parameters.AddWithValue("@Vergi", transactionDetail.Tax);
            cmd.Parameters.AddWithValue("@AltDovizKuru", alternativeExchangeRate);
            // A line counts as cancelled when the whole document is cancelled or its own
            // CancelStatus is nonzero. For example, an uncancelled header with status 2 gives
            // true.
            cmd.Parameters.AddWithValue("@Iptal", transactionHeader.IsCanceled || transactionDetail.CancelStatus != 0);
            // Reads Discounts[0] to [5] into @Iskonto1 to @Iskonto6. An array shorter than six
            // throws IndexOutOfRangeException before anything is written.
            for (int i = 0; i < 6; i++)
                cmd.Parameters.AddWithValue(string.Format("@Iskonto{0}", i + 1), transactionDetail.Discounts[i]);
            // Only the table name is formatted into the SQL, after EscapeIdentifier doubles any
            // ']'; every value travels as a parameter.
            cmd.CommandText = string.Format(
                @"INSERT INTO [{0}] (sth_tarih,sth_tip,sth_evraktip,sth_evrakno_seri,sth_evrakno_sira,sth_satirno,sth_normal_iade,
                                     sth_stok_kod,sth_aciklama,sth_cari_kodu,sth_plasiyer_kodu,sth_cikis_depo_no,sth_miktar,sth_tutar,
                                     sth_iskonto1,sth_iskonto2,sth_iskonto3,sth_iskonto4,sth_iskonto5,sth_iskonto6,
                                     sth_vergi_pntr,sth_vergi,sth_alt_doviz_kuru,sth_iptal) 
                  VALUES(@Tarih,@Tip,@EvrakTipi,@KasaKodu,@BelgeNo,@SatirNo,@NormalIade,
                         @StokKodu,@Barkod,@CariKodu,@KasiyerNo,@DepoNo,@Miktar,@Tutar,
                         @Iskonto1,@Iskonto2,@Iskonto3,@Iskonto4,@Iskonto5,@Iskonto6,
                         @VergiPntr,@Vergi,@AltDovizKuru,@Iptal)", EscapeIdentifier(transactionDetailTableName));
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts the header row, copying scalar fields one to one and spreading the three arrays
        /// across numbered columns.
        /// </summary>
        public static void AddWorkDataTransactionHeader(string transactionHeaderTableName, string mikroPosCode, double alternativeExchangeRate, TransactionHeader transactionHeader)
        {
            SqlCommand cmd = new SqlCommand { Connection = MikroWorkDataConn };
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@KasaKodu", mikroPosCode);
            cmd.Parameters.AddWithValue("@BelgeNo", transactionHeader.DocumentNo);
            cmd.Parameters.AddWithValue("@ZNo", transactionHeader.ZNo);
            cmd.Parameters.AddWithValue("@Tarih", transactionHeader.TransactionBeginDate);
            cmd.Parameters.AddWithValue("@BitisTarihi", transactionHeader.TransactionEndDate);
            cmd.Parameters.AddWithValue("@DepoNo", transactionHeader.DepotNo);
            cmd.Parameters.AddWithValue("@PosNo", transactionHeader.PosNo);
            cmd.Parameters.AddWithValue("@KasiyerNo", transactionHeader.CashierNo);
            cmd.Parameters.AddWithValue("@IslemTipi", transactionHeader.TransactionType);
            cmd.Parameters.AddWithValue("@CariKodu", transactionHeader.CurrentCode);
            cmd.Parameters.AddWithValue("@Toplam", transactionHeader.DocumentTotal);
            cmd.Parameters.AddWithValue("@Yuvarlama", transactionHeader.RoundingTotal);
            cmd.Parameters.AddWithValue("@OdemePlani", transactionHeader.PaymentPlan);
            cmd.Parameters.AddWithValue("@Iptal", transactionHeader.IsCanceled);
            cmd.Parameters.AddWithValue("@AltDovizKuru", alternativeExchangeRate);
            // These loops must match the WorkDataColumns calls below. @Matrah0 to @Matrah10 come
            // from TaxBases[0..10], @Vergi1 to @Vergi10 from Taxes[0..9], and @Odeme1 to @Odeme50
            // from Payments[0..49]. A shorter array throws before the insert.
            for (int i = 0; i < 11; i++)
                cmd.Parameters.AddWithValue(string.Format("@Matrah{0}", i), transactionHeader.TaxBases[i]);
            for (int i = 0; i < 10; i++)
                cmd.Parameters.AddWithValue(string.Format("@Vergi{0}", i + 1), transactionHeader.Taxes[i]);
            for (int i = 0; i < 50; i++)
                cmd.Parameters.AddWithValue(string.Format("@Odeme{0}", i + 1), transactionHeader.Payments[i]);
            // {1} to {3} receive the column lists and {4} to {6} the parameter lists in the same
            // order. With first 0 and count 11, po_Matrah0..po_Matrah10 line up with
            // @Matrah0..@Matrah10.
            cmd.CommandText = string.Format(
                @"INSERT INTO [{0}] (po_KasaKodu,po_BelgeNo,po_ZNo,po_Tarih,po_BitisTarihi,po_DepoNo,po_PosNo,po_KasiyerNo,po_IslemTipi,
                                     po_CariKodu,po_Toplam,po_Yuvarlama,po_OdemePlani,po_Iptal,po_AltDovizKuru,{1},{2},{3}) 
                  VALUES(@KasaKodu,@BelgeNo,@ZNo,@Tarih,@BitisTarihi,@DepoNo,@PosNo,@KasiyerNo,@IslemTipi,
                         @CariKodu,@Toplam,@Yuvarlama,@OdemePlani,@Iptal,@AltDovizKuru,{4},{5},{6})",
                EscapeIdentifier(transactionHeaderTableName),
                WorkDataColumns("po_Matrah{0}", 0, 11), WorkDataColumns("po_Vergi{0}", 1, 10), WorkDataColumns("po_Odeme{0}", 1, 50),
                WorkDataColumns("@Matrah{0}", 0, 11), WorkDataColumns("@Vergi{0}", 1, 10), WorkDataColumns("@Odeme{0}", 1, 50));
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates O_&lt;suffix&gt; and S_&lt;suffix&gt; only when no user table of that name
        /// exists, so a repeat call leaves existing tables untouched. Each table gets an identity
        /// primary key. The header table adds 71 numbered float columns: 11 bases, 10 taxes and 50
        /// payments.
        /// </summary>
        public static void CreateWorkDataTables(string suffix)
        {
            SqlCommand cmd = new SqlCommand { Connection = MikroWorkDataConn };
            // The suffix appears both in brackets and inside the quoted name='...' literal, so
            // after ']' is doubled, single quotes are doubled too to keep the literal closed.
            cmd.CommandText = string.Format(
                @"IF NOT EXISTS (SELECT * FROM sys.objects WHERE type='U' AND name='O_{0}') 
                  CREATE TABLE [O_{0}] (po_RECno INT IDENTITY(1,1) PRIMARY KEY,po_KasaKodu NVARCHAR(25),po_BelgeNo INT,po_ZNo INT,
                                        po_Tarih DATETIME,po_BitisTarihi DATETIME,po_DepoNo INT,po_PosNo SMALLINT,po_KasiyerNo SMALLINT,
                                        po_IslemTipi TINYINT,po_CariKodu NVARCHAR(25),po_Toplam FLOAT,po_Yuvarlama FLOAT,po_OdemePlani INT,
                                        po_Iptal BIT,po_AltDovizKuru FLOAT,{1},{2},{3});
                  IF NOT EXISTS (SELECT * FROM sys.objects WHERE type='U' AND name='S_{0}') 
                  CREATE TABLE [S_{0}] (sth_RECno INT IDENTITY(1,1) PRIMARY KEY,sth_tarih DATETIME,sth_tip TINYINT,sth_evraktip TINYINT,
                                        sth_evrakno_seri NVARCHAR(25),sth_evrakno_sira INT,sth_satirno INT,sth_normal_iade TINYINT,
                                        sth_stok_kod NVARCHAR(25),sth_aciklama NVARCHAR(50),sth_cari_kodu NVARCHAR(25),
                                        sth_plasiyer_kodu NVARCHAR(25),sth_cikis_depo_no INT,sth_miktar FLOAT,sth_tutar FLOAT,
                                        sth_iskonto1 FLOAT,sth_iskonto2 FLOAT,sth_iskonto3 FLOAT,sth_iskonto4 FLOAT,sth_iskonto5 FLOAT,
                                        sth_iskonto6 FLOAT,sth_vergi_pntr TINYINT,sth_vergi FLOAT,sth_alt_doviz_kuru FLOAT,sth_iptal BIT)",
                EscapeIdentifier(suffix).Replace("'", "''"),
                WorkDataColumns("po_Matrah{0} FLOAT", 0, 11), WorkDataColumns("po_Vergi{0} FLOAT", 1, 10), WorkDataColumns("po_Odeme{0} FLOAT", 1, 50));
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes one transaction in two statements. The first deletes header rows by POS code and
        /// document number. The second deletes detail rows by the derived stock document type plus
        /// the same code and number.
        /// </summary>
        public static void DeleteWorkDataTransaction(string transactionHeaderTableName, string transactionDetailTableName, byte transactionType, string mikroPosCode, int documentNo)
        {
            try
            {
                SqlCommand cmdDelete = new SqlCommand { Connection = MikroWorkDataConn };
                cmdDelete.Parameters.Clear();
                cmdDelete.Parameters.AddWithValue("@KasaKodu", mikroPosCode);
                cmdDelete.Parameters.AddWithValue("@BelgeNo", documentNo);
                cmdDelete.CommandText = string.Format(
                @"DELETE FROM [{0}] 
                                           WHERE [po_KasaKodu]=@KasaKodu AND 
                                                 [po_BelgeNo]=@BelgeNo", EscapeIdentifier(transactionHeaderTableName));
                cmdDelete.ExecuteNonQuery();

                cmdDelete.Parameters.Clear();
                // Uses the same type mapping as AddWorkDataTransactionDetail, so type 3 matches
                // rows written with 3 and any other type matches rows written with 4.
                cmdDelete.Parameters.AddWithValue("@EvrakTipi", GetMikroStockDocumentType(transactionType));
                cmdDelete.Parameters.AddWithValue("@KasaKodu", mikroPosCode);
                cmdDelete.Parameters.AddWithValue("@BelgeNo", documentNo);
                cmdDelete.CommandText = string.Format(
                @"DELETE FROM [{0}] 
                                    WHERE [sth_evraktip]=@EvrakTipi AND 
                                          [sth_evrakno_seri]=@KasaKodu AND 
                                          [sth_evrakno_sira]=@BelgeNo", EscapeIdentifier(transactionDetailTableName));
                cmdDelete.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Asks fn_KurBul for the currency's rate at the date. It returns 1.0 when the function
        /// yields NULL, when no value comes back, or when anything throws, and any exception
        /// message is logged via Util.WriteLog.
        /// </summary>
        public static double GetAlternativeExchangeRate(byte currency, DateTime date)
        {
            double result = 1.0;
            try
            {
                // Unlike the work-data methods, this one opens MikroSysConn itself and closes it
                // before returning.
                MikroSysConn.Open();
                SqlCommand cmd = new SqlCommand { Connection = MikroSysConn };
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@DovizCinsi", currency);
                cmd.Parameters.AddWithValue("@SonTarih", date);
                cmd.CommandText = "SELECT ISNULL(dbo.fn_KurBul(@SonTarih,@DovizCinsi,2),1)";

                object exchangeRate = cmd.ExecuteScalar();
                if (exchangeRate != null && exchangeRate != DBNull.Value)
                {
                    result = Convert.ToDouble(exchangeRate);
                }
            }
            catch (Exception ex)
            {
                Util.WriteLog("Alternative Exchange Rate", ex.Message);
            }
            finally
            {
                MikroSysConn.Close();
                MikroSysConn.Dispose();
                // The disposed object is not reused; a fresh SqlConnection built from
                // MikroSysConnStr() replaces it for the next call's Open.
                MikroSysConn = new SqlConnection(MikroSysConnStr()); // for the next rate look-up
            }

            return result;
        }

        /// <summary>
        /// Maps transaction type 3 to 3 and every other value to 4; for example, 1 gives 4.
        /// </summary>
        public static byte GetMikroStockDocumentType(byte transactionType)
        {
            return (byte)(transactionType == 3 ? 3 : 4);
        }

        /// <summary>
        /// Returns po_ZNo of the matching header, or -1 when no row matches or the value is NULL.
        /// With several matches, ExecuteScalar returns the first row's value.
        /// </summary>
        public static int GetWorkDataZNumber(string transactionHeaderTableName, string mikroPosCode, int documentNo)
        {
            try
            {
                SqlCommand cmd = new SqlCommand { Connection = MikroWorkDataConn };
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@KasaKodu", mikroPosCode);
                cmd.Parameters.AddWithValue("@BelgeNo", documentNo);
                cmd.CommandText = string.Format(
                @"SELECT po_ZNo 
                                           FROM [{0}] 
                                           WHERE [po_KasaKodu]=@KasaKodu AND 
                                                 [po_BelgeNo]=@BelgeNo", EscapeIdentifier(transactionHeaderTableName));

                object zNumber = cmd.ExecuteScalar();
                return zNumber == null || zNumber == DBNull.Value ? -1 : Convert.ToInt32(zNumber);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// For each detail row whose sth_stok_kod is NULL or empty, takes bar_stokkodu from
        /// BARKOD_TANIMLARI where bar_kodu equals sth_aciklama (the stored barcode). It writes
        /// 'TANIMSIZ' when nothing matches.
        /// </summary>
        public static void RepairWorkDataStockCodes(string transactionDetailTableName)
        {
            try
            {
                // The barcode table is reached by a three-part name in the catalog of
                // MikroConnStr(), so the work-data connection must be able to see that database.
                SqlConnectionStringBuilder sqlSettingsBuilder = new SqlConnectionStringBuilder(MikroConnStr());
                string catalog = sqlSettingsBuilder.InitialCatalog;
                SqlCommand cmd = new SqlCommand { Connection = MikroWorkDataConn };
                cmd.CommandText = string.Format(
                    @"UPDATE [{0}]  
                                           SET sth_stok_kod=ISNULL((SELECT TOP 1 bar_stokkodu 
                                                                    FROM [{1}].dbo.BARKOD_TANIMLARI 
                                                                    WHERE bar_kodu=sth_aciklama),'TANIMSIZ') 
                                           WHERE sth_stok_kod IS NULL OR sth_stok_kod=''", EscapeIdentifier(transactionDetailTableName), EscapeIdentifier(catalog));
                cmd.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true when the count of headers with this POS code and document number is above
        /// zero; a NULL or missing scalar gives false.
        /// </summary>
        public static bool WorkDataTransactionHeaderExists(string transactionHeaderTableName, string mikroPosCode, int documentNo)
        {
            try
            {
                SqlCommand cmd = new SqlCommand { Connection = MikroWorkDataConn };
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@KasaKodu", mikroPosCode);
                cmd.Parameters.AddWithValue("@BelgeNo", documentNo);
                cmd.CommandText = string.Format(
                    @"SELECT COUNT(1) 
                                           FROM [{0}] 
                                           WHERE [po_KasaKodu]=@KasaKodu AND 
                                                 [po_BelgeNo]=@BelgeNo", EscapeIdentifier(transactionHeaderTableName));

                object countObj = cmd.ExecuteScalar();

                return (countObj != null && countObj != DBNull.Value && Convert.ToInt32(countObj) > 0);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Doubles every ']' so the name stays one bracketed identifier, turning a]b into a]]b.
        /// Null passes through as null.
        /// </summary>
        private static string EscapeIdentifier(string name) => name == null ? null : name.Replace("]", "]]");
        /// <summary>
        /// Formats count consecutive numbers from first and joins them with commas; for example,
        /// ("po_Vergi{0}", 1, 3) gives po_Vergi1,po_Vergi2,po_Vergi3.
        /// </summary>
        private static string WorkDataColumns(string format, int first, int count) => string.Join(",", Enumerable.Range(first, count).Select(i => string.Format(format, i)));
    }
}
