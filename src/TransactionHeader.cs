/*
 * Carries one POS transaction header together with its lines, as the work-data inserts read it.
 * The three arrays have fixed lengths the header insert depends on: 11 tax bases, 10 taxes and 50
 * payments, all starting at zero. SqlHelper treats TransactionType 3 differently from every other
 * value. IsCanceled marks every line cancelled when the lines are written.
 */
using System;
using System.Collections.Generic;
namespace NormeNo
{
    public class TransactionHeader
    {
        private Int32 depotNo;
        /// <summary>
        /// Int16 matches the SMALLINT po_PosNo column, as CashierNo does po_KasiyerNo.
        /// </summary>
        private Int16 posNo;
        private Int32 documentNo;
        private Int16 cashierNo;
        private byte transactionType;
        /// <summary>
        /// Both dates start at a fixed value rather than default(DateTime), which lies before the
        /// earliest value a SQL DATETIME column accepts. An unset date is written as this value.
        /// </summary>
        private DateTime transactionBeginDate = new DateTime(1899, 12, 30);
        private DateTime transactionEndDate = new DateTime(1899, 12, 30);
        private string currentCode = String.Empty;
        private bool isCanceled;
        private Int32 zNo;
        private double documentTotal;
        private double roundingTotal;
        private Int32 paymentPlan;
        /// <summary>
        /// Starts empty and non-null. AddWorkDataTransactionDetail takes each line as its own
        /// argument and does not read this list.
        /// </summary>
        private List<TransactionDetail> transactionDetails = new List<TransactionDetail>();
        private double[] taxBases = new double[11];
        private double[] taxes = new double[10];
        private double[] payments = new double[50];

        public TransactionHeader()
        {
            // The sizes 11, 10 and 50 must stay in step with the loops and WorkDataColumns counts
            // in AddWorkDataTransactionHeader; a shorter array makes that insert throw.
            taxBases = new double[11];
            taxBases.Initialize();

            taxes = new double[10];
            taxes.Initialize();

            payments = new double[50];
            payments.Initialize();
        }

        public Int32 DepotNo
        {
            get { return depotNo; }
            set { depotNo = value; }
        }

        public Int16 PosNo
        {
            get { return posNo; }
            set { posNo = value; }
        }

        public Int32 DocumentNo
        {
            get { return documentNo; }
            set { documentNo = value; }
        }

        public Int16 CashierNo
        {
            get { return cashierNo; }
            set { cashierNo = value; }
        }

        public byte TransactionType
        {
            get { return transactionType; }
            set { transactionType = value; }
        }

        public bool IsCanceled
        {
            get { return isCanceled; }
            set { isCanceled = value; }
        }

        public Int32 ZNo
        {
            get { return zNo; }
            set { zNo = value; }
        }

        public DateTime TransactionBeginDate
        {
            get { return transactionBeginDate; }
            set { transactionBeginDate = value; }
        }

        public DateTime TransactionEndDate
        {
            get { return transactionEndDate; }
            set { transactionEndDate = value; }
        }

        public double DocumentTotal
        {
            get { return documentTotal; }
            set { documentTotal = value; }
        }

        public string CurrentCode
        {
            get { return currentCode; }
            set { currentCode = value; }
        }

        public double RoundingTotal
        {
            get { return roundingTotal; }
            set { roundingTotal = value; }
        }

        public Int32 PaymentPlan
        {
            get { return paymentPlan; }
            set { paymentPlan = value; }
        }

        /// <summary>
        /// The setters accept arrays of any length, so any replacement must keep those sizes.
        /// </summary>
        public double[] TaxBases
        {
            get { return taxBases; }
            set { taxBases = value; }
        }

        public double[] Taxes
        {
            get { return taxes; }
            set { taxes = value; }
        }

        public double[] Payments
        {
            get { return payments; }
            set { payments = value; }
        }

        public List<TransactionDetail> TransactionDetails
        {
            get { return transactionDetails; }
            set { transactionDetails = value; }
        }
    }
}
