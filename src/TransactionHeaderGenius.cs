/*
 * Carries one transaction header as settable properties: ids, number, begin and end times, type
 * and status bytes, text codes, double totals and a closure id. One method sets both times and the
 * closure id in a single call.
 */
using System;

namespace NormeNo
{
    public class TransactionHeaderGenius
    {
        public long StoreID { get; set; }
        public long PosID { get; set; }
        public int Num { get; set; }
        public DateTime TransDate { get; set; }
        public DateTime TransEndDate { get; set; }
        public long UserID { get; set; }
        public byte PType { get; set; }
        public byte Status { get; set; }
        public string DocumentNo { get; set; }
        public string CustomerCode { get; set; }
        public double GrossTotal { get; set; }
        public double GrossVatTotal { get; set; }
        public double DiscountOnTotal { get; set; }
        public double DiscountOnLines { get; set; }
        public double RoundingTotal { get; set; }
        public double TaxFreeRefundTotal { get; set; }
        public string CustomText { get; set; }
        public long ClosureID { get; set; }

        public void AssignTransBeginEndDates(DateTime transDate, long closureId, int seconds)
        {
            TransDate = transDate;
            // The end time is the start plus the given seconds: a start of 10:00:00 with 90 gives
            // 10:01:30, and a negative count puts it before the start.
            TransEndDate = transDate.AddSeconds(seconds);
            ClosureID = closureId;
        }
    }
}
