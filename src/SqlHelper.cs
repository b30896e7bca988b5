/*
 * Builds a shared set of static SqlConnection objects from the app config connection strings and
 * runs lookups and writes through them. SetConnections must run first; every other method here
 * reads these static fields, so all callers share the same connection objects. The system and
 * work-data connection strings are derived from the MikroConnectionString entry by rewriting its
 * Initial Catalog. IsMikroV16 and IsMikroV17 inspect that same catalog, and CariKartiEkle uses
 * them to choose its INSERT statement. Most lookups log failures through Util.WriteLog and return
 * a fallback value, while the writes, the document-number query and the staff query let exceptions
 * reach the caller.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
namespace NormeNo
{
    public static partial class SqlHelper
    {
        #region "Bağlantı Nesneleri"
        /// <summary>
        /// Process-wide connections filled by SetConnections; they stay null until it runs, and
        /// every caller shares the same objects.
        /// </summary>
        public static SqlConnection MikroSysConn;
        public static SqlConnection MikroConn;
        /// <summary>
        /// Points at the "&lt;catalog&gt;_WORKDATA" database that MikroWorkDataConnStr derives from
        /// the main Mikro connection string.
        /// </summary>
        public static SqlConnection MikroWorkDataConn;
        public static SqlConnection MobilRaporConn;
        public static SqlConnection MukellefConn;
        public static SqlConnection Genius3Conn;
        public static SqlConnection BraleVioPuanConn;
        #endregion
        /// <summary>
        /// Creates one connection per configured database without opening any of them. Calling it
        /// again replaces the objects in the static fields without closing or disposing the old
        /// ones.
        /// </summary>
        public static void SetConnections()
        {
            // MikroSysConnStr returns an empty string when the catalog matches neither known
            // prefix. The connection object is still created, but opening it later fails.
            MikroSysConn = new SqlConnection(MikroSysConnStr());
            MikroConn = new SqlConnection(MikroConnStr());
            MikroWorkDataConn = new SqlConnection(MikroWorkDataConnStr());
            MobilRaporConn = new SqlConnection(MobilRaporConnStr());
            MukellefConn = new SqlConnection(MukellefConnStr());
            Genius3Conn = new SqlConnection(Genius3ConnStr());
            BraleVioPuanConn = new SqlConnection(BraleVioPuanConnStr());
        }

        #region "BAGLANTI STRING METODLARI"
        /// <summary>
        /// Each of these helpers reads a named entry from the config's connectionStrings section.
        /// If the name is missing, the indexer yields null and reading .ConnectionString throws.
        /// </summary>
        private static string BraleVioPuanConnStr()
        {
            return ConfigurationManager.ConnectionStrings["BraleVioPuanConnectionString"].ConnectionString;
        }
        private static string Genius3ConnStr()
        {
            return ConfigurationManager.ConnectionStrings["Genius3ConnectionString"].ConnectionString;
        }
        /// <summary>
        /// Internal rather than private so that IsMikroV16 and IsMikroV17 can reparse the raw
        /// string on each access.
        /// </summary>
        internal static String MikroConnStr()
        {
            return ConfigurationManager.ConnectionStrings["MikroConnectionString"].ConnectionString;
        }
        /// <summary>
        /// Maps a company catalog to its system catalog by dropping the suffix. For example,
        /// "MikroDesktop_ABC" becomes "MikroDesktop" and "MikroDB_V16_ABC" becomes "MikroDB_V16";
        /// all other keys in the string are kept as they are.
        /// </summary>
        private static String MikroSysConnStr()
        {
            var csb = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["MikroConnectionString"].ConnectionString);
            if (csb.InitialCatalog.StartsWith("MikroDesktop_"))
            {
                csb.InitialCatalog = "MikroDesktop";
            }
            else if (csb.InitialCatalog.StartsWith("MikroDB_V16_"))
            {
                csb.InitialCatalog = "MikroDB_V16";
            }
            else
            {
                // Any other catalog name gives an empty string instead of throwing.
                return string.Empty;
            }
            return csb.ToString();
        }
        private static String MobilRaporConnStr()
        {
            return ConfigurationManager.ConnectionStrings["MobilRaporConnectionString"].ConnectionString;
        }
        private static String MukellefConnStr()
        {
            return ConfigurationManager.ConnectionStrings["MukellefConnectionString"].ConnectionString;
        }
        /// <summary>
        /// Appends a fixed suffix to the catalog, so "MikroDB_V16_ABC" becomes
        /// "MikroDB_V16_ABC_WORKDATA". The server and credentials are the same as for MikroConn.
        /// </summary>
        private static string MikroWorkDataConnStr()
        {
            var csb = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["MikroConnectionString"].ConnectionString);
            csb.InitialCatalog += "_WORKDATA";
            return csb.ToString();
        }
        /// <summary>
        /// Reparses the config string on every access, so nothing is cached. Both this property and
        /// IsMikroV17 are false when the catalog has neither prefix.
        /// </summary>
        public static bool IsMikroV16
        {
            get { return new SqlConnectionStringBuilder(MikroConnStr()).InitialCatalog.StartsWith("MikroDB_V16_"); }
        }
        public static bool IsMikroV17
        {
            get { return new SqlConnectionStringBuilder(MikroConnStr()).InitialCatalog.StartsWith("MikroDesktop_"); }
        }
        #endregion

        /// <summary>
        /// Returns the rate for a currency at a date by calling dbo.fn_KurBul on the system
        /// database. The result is 1 when the function gives NULL, when the scalar is null or
        /// DBNull, or when any step throws, because the exception is only logged.
        /// </summary>
        public static double AlternatifDovizKuru(byte dovizCinsi, DateTime sonTarih)
        {
            double sonuc = 1;
            try
            {
                // Unlike the MikroConn methods, this one opens and closes MikroSysConn itself, so
                // the connection must be closed when the method is entered.
                MikroSysConn.Open();
                SqlCommand cmd = new SqlCommand()
                {
                    Connection = MikroSysConn
                };

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@DovizCinsi", dovizCinsi);
                cmd.Parameters.AddWithValue("@SonTarih", sonTarih);
                // The calculation mode comes from app settings at each call (see
                // DovizHesaplamaSekli) and is passed to the SQL function as its third argument.
                cmd.Parameters.AddWithValue("@DovizHesaplamaSekli", DovizHesaplamaSekli());

                // ISNULL in SQL already turns a NULL rate into 1; the check after ExecuteScalar
                // covers the scalar itself being null or DBNull.
                cmd.CommandText = @"SELECT ISNULL(dbo.fn_KurBul(@SonTarih,@DovizCinsi,@DovizHesaplamaSekli),1)";
                object ret = cmd.ExecuteScalar();

                if (ret != null && ret != DBNull.Value)
                {
                    sonuc = Convert.ToDouble(ret);
                }
            }
            catch (Exception ex)
            {
                // A failure of Open is caught here as well, for example when MikroSysConnStr
                // produced an empty string.
                Util.WriteLog("Alternatif Döviz Kuru", ex.Message);
            }
            finally
            {
                // Runs on success and on failure alike.
                MikroSysConn.Close();
                MikroSysConn.Dispose();
                // A disposed SqlConnection cannot be reused, so a fresh object with the same
                // derived string is put back into the shared field for the next call. Code that
                // still holds the old reference keeps the disposed one.
                MikroSysConn = new SqlConnection(MikroSysConnStr()); // bir sonraki kur sorgusu için
            }
            return sonuc;
        }
        /// <summary>
        /// Reads the "DovizHesaplamaSekli" app setting as a byte and defaults to 2. A missing or
        /// empty value gives 2, "5" gives 5, and "abc" or "300" fails TryParse, which leaves 0 in
        /// ret, so ret is set back to 2.
        /// </summary>
        public static byte DovizHesaplamaSekli()
        {
            byte ret = 2;
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DovizHesaplamaSekli"]))
                if (!byte.TryParse(ConfigurationManager.AppSettings["DovizHesaplamaSekli"], out ret)) ret = 2;

            return ret;
        }
        /// <summary>
        /// Counts BARKOD_TANIMLARI rows whose bar_kodu equals the argument. Any count above zero
        /// means the barcode exists.
        /// </summary>
        public static bool BarkodTanimiMevcut(string barkod)
        {
            try
            {
                // This method and the other MikroConn queries never open the connection, so
                // MikroConn must already be open; otherwise ExecuteScalar throws and the catch
                // block handles it.
                SqlCommand cmd = new SqlCommand()
                {
                    Connection = MikroConn
                };

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Barkod", barkod);
                cmd.CommandText = @"SELECT COUNT(1) 
                                 FROM BARKOD_TANIMLARI 
                                 WHERE bar_kodu=@Barkod";
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
            catch (Exception ex)
            {
                Util.WriteLog("Barkod Mevcut",ex.Message);
                // On any error the failure is logged and the barcode is reported as existing, so a
                // failed check reads the same as "already defined".
                return true;
            }
        }
        /// <summary>
        /// Normalises the start date of a data pull. A future date is replaced by today at
        /// midnight. Otherwise, when VeriAlimiGunBasindan is true, the time is dropped, so 14:30 on
        /// a past day becomes 00:00 of that day; when it is false, the value is returned unchanged.
        /// </summary>
        public static DateTime BaslangicTarihiDuzenle(DateTime tarih)
        {
            if (tarih > DateTime.Now) return DateTime.Today;
            return VeriAlimiGunBasindan ? tarih.Date : tarih;
        }
        /// <summary>
        /// Reads cari_def_efatura_cinsi for one account code. It returns 0 when no row matches
        /// (ExecuteScalar gives null), when the column is NULL, or when the query throws, so a 0
        /// result does not tell these cases apart.
        /// </summary>
        public static byte CariEFaturaCinsiGetir(string cariKodu)
        {
            byte sonuc = 0;
            try
            {
                SqlCommand cmd = new SqlCommand()
                {
                    Connection = MikroConn
                };

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@CariKodu", cariKodu);
                cmd.CommandText = @"SELECT cari_def_efatura_cinsi 
                                 FROM CARI_HESAPLAR 
                                 WHERE cari_kod=@CariKodu";
                var ret = cmd.ExecuteScalar();
                // Convert.ToByte throws for a stored value outside 0–255; that exception is caught
                // below and also ends in 0.
                return ret == null || ret == DBNull.Value ? (byte)0 : Convert.ToByte(ret);
            }
            catch (Exception ex)
            {
                Util.WriteLog("Cari E-Fatura Cinsi", ex.Message);
            }
            return sonuc;
        }
        /// <summary>
        /// Computes the next sequence number for a document type and series as
        /// MAX(cha_evrakno_sira)+1 over CARI_HESAP_HAREKETLERI. A series with no rows gives 0+1 =
        /// 1, and a series whose highest number is 41 gives 42. Nothing is inserted or reserved
        /// here.
        /// </summary>
        public static int CariHareketiEvrakNoSiraAl(byte evrakTipi, string evrakNoSeri)
        {
            try
            {
                SqlCommand cmd = new SqlCommand()
                {
                    Connection = MikroConn
                };

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@EvrakTipi", evrakTipi);
                cmd.Parameters.AddWithValue("@EvrakNoSeri", evrakNoSeri);

                // NOLOCK lets the MAX read see rows that are not yet committed instead of waiting
                // on locks.
                cmd.CommandText = @"SELECT ISNULL(MAX(cha_evrakno_sira),0)+1  FROM CARI_HESAP_HAREKETLERI WITH (NOLOCK) 
                        WHERE (cha_evrak_tip=@EvrakTipi) AND (cha_evrakno_seri=@EvrakNoSeri)";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch(Exception ex)
            {
                Util.WriteLog("CHH Evrak No Sıra",ex.Message);
                // Unlike the existence checks, this method logs and then rethrows, so the caller
                // never receives a made-up number.
                throw;
            }
        }

        /// <summary>
        /// Inserts a new CARI_HESAPLAR row from the CariHesap values. Every column the object does
        /// not supply gets a fixed literal, and the creating and updating user is always 1.
        /// Exceptions go to the caller.
        /// </summary>
        public static void CariKartiEkle(CariHesap cariHesap)
        {
            try
            {
                // Reads the table's current identity value. A table whose identity is 1 but that
                // has no rows is treated as 0, and a table whose last identity is 57 gives 57. The
                // value is then incremented and bound as @KayitNo.
                SqlCommand cmd = new SqlCommand()
                {
                    Connection = MikroConn,
                    CommandText = @"SELECT ISNULL(CASE WHEN IDENT_CURRENT('CARI_HESAPLAR')=1 AND (SELECT COUNT(1) FROM CARI_HESAPLAR)=0 THEN 0 
                                      ELSE IDENT_CURRENT('CARI_HESAPLAR') END,0)"
                };
                int kayitNo = Convert.ToInt32(cmd.ExecuteScalar());

                string commandText = "";
                // The two statements share the same base column list and values. The V17 statement
                // adds nine columns after cari_special3. When the catalog matches neither version,
                // commandText stays empty and ExecuteNonQuery throws InvalidOperationException,
                // which reaches the caller.
                if (IsMikroV16)
                {
                    commandText = @"INSERT INTO CARI_HESAPLAR(cari_DBCno,cari_SpecRECno,cari_iptal,cari_fileid,cari_hidden,
                                                    cari_kilitli,cari_degisti,cari_checksum,cari_create_user,cari_create_date,
                                                    cari_lastup_user,cari_lastup_date,cari_special1,cari_special2,cari_special3,cari_kod,
                                                    cari_unvan1,cari_unvan2,cari_hareket_tipi,cari_baglanti_tipi,cari_stok_alim_cinsi,
                                                    cari_stok_satim_cinsi,cari_muh_kod,cari_muh_kod1,cari_muh_kod2,cari_doviz_cinsi,
                                                    cari_doviz_cinsi1,cari_doviz_cinsi2,cari_vade_fark_yuz,cari_vade_fark_yuz1,
                                                    cari_vade_fark_yuz2,cari_KurHesapSekli,cari_vdaire_adi,cari_vdaire_no,cari_sicil_no,
                                                    cari_VergiKimlikNo,cari_satis_fk,cari_odeme_cinsi,cari_odeme_gunu,cari_odemeplan_no,
                                                    cari_opsiyon_gun,cari_cariodemetercihi,cari_fatura_adres_no,cari_sevk_adres_no,
                                                    cari_banka_tcmb_kod1,cari_banka_tcmb_subekod1,cari_banka_tcmb_ilkod1,cari_banka_hesapno1,cari_banka_swiftkodu1,
                                                    cari_banka_tcmb_kod2,cari_banka_tcmb_subekod2,cari_banka_tcmb_ilkod2,cari_banka_hesapno2,cari_banka_swiftkodu2,
                                                    cari_banka_tcmb_kod3,cari_banka_tcmb_subekod3,cari_banka_tcmb_ilkod3,cari_banka_hesapno3,cari_banka_swiftkodu3,
                                                    cari_banka_tcmb_kod4,cari_banka_tcmb_subekod4,cari_banka_tcmb_ilkod4,cari_banka_hesapno4,cari_banka_swiftkodu4,
                                                    cari_banka_tcmb_kod5,cari_banka_tcmb_subekod5,cari_banka_tcmb_ilkod5,cari_banka_hesapno5,cari_banka_swiftkodu5,
                                                    cari_banka_tcmb_kod6,cari_banka_tcmb_subekod6,cari_banka_tcmb_ilkod6,cari_banka_hesapno6,cari_banka_swiftkodu6,
                                                    cari_banka_tcmb_kod7,cari_banka_tcmb_subekod7,cari_banka_tcmb_ilkod7,cari_banka_hesapno7,cari_banka_swiftkodu7,
                                                    cari_banka_tcmb_kod8,cari_banka_tcmb_subekod8,cari_banka_tcmb_ilkod8,cari_banka_hesapno8,cari_banka_swiftkodu8,
                                                    cari_banka_tcmb_kod9,cari_banka_tcmb_subekod9,cari_banka_tcmb_ilkod9,cari_banka_hesapno9,cari_banka_swiftkodu9,
                                                    cari_banka_tcmb_kod10,cari_banka_tcmb_subekod10,cari_banka_tcmb_ilkod10,cari_banka_hesapno10,cari_banka_swiftkodu10,
                                                    cari_EftHesapNum,cari_Ana_cari_kodu,cari_satis_isk_kod,cari_sektor_kodu,cari_bolge_kodu,
                                                    cari_grup_kodu,cari_temsilci_kodu,cari_muhartikeli,cari_firma_acik_kapal,cari_BUV_tabi_fl,
                                                    cari_cari_kilitli_flg,cari_etiket_bas_fl,cari_Detay_incele_flg,cari_efatura_fl,cari_POS_ongpesyuzde,
                                                    cari_POS_ongtaksayi,cari_POS_ongIskOran,cari_kaydagiristarihi,cari_KabEdFCekTutar,cari_hal_caritip,
                                                    cari_HalKomYuzdesi,cari_TeslimSuresi,cari_wwwadresi,cari_EMail,cari_CepTel,cari_VarsayilanGirisDepo,
                                                    cari_VarsayilanCikisDepo,cari_Portal_Enabled,cari_Portal_PW,cari_BagliOrtaklisa_Firma,
                                                    cari_kampanyakodu,cari_b_bakiye_degerlendirilmesin_fl,cari_a_bakiye_degerlendirilmesin_fl,
                                                    cari_b_irsbakiye_degerlendirilmesin_fl,cari_a_irsbakiye_degerlendirilmesin_fl,
                                                    cari_b_sipbakiye_degerlendirilmesin_fl,cari_a_sipbakiye_degerlendirilmesin_fl,cari_KrediRiskTakibiVar_flg,
                                                    cari_ufrs_fark_muh_kod,cari_ufrs_fark_muh_kod1,cari_ufrs_fark_muh_kod2,cari_odeme_sekli,
                                                    cari_TeminatMekAlacakMuhKodu,cari_TeminatMekAlacakMuhKodu1,cari_TeminatMekAlacakMuhKodu2,
                                                    cari_TeminatMekBorcMuhKodu,cari_TeminatMekBorcMuhKodu1,cari_TeminatMekBorcMuhKodu2,
                                                    cari_VerilenDepozitoTeminatMuhKodu,cari_VerilenDepozitoTeminatMuhKodu1,
                                                    cari_VerilenDepozitoTeminatMuhKodu2,cari_AlinanDepozitoTeminatMuhKodu,
                                                    cari_AlinanDepozitoTeminatMuhKodu1,cari_AlinanDepozitoTeminatMuhKodu2,
                                                    cari_def_efatura_cinsi,
                                                    cari_otv_tevkifatina_tabii_fl,cari_KEP_adresi,cari_efatura_baslangic_tarihi,cari_mutabakat_mail_adresi,
                                                    cari_mersis_no,cari_istasyon_cari_kodu,cari_gonderionayi_sms,cari_gonderionayi_email,cari_eirsaliye_fl,cari_eirsaliye_baslangic_tarihi) 

                            VALUES(0,0,0,31,0,0,0,0,@Ekleyen,GETDATE(),@Ekleyen,GETDATE(),N'',N'',N'',@CariKodu,@Unvan1,@Unvan2,0,0,0,0,
                                    N'',N'',N'',0,255,255,25,0,0,1,@VergiDairesi,@KimlikNo,N'',N'',@SatisFiyatListeSiraNo,0,0,0,0,0,1,1,N'',N'',
                                    N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',
                                    N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',1,N'',N'',N'',N'',N'',
                                    @TemsilciKodu,N'',0,0,0,0,0,0,0,0,0,'18991230',
                                    0,0,0,0,N'',@EMail,@CepTelefonu,0,0,0,N'',0,N'',0,0,0,0,0,0,0,N'',N'',N'',0,N'910',N'',N'',N'912',N'',N'',N'226',N'',N'',N'326',N'',N'',1,
                                    0,N'','18991231',N'',N'',N'',0,0,0,'18991231')";
                }
                else if (IsMikroV17)
                {
                    // The version value defaults to '17.03d' and is replaced by dep_VersionNo from
                    // the DEPOLAR row with the highest dep_no when that table has any rows. When
                    // editing, keep the VALUES list in the same positions as the column list,
                    // because every literal is matched to its column by order.
                    commandText = @"

                    DECLARE @MikroVersionNo nVARCHAR(10)='17.03d';
                    IF EXISTS(SELECT TOP 1 * FROM DEPOLAR) BEGIN
                      SELECT TOP 1 @MikroVersionNo=dep_VersionNo FROM DEPOLAR ORDER BY dep_no DESC;
                    END

                    INSERT INTO CARI_HESAPLAR(cari_DBCno,cari_SpecRECno,cari_iptal,cari_fileid,cari_hidden,
                                cari_kilitli,cari_degisti,cari_checksum,cari_create_user,cari_create_date,
                                cari_lastup_user,cari_lastup_date,cari_special1,cari_special2,cari_special3,
                        cari_MainProgramNo, cari_VersionNo, cari_MenuNo, cari_MikroSpecial1, cari_MikroSpecial2, cari_MikroSpecial3, 
                        cari_ExternalProgramType, cari_ExternalProgramId, cari_Hash,
                        cari_kod,
                                cari_unvan1,cari_unvan2,cari_hareket_tipi,cari_baglanti_tipi,cari_stok_alim_cinsi,
                                cari_stok_satim_cinsi,cari_muh_kod,cari_muh_kod1,cari_muh_kod2,cari_doviz_cinsi,
                                cari_doviz_cinsi1,cari_doviz_cinsi2,cari_vade_fark_yuz,cari_vade_fark_yuz1,
                                cari_vade_fark_yuz2,cari_KurHesapSekli,cari_vdaire_adi,cari_vdaire_no,cari_sicil_no,
                                cari_VergiKimlikNo,cari_satis_fk,cari_odeme_cinsi,cari_odeme_gunu,cari_odemeplan_no,
                                cari_opsiyon_gun,cari_cariodemetercihi,cari_fatura_adres_no,cari_sevk_adres_no,
                                cari_banka_tcmb_kod1,cari_banka_tcmb_subekod1,cari_banka_tcmb_ilkod1,cari_banka_hesapno1,cari_banka_swiftkodu1,
                                cari_banka_tcmb_kod2,cari_banka_tcmb_subekod2,cari_banka_tcmb_ilkod2,cari_banka_hesapno2,cari_banka_swiftkodu2,
                                cari_banka_tcmb_kod3,cari_banka_tcmb_subekod3,cari_banka_tcmb_ilkod3,cari_banka_hesapno3,cari_banka_swiftkodu3,
                                cari_banka_tcmb_kod4,cari_banka_tcmb_subekod4,cari_banka_tcmb_ilkod4,cari_banka_hesapno4,cari_banka_swiftkodu4,
                                cari_banka_tcmb_kod5,cari_banka_tcmb_subekod5,cari_banka_tcmb_ilkod5,cari_banka_hesapno5,cari_banka_swiftkodu5,
                                cari_banka_tcmb_kod6,cari_banka_tcmb_subekod6,cari_banka_tcmb_ilkod6,cari_banka_hesapno6,cari_banka_swiftkodu6,
                                cari_banka_tcmb_kod7,cari_banka_tcmb_subekod7,cari_banka_tcmb_ilkod7,cari_banka_hesapno7,cari_banka_swiftkodu7,
                                cari_banka_tcmb_kod8,cari_banka_tcmb_subekod8,cari_banka_tcmb_ilkod8,cari_banka_hesapno8,cari_banka_swiftkodu8,
                                cari_banka_tcmb_kod9,cari_banka_tcmb_subekod9,cari_banka_tcmb_ilkod9,cari_banka_hesapno9,cari_banka_swiftkodu9,
                                cari_banka_tcmb_kod10,cari_banka_tcmb_subekod10,cari_banka_tcmb_ilkod10,cari_banka_hesapno10,cari_banka_swiftkodu10,
                                cari_EftHesapNum,cari_Ana_cari_kodu,cari_satis_isk_kod,cari_sektor_kodu,cari_bolge_kodu,
                                cari_grup_kodu,cari_temsilci_kodu,cari_muhartikeli,cari_firma_acik_kapal,cari_BUV_tabi_fl,
                                cari_cari_kilitli_flg,cari_etiket_bas_fl,cari_Detay_incele_flg,cari_efatura_fl,cari_POS_ongpesyuzde,
                                cari_POS_ongtaksayi,cari_POS_ongIskOran,cari_kaydagiristarihi,cari_KabEdFCekTutar,cari_hal_caritip,
                                cari_HalKomYuzdesi,cari_TeslimSuresi,cari_wwwadresi,cari_EMail,cari_CepTel,cari_VarsayilanGirisDepo,
                                cari_VarsayilanCikisDepo,cari_Portal_Enabled,cari_Portal_PW,cari_BagliOrtaklisa_Firma,
                                cari_kampanyakodu,cari_b_bakiye_degerlendirilmesin_fl,cari_a_bakiye_degerlendirilmesin_fl,
                                cari_b_irsbakiye_degerlendirilmesin_fl,cari_a_irsbakiye_degerlendirilmesin_fl,
                                cari_b_sipbakiye_degerlendirilmesin_fl,cari_a_sipbakiye_degerlendirilmesin_fl,cari_KrediRiskTakibiVar_flg,
                                cari_ufrs_fark_muh_kod,cari_ufrs_fark_muh_kod1,cari_ufrs_fark_muh_kod2,cari_odeme_sekli,
                                cari_TeminatMekAlacakMuhKodu,cari_TeminatMekAlacakMuhKodu1,cari_TeminatMekAlacakMuhKodu2,
                                cari_TeminatMekBorcMuhKodu,cari_TeminatMekBorcMuhKodu1,cari_TeminatMekBorcMuhKodu2,
                                cari_VerilenDepozitoTeminatMuhKodu,cari_VerilenDepozitoTeminatMuhKodu1,
                                cari_VerilenDepozitoTeminatMuhKodu2,cari_AlinanDepozitoTeminatMuhKodu,
                                cari_AlinanDepozitoTeminatMuhKodu1,cari_AlinanDepozitoTeminatMuhKodu2,
                                cari_def_efatura_cinsi,
                                cari_otv_tevkifatina_tabii_fl,cari_KEP_adresi,cari_efatura_baslangic_tarihi,cari_mutabakat_mail_adresi,
                                cari_mersis_no,cari_istasyon_cari_kodu,cari_gonderionayi_sms,cari_gonderionayi_email,cari_eirsaliye_fl,cari_eirsaliye_baslangic_tarihi) 

                            VALUES(0,0,0,31,0,0,0,0,@Ekleyen,GETDATE(),@Ekleyen,GETDATE(),N'',N'',N'',
                            1 /*cari_MainProgramNo*/, @MikroVersionNo, '41110', '' /*cari_MikroSpecial1*/, '' /*cari_MikroSpecial2*/, '' /*cari_MikroSpecial3*/, 
                            0 /*cari_ExternalProgramType*/, '' /*cari_ExternalProgramId*/, 0 /*cari_Hash*/,
                                @CariKodu,@Unvan1,@Unvan2,0,0,0,0,
                                    N'',N'',N'',0,255,255,25,0,0,1,@VergiDairesi,@KimlikNo,N'',N'',@SatisFiyatListeSiraNo,0,0,0,0,0,1,1,N'',N'',
                                    N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',
                                    N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',N'',1,N'',N'',N'',N'',N'',
                                    @TemsilciKodu,N'',0,0,0,0,0,0,0,0,0,'18991230',
                                    0,0,0,0,N'',@EMail,@CepTelefonu,0,0,0,N'',0,N'',0,0,0,0,0,0,0,N'',N'',N'',0,N'910',N'',N'',N'912',N'',N'',N'226',N'',N'',N'326',N'',N'',1,
                                    0,N'','18991231',N'',N'',N'',0,0,0,'18991231')";
                }


                // The same command object is reused after the identity query, so its parameters
                // are cleared before this statement's parameters are bound.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@KayitNo", ++kayitNo);
                // The creating and last-updating user is fixed at 1, and both timestamps come from
                // the server's GETDATE().
                cmd.Parameters.AddWithValue("@Ekleyen", 1);
                cmd.Parameters.AddWithValue("@CariKodu", cariHesap.CariKodu);
                cmd.Parameters.AddWithValue("@Unvan1", cariHesap.Unvan1);
                cmd.Parameters.AddWithValue("@Unvan2", cariHesap.Unvan2);
                cmd.Parameters.AddWithValue("@VergiDairesi", cariHesap.VergiDairesi);
                cmd.Parameters.AddWithValue("@KimlikNo", cariHesap.KimlikNo);
                cmd.Parameters.AddWithValue("@SatisFiyatListeSiraNo", cariHesap.SatisFiyatListeSiraNo);
                cmd.Parameters.AddWithValue("@EMail", cariHesap.EMail);
                cmd.Parameters.AddWithValue("@CepTelefonu", cariHesap.CepTelefonu);
                cmd.Parameters.AddWithValue("@TemsilciKodu", cariHesap.TemsilciKodu); 
                cmd.CommandText = commandText;
                // A duplicate cari_kod is not checked here; call CariKartiMevcut first if that
                // matters.
                cmd.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Updates only the titles, tax office and number, price list, e-mail and mobile phone
        /// columns and stamps user 1 with GETDATE(). cari_temsilci_kodu, which is set on insert, is
        /// not changed here. An unknown code updates zero rows without error.
        /// </summary>
        public static void CariKartiGuncelle(CariHesap cariHesap)
        {
            try
            {
                SqlCommand cmd = new SqlCommand()
                {
                    Connection = MikroConn
                };
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@CariKodu", cariHesap.CariKodu);
                cmd.Parameters.AddWithValue("@Guncelleyen", 1);
                cmd.Parameters.AddWithValue("@Unvan1", cariHesap.Unvan1);
                cmd.Parameters.AddWithValue("@Unvan2", cariHesap.Unvan2);
                cmd.Parameters.AddWithValue("@VergiDairesi", cariHesap.VergiDairesi);
                cmd.Parameters.AddWithValue("@KimlikNo", cariHesap.KimlikNo);
                cmd.Parameters.AddWithValue("@SatisFiyatListeSiraNo", cariHesap.SatisFiyatListeSiraNo);
                cmd.Parameters.AddWithValue("@EMail", cariHesap.EMail);
                cmd.Parameters.AddWithValue("@CepTelefonu", cariHesap.CepTelefonu);
                cmd.CommandText =
                    @"UPDATE CARI_HESAPLAR 
                                 SET cari_lastup_user=@Guncelleyen,cari_lastup_date=GETDATE(),
                                     cari_unvan1=@Unvan1,cari_unvan2=@Unvan2,
                                     cari_vdaire_adi=@VergiDairesi,cari_vdaire_no=@KimlikNo,
                                     cari_satis_fk=@SatisFiyatListeSiraNo,cari_EMail=@EMail,
                                     cari_CepTel=@CepTelefonu 
                                 WHERE cari_kod=@CariKodu";

                cmd.ExecuteNonQuery();
            }
            catch 
            {
                throw;
            }
        }
        /// <summary>
        /// Reports whether any CARI_HESAPLAR row has this cari_kod. The lookup reads with NOLOCK,
        /// so an uncommitted insert also counts.
        /// </summary>
        public static bool CariKartiMevcut(string cariKodu)
        {
            try
            {
                SqlCommand cmd = new SqlCommand()
                {
                    Connection = MikroConn
                };

                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@CariKodu", cariKodu);
                cmd.CommandText =
                    @"SELECT COUNT(1) 
                                 FROM CARI_HESAPLAR With (NOLOCK) 
                                 WHERE cari_kod=@CariKodu";
                cmd.ExecuteNonQuery();
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
            catch (Exception ex)
            {
                Util.WriteLog("Cari Mevcut", ex.Message);
                // As with BarkodTanimiMevcut, a failed query is logged and treated as "exists".
                return true;
            }
        }
        /// <summary>
        /// Returns the staff rows changed strictly after baslangicTarihi, each joined with its
        /// CARI_PERSONEL_TANIMLARI_USER row. Staff without a matching user row are left out by the
        /// inner join. There is no try/catch, so errors reach the caller.
        /// </summary>
        public static DataTable CariPersonelleriAlWithUser(DateTime baslangicTarihi)
        {
            SqlCommand cmd = new SqlCommand()
            {
                Connection = MikroConn
            };
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@BaslangicTarihi", baslangicTarihi);
            // COALESCE makes a missing password an empty string and a missing admin flag 0. The
            // columns are renamed to the names that readers of the DataTable expect.
            cmd.CommandText = @"SELECT cari_per_kod CariPersonelKodu,
                                cari_per_adi CariPersonelAdi,
                                cari_per_soyadi CariPersonelSoyadi,
                                cari_per_tip CariPersonelTipi,
                                COALESCE(PersonelSifresi,'') CariPersonelSifresi,
                                COALESCE(AdminKullanici,0) IsAdmin,
                                cari_per_lastup_date SonGuncellemeTarihi 
                            FROM CARI_PERSONEL_TANIMLARI INNER JOIN CARI_PERSONEL_TANIMLARI_USER ON cari_per_Guid=Record_uid 
                            WHERE cari_per_lastup_date>@BaslangicTarihi";
            // SqlDataAdapter.Fill opens MikroConn if it is closed and closes it again afterwards,
            // so this query works whether or not the connection is already open.
            SqlDataAdapter adap = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            adap.Fill(dt);
            return dt;
        }
    }
}
