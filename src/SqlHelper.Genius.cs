/*
 * Static helpers for SqlHelper that read on/off switches from appSettings, report the executing
 * assembly's product name and version, and write sales data to a Genius3 database through the
 * shared Genius3Conn connection. AddTransactionHeader maps a source invoice (a header row, a
 * detail table and a payments table) through the TB_DINAMIK_ESLESME table. It then opens a T-SQL
 * transaction, inserts one TRANSACTION_HEADER row and passes each line and payment to
 * AddTransactionSale and AddTransactionPayment, whose commands run on the same connection and so
 * join that transaction. In the Genius3 inserts here, a new ID is the current maximum plus one
 * rather than a database-generated value. GeniusPuanEkleCikar adjusts a customer's bonus and logs
 * it per card in one batch, and AddWorkDataTransaction writes a transaction into O_ and S_ work
 * tables named by date and depot.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace NormeNo
{
    public static partial class SqlHelper
    {
        #region[SATIŞLAR İRSALİYE KAYDEDİLSİN]
        /// <summary>
        /// SATIŞ İŞLEMLERİ KAYDEDİLSİN AYARINDA İRSALİYE OLARAK KAYDEDİLSİN DİYE ÖZEL DURUM
        /// </summary>
        /// <returns></returns>
        public static bool SatislarIrsaliyeKaydedilsin()
        {
            // True only when the setting is present and exactly "1"; a missing key, an empty
            // value, "0" or "true" all give false, so the special waybill handling stays off by
            // default.
            return !string.IsNullOrEmpty(ConfigurationManager.AppSettings["SatislarIrsaliyeKaydedilsin"]) && ConfigurationManager.AppSettings["SatislarIrsaliyeKaydedilsin"] == "1";
        }
        #endregion

        #region[ASSEMBLY PRODUCT]
        /// <summary>
        /// Product name of the assembly that contains SqlHelper, not of the calling application's
        /// entry assembly.
        /// </summary>
        public static String AssemblyProduct
        {
            get
            {
                // The false argument skips inherited attributes; only the attribute declared on
                // this assembly is read.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // Without an AssemblyProduct attribute the property returns an empty string
                // instead of throwing.
                if (attributes.Length == 0)
                    return "";
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }
        #endregion

        #region[ASSEMBLY VERSION]
        public static String AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        #endregion

        #region[DINAMİK MOBİL AÇIKLAMA EKLENSİN DURUMU BELİRLENİYOR]
        /// <summary>
        ///DINAMIK MOBİL AÇIKLAMA EKLENSİN DURUMU BELİRLENİYOR
        /// </summary>
        public static bool DinamikMobileAciklamaEklensin
        {
            get
            {
                // The default is reversed compared with the other switches: a missing or empty
                // setting gives true, "1" gives true, and any other value such as "0" turns it
                // off.
                return string.IsNullOrEmpty(ConfigurationManager.AppSettings["DinamikMobileAciklamaEklensin"]) || ConfigurationManager.AppSettings["DinamikMobileAciklamaEklensin"] == "1";
            }
        }
        #endregion

        #region[VERİ ALIMI GÜN BAŞINDAN]
        /// <summary>
        ///VERİ ALIMI GÜN BAŞINDAN YAPILSIN MI?
        /// </summary>
        public static bool VeriAlimiGunBasindan
        {
            get
            {
                // Same rule as SatislarIrsaliyeKaydedilsin: true only for an exact "1", so a
                // missing key means false.
                return !string.IsNullOrEmpty(ConfigurationManager.AppSettings["VeriAlimiGunBasindan"]) && ConfigurationManager.AppSettings["VeriAlimiGunBasindan"] == "1";
            }
        }
        #endregion

        #region[GENIUS PUAN EKLE] 
        /// <summary>
        /// GENIUS PUAN EKLEME YAPIYOR.
        /// </summary>
        /// <param name="belgeNo"></param>
        /// <param name="musteriKartKodu"></param>
        /// <param name="geniusPuanIslemTipi"></param>
        /// <param name="puan"></param>
        public static void GeniusPuanEkleCikar(string belgeNo, string musteriKartKodu, GeniusPuanIslemTipi geniusPuanIslemTipi, double puan)
        {
            try
            {
                string explanation = string.Empty;
                // The sign applied to the points. It starts at 1, so any GeniusPuanIslemTipi value
                // other than the three checked below adds the points with an empty explanation.
                sbyte carpan = 1;/*1 yada -1 olmalı*/
                // Earning and returns add points and spending subtracts them; with puan 50,
                // Harcama sends -50 as @Bonus and Kazanma sends 50.
                if (geniusPuanIslemTipi == GeniusPuanIslemTipi.Kazanma)//KAZANMA
                {
                    carpan = 1;
                    explanation = "PUAN ARTIRMA:";
                }
                else if (geniusPuanIslemTipi == GeniusPuanIslemTipi.Harcama)//HARCAMA
                {
                    carpan = -1;
                    explanation = "PUAN HARCAMA:";
                }
                else if (geniusPuanIslemTipi == GeniusPuanIslemTipi.NormalIade)//İADE
                {
                    carpan = 1;
                    explanation = "PUAN İADE:";
                }
                // Genius3Conn must already be open, since SqlCommand.ExecuteNonQuery does not open
                // a connection itself.
                var cmd = new SqlCommand { Connection = Genius3Conn };
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@CustomerCode", musteriKartKodu);
                // Bonus is passed as a signed double, so the same SQL both raises and lowers
                // CUSTOMER.BONUS and the logged AMOUNT.
                cmd.Parameters.AddWithValue("@Bonus", carpan * puan);
                cmd.Parameters.AddWithValue("@DocumentNo", belgeNo);
                cmd.Parameters.AddWithValue("@Explanation", explanation);
                // The enum's numeric value, as text, is matched against REASON_TYPE.CODE. If no
                // row matches, the TOP 1 subquery yields NULL for FK_REASON_TYPE.
                cmd.Parameters.AddWithValue("@ReasonCode", ((int)geniusPuanIslemTipi).ToString());
                // The batch runs under XACT_ABORT ON, so a runtime error rolls back the whole
                // transaction, including the trigger disables. The bonus change and the log
                // therefore land together or not at all. One CUSTOMER_BONUS row is written for
                // each CARD whose CODE equals the customer code, numbered on from the table
                // maximum. With a maximum of 900 and cards 7 and 9, the new IDs are 901 and 902.
                // REASON_PARAM is cut to 60 characters, for example "PUAN
                // HARCAMA::C1;PUAN:-50,00;B123", with a comma as the decimal mark. An unknown
                // customer code updates and inserts nothing and raises no error.
                cmd.CommandText = @"SET XACT_ABORT ON;
                                    BEGIN TRANSACTION;

                                    ALTER TABLE GENIUS3.CARD DISABLE TRIGGER CARD_U;
                                    ALTER TABLE GENIUS3.CUSTOMER DISABLE TRIGGER CUSTOMER_U;

                                    UPDATE GENIUS3.CUSTOMER 
                                    SET BONUS=BONUS+@Bonus 
                                    WHERE CODE=@CustomerCode;

                                    DECLARE @ID BIGINT;
                                    SET @ID=ISNULL((SELECT MAX(CB.ID) FROM GENIUS3.CUSTOMER_BONUS CB),0);

                                    INSERT INTO GENIUS3.CUSTOMER_BONUS(ID,FK_STORE,FK_POS,FK_CARD,TRANSACTION_DATE,FK_REASON_TYPE,REASON_PARAM,
                                                                        AMOUNT,CHEQUE_RETURN_PARAM,USED_DATE,POS_TRANSACTION_DATE,
                                                                        POS_SEQUENCE_NUMBER,STATUS_FLAG) 
                                    SELECT @ID+RANK() OVER (ORDER BY CR.ID),-1,-1,CR.ID,GETDATE(),(SELECT TOP 1 RT.ID FROM GENIUS3.REASON_TYPE RT WHERE CODE=@ReasonCode),
                                            SUBSTRING(@Explanation+':'+CR.CODE+';PUAN:'+REPLACE(CONVERT(NVARCHAR,CONVERT(DECIMAL(18,2),@Bonus)),'.',',')+';'+@DocumentNo,1,60),
                                            @Bonus,'','1900-01-01 00:00:00.000',0,33,0 
                                    FROM GENIUS3.CARD CR 
                                    WHERE CODE=@CustomerCode;

                                    ALTER TABLE GENIUS3.CARD ENABLE TRIGGER CARD_U;
                                    ALTER TABLE GENIUS3.CUSTOMER ENABLE TRIGGER CUSTOMER_U;

                                    COMMIT TRANSACTION;";
                // Any SQL error surfaces here and is rethrown by the catch below, so callers see
                // the failure.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region[ADD TRANSACTION HEADER AND DETAILS]
        /// <summary>
        /// Returns the new TRANSACTION_HEADER ID. Lines and payments are inserted with that ID as
        /// their foreign key, and everything after the mapping lookups is committed or rolled back
        /// as one unit. The durum argument is not read.
        /// </summary>
        public static long AddTransactionHeader(int depoNo, DataTable dtFaturaDetaylari, DataTable dtOdemeler, DataRow drFaturaBasligi, Byte durum)
        {
            try
            {
                TransactionHeaderGenius transactionHeader = new TransactionHeaderGenius();

                // The mapping table is loaded once into memory and filtered with DataTable.Select
                // by TIP. TIP 3 maps PosNo to the POS and store, 1 and 2 map BarkodBirimi to
                // VAT/department and unit, and 4 maps OdemeTipi to a payment type.
                SqlCommand cmd = new SqlCommand
                {
                    Connection = Genius3Conn,
                    CommandText = "SELECT KAYNAK,HEDEF,HEDEF1,TIP FROM TB_DINAMIK_ESLESME"
                };
                SqlDataAdapter daEsleme = new SqlDataAdapter(cmd);
                DataTable dtEsleme = new DataTable();
                daEsleme.Fill(dtEsleme);


                // Indexing [0] on the Select result throws IndexOutOfRangeException when the POS
                // has no TIP 3 mapping. That happens before BEGIN TRANSACTION, and the catch's
                // @@TRANCOUNT check then skips the rollback.
                DataRow drPosEsleme = dtEsleme.Select(string.Format("TIP={0} AND KAYNAK={1}", 3, Convert.ToInt16(drFaturaBasligi["PosNo"])))[0];

                transactionHeader.PosID = Convert.ToInt64(drPosEsleme["HEDEF"]);
                transactionHeader.StoreID = Convert.ToInt64(drPosEsleme["HEDEF1"]);
                double totalVat = 0;

                //KDV TOPLAMI HESAPLANIYOR
                for (byte i = 0; i < 10; i++)
                {
                    totalVat += Convert.ToDouble(drFaturaBasligi[string.Format("Vergi{0}", i + 1)]);
                }

                //İSKONTO HESAPLANIYOR
                double iskontoToplam = 0;

                // Line discounts are summed only when Iskonto1 exists; if it does, Iskonto2 to
                // Iskonto6 must exist as well.
                if (drFaturaBasligi.Table.Columns.Contains("Iskonto1"))
                    for (byte i = 0; i < 6; i++)
                    {
                        iskontoToplam += Convert.ToDouble(drFaturaBasligi[string.Format("Iskonto{0}", i + 1)]);
                    }


                // The invoice timestamp is passed both as a DateTime and as its yyyyMMdd digits
                // parsed into an Int64. TransDate, TransEndDate, UserID and ClosureID are not set
                // in this method and carry whatever the object holds after this call.
                transactionHeader.AssignTransBeginEndDates(Convert.ToDateTime(drFaturaBasligi["TarihSaat"]), Convert.ToInt64(Convert.ToDateTime(drFaturaBasligi["TarihSaat"]).ToString("yyyyMMdd")), 10);
                transactionHeader.Num = Convert.ToInt32(drFaturaBasligi["FaturaID"]);
                // NormalIade 0 becomes PTYPE 1, and any other value becomes 2.
                transactionHeader.PType = Convert.ToByte(drFaturaBasligi["NormalIade"]) == 0 ? (byte)1 : (byte)2;
                transactionHeader.Status = 0;
                transactionHeader.DocumentNo = "";
                transactionHeader.CustomerCode = drFaturaBasligi["CariKodu"].ToString();
                transactionHeader.GrossTotal = Convert.ToDouble(drFaturaBasligi["Meblag"]);
                transactionHeader.GrossVatTotal = totalVat;
                transactionHeader.DiscountOnTotal = 0;
                transactionHeader.DiscountOnLines = iskontoToplam;
                transactionHeader.RoundingTotal = 0;
                transactionHeader.TaxFreeRefundTotal = 0;
                transactionHeader.CustomText = "";

                // The transaction is started in T-SQL on the session, so each later command on
                // Genius3Conn, including those in AddTransactionSale and AddTransactionPayment,
                // runs inside it until the COMMIT or the ROLLBACK in the catch.
                new SqlCommand("BEGIN TRANSACTION", Genius3Conn).ExecuteNonQuery();
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@PosIdPrefix", transactionHeader.PosID);

                // The next header ID is based on the largest ID already stored for this POS only,
                // not across all POS.
                cmd.CommandText = @"SELECT ISNULL(MAX(ID),0) FROM GENIUS3.TRANSACTION_HEADER WITH (NOLOCK)
                     WHERE FK_POS=@PosIdPrefix";

                Int64 transactionHeaderID = Convert.ToInt64(cmd.ExecuteScalar());
                if (transactionHeaderID == 0)
                {
                    // A POS with no headers starts its range at PosID followed by ten zeros; PosID
                    // 12 gives 120000000000, so the first header gets 120000000001 after the
                    // pre-increment below. A PosID longer than nine digits can exceed
                    // Int64.MaxValue, and Int64.Parse then throws OverflowException, which
                    // triggers the rollback.
                    transactionHeaderID = Int64.Parse(String.Format("{0}0000000000", transactionHeader.PosID));
                }

                // The command object is reused for each statement, so its parameters are cleared
                // first to leave only those of the next SQL text.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@StoreID", transactionHeader.StoreID);
                cmd.Parameters.AddWithValue("@PosID", transactionHeader.PosID);
                cmd.Parameters.AddWithValue("@Num", transactionHeader.Num);
                cmd.Parameters.AddWithValue("@TransDate", transactionHeader.TransDate);
                cmd.Parameters.AddWithValue("@UserID", transactionHeader.UserID);
                cmd.Parameters.AddWithValue("@PType", transactionHeader.PType);
                cmd.Parameters.AddWithValue("@Status", transactionHeader.Status);
                cmd.Parameters.AddWithValue("@DocumentNo", transactionHeader.DocumentNo);
                cmd.Parameters.AddWithValue("@TransEndDate", transactionHeader.TransEndDate);
                cmd.Parameters.AddWithValue("@CustomerCode", transactionHeader.CustomerCode);

                cmd.Parameters.AddWithValue("@GrossTotal", transactionHeader.GrossTotal);
                cmd.Parameters.AddWithValue("@GrossVatTotal", transactionHeader.GrossVatTotal);
                cmd.Parameters.AddWithValue("@DiscountOnTotal", transactionHeader.DiscountOnTotal);
                cmd.Parameters.AddWithValue("@DiscountOnLines", transactionHeader.DiscountOnLines);
                cmd.Parameters.AddWithValue("@RoundingTotal", transactionHeader.RoundingTotal);
                cmd.Parameters.AddWithValue("@TaxFreeRefundTotal", transactionHeader.TaxFreeRefundTotal);
                cmd.Parameters.AddWithValue("@CustomText", transactionHeader.CustomText);
                cmd.Parameters.AddWithValue("@ClosureID", transactionHeader.ClosureID);
                // The pre-increment both sets the inserted ID and leaves transactionHeaderID
                // holding it, which is the value used for the lines, the payments and the return.
                cmd.Parameters.AddWithValue("@ID", ++transactionHeaderID);

                cmd.CommandText = @"INSERT INTO [GENIUS3].[TRANSACTION_HEADER]([ID],[FK_STORE],[FK_POS],[NUM],[TRANS_DATE],
                                                                        [FK_USER],[PTYPE],[STATUS],[DOCUMENT_NO],
                                                                        [TRANS_END_DATE],[CUSTOMER_CODE],
                                                                        [GROSS_TOTAL],[GROSS_VAT_TOTAL],
                                                                        [DISCOUNT_ON_TOTAL],[DISCOUNT_ON_LINES],
                                                                        [ROUNDING_TOTAL],[TAXFREE_REFUND_TOTAL],
                                                                        [CUSTOM_TEXT],[FK_CLOSURE]) 
                             VALUES(@ID,@StoreID,@PosID,@Num,@TransDate,@UserID,@PType,@Status,@DocumentNo,@TransEndDate,
                                    @CustomerCode,@GrossTotal,@GrossVatTotal,@DiscountOnTotal,@DiscountOnLines,
                                    @RoundingTotal,@TaxFreeRefundTotal,@CustomText,@ClosureID)";
                cmd.ExecuteNonQuery();

                //Detayları Ekleme-KDV,Depart vb için eklendi
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@PosIdPrefix", transactionHeader.PosID);

                // Sale IDs are seeded from the highest sale ID linked to any header of this POS,
                // using the same ten-zero fallback as the header.
                cmd.CommandText = @"SELECT ISNULL(MAX(TS.ID),0) AS SIRA FROM GENIUS3.TRANSACTION_HEADER AS TH WITH (NOLOCK) INNER JOIN  
                    GENIUS3.TRANSACTION_SALE AS TS WITH (NOLOCK) ON TH.ID = TS.FK_TRANSACTION_HEADER 
                    WHERE (TH.FK_POS = @PosIdPrefix)";

                // This value is then raised by one for each detail row, so a three-line invoice on
                // a fresh POS 12 gets 120000000001 to 120000000003.
                Int64 transactionSaleID = Convert.ToInt64(cmd.ExecuteScalar());
                if (transactionSaleID == 0)
                {
                    transactionSaleID = Int64.Parse(String.Format("{0}0000000000", transactionHeader.PosID));
                }

                foreach (DataRow dr in dtFaturaDetaylari.Rows)
                {
                    TransactionSale transactionSale = new TransactionSale();
                    //KDV
                    DataRow drVAT = dtEsleme.Select(string.Format("TIP={0} AND KAYNAK={1}", 1, dr["BarkodBirimi"]))[0];
                    // The TIP 1 row for the line's BarkodBirimi supplies the VAT percent (HEDEF)
                    // and the department VAT ID (HEDEF1); a missing mapping throws and rolls
                    // everything back.
                    transactionSale.VatPercent = Convert.ToDouble(drVAT["HEDEF"]);
                    transactionSale.DepartmentVatID = Convert.ToInt64(drVAT["HEDEF1"]);//Depart

                    //BIRIM                      
                    transactionSale.UnitID = Convert.ToInt64(dtEsleme.Select(string.Format("TIP={0} AND KAYNAK={1}", 2, dr["BarkodBirimi"]))[0]["HEDEF"]);

                    //toplam İSKONTO
                    double totalDiscount = 0;//Toplam Iskonto
                    // Per-line discount is the sum of Iskonto1 to Iskonto6 on the detail row, read
                    // only when the detail table has Iskonto1.
                    if (dtFaturaDetaylari.Columns.Contains("Iskonto1"))
                        for (byte i = 0; i < 6; i++)
                        {
                            totalDiscount += Convert.ToDouble(dr[string.Format("Iskonto{0}", i + 1)]);
                        }

                    // The ID is set before the insert, so AddTransactionSale uses it instead of
                    // its own table-wide maximum.
                    transactionSale.ID = ++transactionSaleID;
                    transactionSale.TransactionHeaderID = transactionHeaderID;
                    transactionSale.LineNumber = Convert.ToInt32(dr["SatirNo"]);
                    transactionSale.Status = 0;
                    // This runs after DepartmentVatID was set from the mapping row, so anything
                    // this method assigns takes precedence.
                    transactionSale.AssignDepartmentVatID(Genius3Conn, Convert.ToInt16(dr["VergiID"]));
                    transactionSale.Amount = Convert.ToDouble(dr["Miktar"]);
                    // Called after UnitID was set from the TIP 2 mapping, with 0 as its argument;
                    // its effect on UnitID is decided in that method.
                    transactionSale.AssignUnitID(Genius3Conn, 0);
                    transactionSale.UnitPrice = Convert.ToDouble(dr["BirimFiyat"]);
                    transactionSale.OrgUnitPrice = Convert.ToDouble(dr["BirimFiyat"]);
                    transactionSale.CurrencyUnitPrice = Convert.ToDouble(dr["BirimFiyat"]);
                    transactionSale.TotalPrice = Convert.ToDouble(dr["AraToplam"]);
                    transactionSale.VatTotal = Convert.ToDouble(dr["Vergi"]);
                    transactionSale.DiscountTotal = totalDiscount;
                    transactionSale.CampaignDiscount = 0;
                    transactionSale.SaleType = 0;
                    transactionSale.PriceChangeReasonID = 0;
                    transactionSale.Barcode = dr["Barkod"].ToString();
                    transactionSale.Code = dr["StokKodu"].ToString();
                    transactionSale.PriceChanged = false;
                    transactionSale.KeyUsed = false;
                    transactionSale.StockCodeUsed = false;
                    transactionSale.CustomText = "";


                    // The insert runs inside the open transaction; an exception here reaches the
                    // catch of this method and rolls back the header and earlier lines.
                    AddTransactionSale(transactionSale);
                }
                //**Ödemeler İçin Gerekli Kaydediliyor
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@PosIdPrefix", transactionHeader.PosID);
                cmd.CommandText = @"SELECT ISNULL(MAX(TP.ID),0) AS SIRA FROM GENIUS3.TRANSACTION_HEADER AS TH WITH (NOLOCK)  INNER JOIN
                          GENIUS3.TRANSACTION_PAYMENT AS TP WITH (NOLOCK) ON TH.ID = TP.FK_TRANSACTION_HEADER
                          WHERE (TH.FK_POS = @PosIdPrefix)";

                // Payment IDs follow the same per-POS maximum-plus-one scheme as headers and
                // sales, with the same ten-zero start for a POS without payments.
                Int64 transactionPaymentID = Convert.ToInt64(cmd.ExecuteScalar());
                if (transactionPaymentID == 0)
                {
                    transactionPaymentID = Int64.Parse(String.Format("{0}0000000000", transactionHeader.PosID));
                }

                // Payment line numbers are generated here from 1 in the order of dtOdemeler rows,
                // unlike sale lines, which take SatirNo from the data.
                int lineNumber = 1;
                foreach (DataRow drOdeme in dtOdemeler.Rows)
                {
                    TransactionPayment transactionPayment = new TransactionPayment();
                    transactionPayment.ID = ++transactionPaymentID;
                    transactionPayment.TransactionHeaderID = transactionHeaderID;
                    transactionPayment.LineNumber = lineNumber;
                    transactionPayment.Status = 0;//0 aktif
                    // OdemeTipi must have a TIP 4 mapping; its HEDEF becomes FK_PAYMENT_TYPE.
                    transactionPayment.PaymentTypeID = Convert.ToInt64(dtEsleme.Select(string.Format("TIP={0} AND KAYNAK={1}", 4, drOdeme["OdemeTipi"]))[0]["HEDEF"]);
                    transactionPayment.PaymentTypeDetail = 99;
                    transactionPayment.PaymentType = 0;
                    transactionPayment.PaymentTotal = Convert.ToDouble(drOdeme["Meblag"]);
                    transactionPayment.CurrencyTotal = Convert.ToDouble(drOdeme["Meblag"]);
                    transactionPayment.KeyUsed = 0;
                    transactionPayment.InstallmentCount = 0;
                    transactionPayment.CustomText = "";
                    transactionPayment.SerialNo = "";
                    lineNumber += 1;
                    AddTransactionPayment(transactionPayment);
                }

                // Reached only when every line and payment insert succeeded.
                new SqlCommand("COMMIT TRANSACTION", Genius3Conn).ExecuteNonQuery();
                return transactionHeaderID;
            }
            catch
            {
                // The @@TRANCOUNT guard lets this run even when the failure came before BEGIN
                // TRANSACTION; the bare throw then rethrows the original exception.
                new SqlCommand("IF @@TRANCOUNT>0 ROLLBACK TRANSACTION", Genius3Conn).ExecuteNonQuery();
                throw;
            }
        }

        /// <summary>
        /// Inserts one payment row and returns the ID used: the payment's own ID when it is
        /// positive, otherwise the table-wide maximum plus one.
        /// </summary>
        public static long AddTransactionPayment(TransactionPayment transactionPayment)
        {
            try
            {
                SqlCommand cmd = new SqlCommand { Connection = Genius3Conn, CommandText = "SELECT ISNULL(MAX([ID]),0) FROM [GENIUS3].[TRANSACTION_PAYMENT]" };
                Int64 id = Convert.ToInt64(cmd.ExecuteScalar());
                cmd.Parameters.Clear();
                // The assignment inside the argument stores the chosen ID in id, so the return
                // value matches the inserted row. With a maximum of 500 and ID 0 it inserts and
                // returns 501; with ID 120000000003 it returns that value.
                cmd.Parameters.AddWithValue("@ID", id = transactionPayment.ID > 0 ? transactionPayment.ID : id + 1);
                cmd.Parameters.AddWithValue("@TransactionHeaderID", transactionPayment.TransactionHeaderID);
                cmd.Parameters.AddWithValue("@LineNumber", transactionPayment.LineNumber);
                cmd.Parameters.AddWithValue("@Status", transactionPayment.Status);
                cmd.Parameters.AddWithValue("@PaymentTypeID", transactionPayment.PaymentTypeID);
                cmd.Parameters.AddWithValue("@PaymentTypeDetail", transactionPayment.PaymentTypeDetail);
                cmd.Parameters.AddWithValue("@PaymentType", transactionPayment.PaymentType);
                cmd.Parameters.AddWithValue("@PaymentTotal", transactionPayment.PaymentTotal);
                cmd.Parameters.AddWithValue("@CurrencyTotal", transactionPayment.CurrencyTotal);
                cmd.Parameters.AddWithValue("@KeyUsed", transactionPayment.KeyUsed);
                cmd.Parameters.AddWithValue("@InstallmentCount", transactionPayment.InstallmentCount);
                cmd.Parameters.AddWithValue("@CustomText", transactionPayment.CustomText);
                cmd.Parameters.AddWithValue("@SerialNo", transactionPayment.SerialNo);

                cmd.CommandText = @"INSERT INTO [GENIUS3].[TRANSACTION_PAYMENT]([ID],[FK_TRANSACTION_HEADER],[LINE_NO],
                                                                         [STATUS],[FK_PAYMENT_TYPE],[PAYMENT_TYPE_DETAIL],
                                                                         [PAYMENT_TYPE],[PAYMENT_TOTAL],[CURRENCY_TOTAL],
                                                                         [KEY_USED],[INSTALLMENT_COUNT],[CUSTOM_TEXT],[SERIAL_NO]) 
                             VALUES(@ID,@TransactionHeaderID,@LineNumber,@Status,@PaymentTypeID,@PaymentTypeDetail,@PaymentType,
                                    @PaymentTotal,@CurrencyTotal,@KeyUsed,@InstallmentCount,@CustomText,@SerialNo)";
                cmd.ExecuteNonQuery();
                return id;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts one TRANSACTION_SALE row on Genius3Conn and returns nothing; the caller must
        /// know the ID it set, because no ID is reported back.
        /// </summary>
        public static void AddTransactionSale(TransactionSale transactionSale)
        {
            try
            {
                SqlCommand cmd = new SqlCommand
                {
                    Connection = Genius3Conn,
                    CommandText = "SELECT ISNULL(MAX([ID]),0) FROM [GENIUS3].[TRANSACTION_SALE]"
                };
                // The table-wide maximum is read first and used only as the fallback ID below.
                Int64 id = Convert.ToInt64(cmd.ExecuteScalar());
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@TransactionHeaderID", transactionSale.TransactionHeaderID);
                cmd.Parameters.AddWithValue("@LineNumber", transactionSale.LineNumber);
                cmd.Parameters.AddWithValue("@Status", transactionSale.Status);
                cmd.Parameters.AddWithValue("@SellerID", transactionSale.SellerID);
                cmd.Parameters.AddWithValue("@DepartmentVatID", transactionSale.DepartmentVatID);
                cmd.Parameters.AddWithValue("@VatPercent", transactionSale.VatPercent);
                cmd.Parameters.AddWithValue("@Amount", transactionSale.Amount);
                cmd.Parameters.AddWithValue("@UnitID", transactionSale.UnitID);
                cmd.Parameters.AddWithValue("@UnitPrice", transactionSale.UnitPrice);
                cmd.Parameters.AddWithValue("@OrgUnitPrice", transactionSale.OrgUnitPrice);
                cmd.Parameters.AddWithValue("@CurrencyUnitPrice", transactionSale.CurrencyUnitPrice);
                cmd.Parameters.AddWithValue("@TotalPrice", transactionSale.TotalPrice);
                cmd.Parameters.AddWithValue("@VatTotal", transactionSale.VatTotal);
                cmd.Parameters.AddWithValue("@DiscountTotal", transactionSale.DiscountTotal);
                cmd.Parameters.AddWithValue("@CampaignDiscount", transactionSale.CampaignDiscount);
                cmd.Parameters.AddWithValue("@SaleType", transactionSale.SaleType);
                cmd.Parameters.AddWithValue("@PriceChangeReasonID", transactionSale.PriceChangeReasonID);
                cmd.Parameters.AddWithValue("@Barcode", transactionSale.Barcode);
                cmd.Parameters.AddWithValue("@Code", transactionSale.Code);
                cmd.Parameters.AddWithValue("@PriceChanged", transactionSale.PriceChanged);
                cmd.Parameters.AddWithValue("@KeyUsed", transactionSale.KeyUsed);
                cmd.Parameters.AddWithValue("@StockCodeUsed", transactionSale.StockCodeUsed);
                cmd.Parameters.AddWithValue("@CustomText", transactionSale.CustomText);
                cmd.Parameters.AddWithValue("@ReturnReasonID", transactionSale.ReturnReasonID);
                // @ID is the line's own ID when positive, otherwise the maximum read above plus
                // one; SellerID and ReturnReasonID are sent as they are, without being set in this
                // file.
                cmd.Parameters.AddWithValue("@ID", transactionSale.ID > 0 ? transactionSale.ID : ++id);

                cmd.CommandText = @"INSERT INTO [GENIUS3].[TRANSACTION_SALE]([ID],[FK_TRANSACTION_HEADER],[LINE_NO],[STATUS],
                                                                      [FK_SELLER],[FK_DEPARTMENT_VAT],[VAT_PERCENT],
                                                                      [AMOUNT],[FK_UNIT],[UNIT_PRICE],[ORG_UNIT_PRICE],
                                                                      [CURRENCY_UNIT_PRICE],[TOTAL_PRICE],[VAT_TOTAL],
                                                                      [DISCOUNT_TOTAL],[CAMPAIGN_DISCOUNT],[SALE_TYPE],
                                                                      [FK_PRICE_CHANGE_REASON],[BARCODE],[CODE],
                                                                      [PRICE_CHANGED],[KEY_USED],[STOCK_CODE_USED],
                                                                      [CUSTOM_TEXT],[FK_RETURN_REASON]) 
                             VALUES(@ID,@TransactionHeaderID,@LineNumber,@Status,@SellerID,@DepartmentVatID,
                                    @VatPercent,@Amount,@UnitID,@UnitPrice,@OrgUnitPrice,@CurrencyUnitPrice,
                                    @TotalPrice,@VatTotal,@DiscountTotal,@CampaignDiscount,@SaleType,
                                    @PriceChangeReasonID,@Barcode,@Code,@PriceChanged,@KeyUsed,@StockCodeUsed,
                                    @CustomText,@ReturnReasonID)";
                cmd.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes one transaction into the work tables for its date and depot. It returns true on
        /// success and rethrows any exception, so the shown code never returns false.
        /// </summary>
        public static bool AddWorkDataTransaction(TransactionHeader transactionHeader)
        {
            try
            {
                // The suffix is the begin date as yyyyMMdd, an underscore and the depot number
                // padded to three digits; depot 7 gives "..._007", and the header and detail
                // tables are O_ and S_ plus that suffix.
                string suffix = string.Format("{0:yyyyMMdd}_{1}", transactionHeader.TransactionBeginDate, transactionHeader.DepotNo.ToString().PadLeft(3, '0'));
                string tableNameO = string.Format("O_{0}", suffix);
                string tableNameS = string.Format("S_{0}", suffix);
                string posNoString = transactionHeader.PosNo.ToString().PadLeft(3, '0');
                string mikroPosCode = String.Empty;
                // Cancellation is checked before the type, so a cancelled transaction of type 3
                // still gets the T prefix; POS 5 gives "T005", "I005" or "K005".
                if (transactionHeader.IsCanceled)
                {
                    mikroPosCode = string.Format("T{0}", posNoString);
                }
                else if (transactionHeader.TransactionType == 3)
                {
                    mikroPosCode = string.Format("I{0}", posNoString);
                }
                else
                {
                    mikroPosCode = string.Format("K{0}", posNoString);
                }


                //İlgili Tarih ve Depo No olan çalışma alanı varsa devam eder, yoksa oluşturur
                CreateWorkDataTables(suffix);

                //Dükkan ve POS alanlarını ZNo control yapıyoruz;Aynı(çakışma)durumu failover yaptığımızda var
                while (true)
                {
                    // A negative result means the document number is not yet in the header table
                    // for this POS code, so the insert can go ahead.
                    int existingZNo = GetWorkDataZNumber(tableNameO, mikroPosCode, transactionHeader.DocumentNo);
                    if (existingZNo < 0)
                    {
                        break;
                    }
                    else if (transactionHeader.ZNo > 0 && existingZNo == transactionHeader.ZNo)//Eğer aynıysa eskiyi siler,yeniyi basar
                    {
                        DeleteWorkDataTransaction(tableNameO, tableNameS, transactionHeader.TransactionType, mikroPosCode, transactionHeader.DocumentNo);
                        break;
                    }
                    else
                    {
                        // The number is taken but under another Z number, so 1,000,000 is added
                        // and the check repeats; document 42 becomes 1000042, then 2000042, until
                        // a free number or the same Z number is found. A ZNo of zero or less never
                        // matches, so it always moves on.
                        transactionHeader.DocumentNo = transactionHeader.DocumentNo + 1000000;
                    }
                }

                // One rate is read for the transaction's begin date and used for the header and
                // every detail row.
                double alternativeExchangeRate = GetAlternativeExchangeRate(1, transactionHeader.TransactionBeginDate);
                AddWorkDataTransactionHeader(tableNameO, mikroPosCode, alternativeExchangeRate, transactionHeader);

                foreach (TransactionDetail transactionDetail in transactionHeader.TransactionDetails)
                {
                    AddWorkDataTransactionDetail(tableNameS, mikroPosCode, alternativeExchangeRate, transactionHeader, transactionDetail);
                }

                // Runs once after all detail rows are written, over the whole S_ table for this
                // date and depot.
                RepairWorkDataStockCodes(tableNameS);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
