/*
 * Holds one parsed terminal reply as strings, with HasError, ErrorCode and ErrorMessage used in
 * place of the fields when a request fails. The example and tests strip trailing NUL characters
 * from several string fields before using them, so values such as Amount and CardNumber can arrive
 * NUL-padded.
 */
namespace PcPosClassLibrary
{
    /// <summary>
    /// The fields of a terminal's reply, or the error that stands in its place.
    /// </summary>
    public class RecievedData
    {
        public string RequestCode { get; set; }
        public string TransactionStatus { get; set; }
        public string Amount { get; set; }
        public string CardNumber { get; set; }
        public string SequenceNumber { get; set; }
        public string Date { get; set; }
        public string ReferenceNumber { get; set; }
        public string TerminalCode { get; set; }
        public string MerchantCode { get; set; }
        /// <summary>
        /// The twelve Report properties hold the succeeded, failed and total values of the
        /// purchase, bill, balance and eVoucher sections, in that order, as Report and SyncReport
        /// fill them.
        /// </summary>
        public string ReportPurchaseSucc { get; set; }
        public string ReportPurchaseUnSucc { get; set; }
        public string ReportPurchaseTotal { get; set; }
        public string ReportBillSucc { get; set; }
        public string ReportBillUnSucc { get; set; }
        public string ReportBillTotal { get; set; }
        public string ReportBalanceSucc { get; set; }
        public string ReportBalanceUnSucc { get; set; }
        public string ReportBalanceTotal { get; set; }
        public string ReportEVoucherSucc { get; set; }
        public string ReportEVoucherUnSucc { get; set; }
        public string ReportEVoucherTotal { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Callers check this first; the tests read ErrorCode values such as 51, 121 and 131 from
        /// it.
        /// </summary>
        public bool HasError { get; set; }
        public int ErrorCode { get; set; }
    }
}
