/*
 * Holds one sale line as settable properties and can replace its department-VAT and unit ids with
 * ids looked up in GENIUS3 tables over an open SqlConnection. Both lookups go through one helper
 * that runs a scalar query with the number as @Num. An id is assigned only when a non-null value
 * comes back, so otherwise the earlier value stays.
 */
using System;
using System.Data.SqlClient;

namespace NormeNo
{
    public class TransactionSale
    {
        public long ID { get; set; }
        public long TransactionHeaderID { get; set; }
        public int LineNumber { get; set; }
        public byte Status { get; set; }
        public long SellerID { get; set; }
        public long DepartmentVatID { get; set; }
        public double VatPercent { get; set; }
        public double Amount { get; set; }
        public long UnitID { get; set; }
        public double UnitPrice { get; set; }
        public double OrgUnitPrice { get; set; }
        public double CurrencyUnitPrice { get; set; }
        public double TotalPrice { get; set; }
        public double VatTotal { get; set; }
        public double DiscountTotal { get; set; }
        public double CampaignDiscount { get; set; }
        public byte SaleType { get; set; }
        public long PriceChangeReasonID { get; set; }
        public string Barcode { get; set; }
        public string Code { get; set; }
        public bool PriceChanged { get; set; }
        public bool KeyUsed { get; set; }
        public bool StockCodeUsed { get; set; }
        public string CustomText { get; set; }
        public long ReturnReasonID { get; set; }

        /// <summary>
        /// Genius3 departman-KDV tanımında bu numara varsa ID'sini alır; yoksa eşleştirmeden gelen değer kalır.
        /// </summary>
        public void AssignDepartmentVatID(SqlConnection conn, short vatNo)
        {
            object id = IdAl(conn, "SELECT TOP 1 ID FROM GENIUS3.DEPARTMENT_VAT WHERE NUM=@Num", vatNo);
            // ExecuteScalar gives null when no row matches and DBNull when the ID column is null;
            // either case leaves DepartmentVatID as it was.
            if (id != null && id != DBNull.Value)
                DepartmentVatID = Convert.ToInt64(id);
        }

        /// <summary>
        /// Genius3 birim tanımında bu numara varsa ID'sini alır; yoksa eşleştirmeden gelen değer kalır.
        /// </summary>
        public void AssignUnitID(SqlConnection conn, int unitNo)
        {
            object id = IdAl(conn, "SELECT TOP 1 ID FROM GENIUS3.UNIT WHERE NUM=@Num", unitNo);
            if (id != null && id != DBNull.Value)
                UnitID = Convert.ToInt64(id);
        }

        private static object IdAl(SqlConnection conn, string commandText, object num)
        {
            SqlCommand cmd = new SqlCommand { Connection = conn, CommandText = commandText };
            cmd.Parameters.AddWithValue("@Num", num);
            return cmd.ExecuteScalar();
        }
    }
}
