using System;
using System.Data.SqlClient;

namespace NormeNo
{
    public static partial class SqlHelper
    {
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


        public static double GetAlternativeExchangeRate(byte currency, DateTime date)
        {
            double result = 1.0;
            try
            {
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
            catch
            {
                // ignored
            }
            finally
            {
                MikroSysConn.Close();
                MikroSysConn.Dispose();
            }

            return result;
        }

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

        public static void RepairWorkDataStockCodes(string transactionDetailTableName)
        {
            try
            {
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

        private static string EscapeIdentifier(string name) => name == null ? null : name.Replace("]", "]]");
    }
}
