/*
 * Numbers the error cases a reply can carry. errorTypes covers faults of the reply header, and
 * errorTypes2 covers the transaction status inside the payload. The tests also read ErrorCode
 * values 4, 131 and 132, and none of the members here has those values.
 */
namespace PcPosClassLibrary
{
    /// <summary>
    /// Header errors of a reply, as setError takes them.
    /// </summary>
    public enum errorTypes
    {
        Payload = 1,
        Mac = 2,
        Other = 3
    }

    /// <summary>
    /// Transaction statuses of a reply. Each value is the three-digit status that
    /// handleTransactionStatus matches it from, and the case of setErrorTransactionStatus.
    /// </summary>
    public enum errorTypes2
    {
        /// <summary>
        /// Each value is the status read as a number. For example, a reply status "051" corresponds
        /// to InsufficientFunds (51), and the tests see it as ErrorCode 51. Statuses "002" and
        /// "025" surface as the already-reversed and record-not-found messages.
        /// </summary>
        AlreadyReversed = 2,
        InvalidMerchant = 3,
        SystemBusy = 9,
        TransactionInvalid = 12,
        IncorrectAmount = 13,
        InvalidCardNumber = 14,
        ReenterTransaction = 19,
        RecordNotFound = 25,
        InvalidRequiredData = 30,
        InvalidAquirer = 31,
        /// <summary>
        /// Two cases that share a meaning but have different status numbers carry the number as a
        /// suffix, as ExpiredCard33 and ExpiredCard54 or RestrictedCard36 and RestrictedCard62 do,
        /// because enum member names must be unique.
        /// </summary>
        ExpiredCard33 = 33,
        NotApproval = 34,
        RestrictedCard36 = 36,
        ExceededPinRetry = 38,
        UnrecognizedAccountInfo = 39,
        LostCard = 41,
        StolenCard = 43,
        InsufficientFunds = 51,
        ExpiredCard54 = 54,
        IncorrectPIN = 55,
        NoCardRecord = 56,
        ServiceNotAllowedOnCard = 57,
        CardNotAllowedOnTerminal = 58,
        WithdrawalAmount = 61,
        RestrictedCard62 = 62,
        RestrictedWithdrawalNo = 65,
        InactiveAccount = 66,
        CaptureCard = 67,
        ReceivedTooLate = 68,
        ExceededPasswordRetry = 75,
        IncorrectInterchangeAmount = 76,
        InvalidWorkingDay = 77,
        InactiveCard = 78,
        UndefinedAccount = 79,
        InternalError = 80,
        NoResponse = 84,
        CutoffInProgress = 90,
        TimeOut = 91,
        InvalidCardIssuer = 92,
        IncompleteTransaction = 93,
        DuplicateMessage = 94,
        IncorrectOldPIN = 95,
        AllChargeSold = 97,
        ChargeNotAvailable = 98,
        IncorrectBillPaymentID = 99,
        /// <summary>
        /// From here to 130 the statuses are three digits. The test terminal sends 121 for a wrong
        /// terminal password, 123 for a bill payment id of five digits or fewer, and 125 for an
        /// unknown voucher operator.
        /// </summary>
        InvalidTransactionAmountTE = 120,
        InvalidTerminalPasswordTE = 121,
        InvalidBillIDTE = 122,
        InvalidPaymentIDTE = 123,
        InsufficientTransactionDataTE = 124,
        InvalideVoucherCodeTE = 125,
        TransactionNotFoundTE = 126,
        CardReaderOrGetPinTimeoutTE = 127,
        TransactionCancelByUserTE = 128,
        OtherErrorTE = 129,
        NoPrintPaperAvailable = 130,
        /// <summary>
        /// This is the only member above 130.
        /// </summary>
        CancelByPos = 999
    }
}
