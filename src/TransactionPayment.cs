/*
 * Holds one payment line as settable properties: its own and its header's ids, line number,
 * status, payment type fields, payment and currency totals, installment count and text fields. It
 * has no logic.
 */
namespace NormeNo
{
    public class TransactionPayment
    {
        public long ID { get; set; }
        public long TransactionHeaderID { get; set; }
        public int LineNumber { get; set; }
        public byte Status { get; set; }
        public long PaymentTypeID { get; set; }
        public int PaymentTypeDetail { get; set; }
        public byte PaymentType { get; set; }
        public double PaymentTotal { get; set; }
        public double CurrencyTotal { get; set; }
        public byte KeyUsed { get; set; }
        public int InstallmentCount { get; set; }
        public string CustomText { get; set; }
        public string SerialNo { get; set; }
    }
}
