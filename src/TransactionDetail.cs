/*
 * One transaction line in the shape AddWorkDataTransactionDetail writes. Barcode and stock code
 * start as empty strings rather than null. A line left with an empty stock code is later filled by
 * RepairWorkDataStockCodes from the barcode.
 */
using System;
namespace NormeNo
{
    public class TransactionDetail
    {
        private Int32 rowNumber;
        private string barcode = String.Empty;
        private string stockCode = String.Empty;
        private double quantity;
        private double total;
        /// <summary>
        /// Must keep at least six entries, since the insert reads Discounts[0] to [5]. The
        /// constructor supplies exactly six zeros.
        /// </summary>
        private double[] discounts;
        private byte taxPntr;
        private double tax;
        /// <summary>
        /// Any nonzero value marks the line cancelled when it is written to work data.
        /// </summary>
        private byte cancelStatus;
        private string unit1 = String.Empty;

        public TransactionDetail()
        {
            discounts = new double[6];
            discounts.Initialize();
        }

        public Int32 RowNumber
        {
            get { return rowNumber; }
            set { rowNumber = value; }
        }

        public string Barcode
        {
            get { return barcode; }
            set { barcode = value; }
        }

        public string StockCode
        {
            get { return stockCode; }
            set { stockCode = value; }
        }

        public double Quantity
        {
            get { return quantity; }
            set { quantity = value; }
        }

        public double Total
        {
            get { return total; }
            set { total = value; }
        }

        public double[] Discounts
        {
            get { return discounts; }
            set { discounts = value; }
        }

        public byte TaxPntr
        {
            get { return taxPntr; }
            set { taxPntr = value; }
        }

        public double Tax
        {
            get { return tax; }
            set { tax = value; }
        }

        public byte CancelStatus
        {
            get { return cancelStatus; }
            set { cancelStatus = value; }
        }
    }
}
