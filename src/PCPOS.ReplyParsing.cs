/*
 * Turns a raw reply frame from the terminal into a RecievedData result. It first checks that the
 * last 20 bytes equal the SHA-1 digest of every byte before them, then walks the body that starts
 * at offset 16. Fields are either fixed-width or variable-width runs ended by the 0x1C separator.
 * Each field is copied into a buffer of fixed size and decoded with the class's encoding field.
 * Both parsers start from a result marked as an error and clear that mark only when the read
 * position passes the start of the digest trailer at one of several allowed stopping points, so a
 * reply may end after the date, the reference, terminal or merchant code, or any report group.
 * parsResponseReport reads the same layout but adds a balance group before the e-voucher group,
 * and setError builds failure results from an errorTypes value.
 */
using System;


using System.Text;



using System.Windows.Forms;




using System.Security.Cryptography;



namespace PcPosClassLibrary

{
    public partial class PCPOS : IDisposable

    {

        /// <summary>
        /// Parses a transaction reply. It returns the failure result when the digest differs, when
        /// the frame is 36 bytes or shorter, when a separator is missing, when a field is longer
        /// than its buffer, or when the data ends before the date. It returns a success result only
        /// at one of seven exits, which come after the date, the reference, the terminal code, the
        /// merchant code or one of the three report groups.
        /// </summary>
        private RecievedData parsResponse(byte[] data)

        {

            {

                #region Error Message

                // The result begins as a failure so that every early return can hand back rc
                // unchanged. Only the success blocks overwrite ErrorMessage and HasError.
                RecievedData rc = new RecievedData();

                // This default message stays on every failure that this method returns; callers
                // see no detail about which check failed.
                rc.ErrorMessage = "خطا در دریافت اطلاعات";

                rc.HasError = true;

                #endregion

                {

                    ////chek payload MAC

                    #region Check MAC Code

                    var sha1 = new SHA1CryptoServiceProvider();



                    // Hashes every byte except the last 20. For a 60-byte reply that covers bytes
                    // 0 to 39, and bytes 40 to 59 must hold this SHA-1 digest. The frame therefore
                    // has to be at least 20 bytes long before this call.
                    byte[] arrHashedDataComp = sha1.ComputeHash(data, 0,

                        data.Length - 20);

                    // The hasher is needed for this single digest only, so it is released before
                    // the comparison starts.
                    sha1.Dispose();

                    // The trailer is copied into its own 20-byte array so that both digests can be
                    // compared byte by byte with the same index.
                    byte[] arrHashedDataRead = new byte[20];

                    System.Buffer.BlockCopy(data, data.Length - 20,

                        arrHashedDataRead, 0, 20);

                    // The first differing byte ends parsing with the failure result. No field is
                    // read from a reply whose trailer does not match.
                    for (int i = 0; i < 20; i++)

                    {

                        if (arrHashedDataComp[i] != arrHashedDataRead[i])

                        {

                            return rc;

                        }

                    }



                    // 36 is the 16-byte prefix plus the 20-byte trailer, so at least one body byte
                    // must lie between them. A reply of exactly 36 bytes takes the else branch and
                    // fails.
                    if (data.Length > 36)

                    {

                        //////parsing data

                        #region parsing data

                        int str_pointer = 16;

                        // Parsing starts at offset 16. The value data_length - 20 is where the
                        // trailer begins, and every bound check below compares the read position
                        // with it.
                        int data_length = data.Length;

                        byte[] arrRequestCode = new byte[4];

                        // The request code is a fixed 4-byte field at offsets 16 to 19, with no
                        // separator after it. The length test above guarantees these offsets
                        // exist.
                        System.Buffer.BlockCopy(data, str_pointer, arrRequestCode, 0, 4);

                        str_pointer += 4;

                        // If the position has already passed the trailer start, the mandatory
                        // fields cannot all be present. This check and the similar ones before the
                        // date return the failure result, not a partial success.
                        if (str_pointer > data_length - 20)

                        {

                            return rc;

                        }

                        // The transaction status is a fixed 3 bytes at offsets 20 to 22, directly
                        // after the request code.
                        byte[] arrTransactionStatus = new byte[3];

                        System.Buffer.BlockCopy(data, str_pointer, arrTransactionStatus, 0, 3);

                        str_pointer += 3;

                        if (str_pointer > data_length - 20)

                        {

                            return rc;

                        }

                        // Offset 23 must hold the 0x1C separator. The post-increment moves past
                        // that byte, and a mismatch returns at once.
                        if (data[str_pointer++] != 0X1C)

                        {

                            return rc;

                        }

                        if (str_pointer > data_length - 20)

                        {

                            return rc;

                        }

                        // The amount has a variable width and is copied until the next 0x1C. A run
                        // of more than 12 bytes fails before the buffer can overflow. A shorter
                        // run leaves zero bytes at the end, and these are decoded along with the
                        // digits.
                        byte[] arrAmount = new byte[12];

                        int i2 = 0;

                        // The amount and card loops stop only on a separator. Unlike the later
                        // fields, they do not also stop at the trailer start.
                        while (data[str_pointer] != 0X1C)

                        {

                            if (i2 >= 12)

                            {

                                return rc;

                            }

                            arrAmount[i2++] = data[str_pointer++];

                        }

                        // Steps past the separator that ended the amount, so the next field begins
                        // at its first byte.
                        ++str_pointer;

                        if (str_pointer > data_length - 20)

                        {

                            return rc;

                        }

                        // The card number follows the same rule as the amount, with up to 19 bytes
                        // before its separator.
                        byte[] arrCardNumber = new byte[19];

                        i2 = 0;

                        while (data[str_pointer] != 0X1C)

                        {

                            if (i2 >= 19)

                            {

                                return rc;

                            }

                            arrCardNumber[i2++] = data[str_pointer++];

                        }

                        {

                            // Masks the middle digits in place before decoding: indices from i2 -
                            // 5 down to 6 become '*'. For a 16-digit number j2 starts at 11, so
                            // indices 6 to 11 are masked and the first six and last four digits
                            // stay. A number of 10 digits or fewer is left as read.
                            int j2 = i2 - 5;

                            while (j2 > 5)

                            {

                                arrCardNumber[j2] = Convert.ToByte('*');

                                --j2;

                            }

                        }

                        // Steps past the separator after the card number.
                        ++str_pointer;

                        if (str_pointer > data_length - 20)

                        {

                            return rc;

                        }

                        // The sequence number is optional. If a 0x1C comes at once, the field is
                        // empty and the buffer keeps its zero bytes. Otherwise exactly 4 bytes are
                        // copied with no scan for a separator.
                        byte[] arrSequenceNumber = new byte[4];

                        if (data[str_pointer] != 0X1C)

                        {

                            System.Buffer.BlockCopy(data, str_pointer, arrSequenceNumber, 0, 4);

                            str_pointer += 4;

                        }

                        // Moves past the separator that follows the sequence number, whether the
                        // field was empty or held 4 bytes.
                        ++str_pointer;

                        if (str_pointer > data_length - 20)

                        {

                            return rc;

                        }

                        // From the date onward, each loop also stops at the trailer start. The
                        // last field that is present may therefore end without a separator, and
                        // the reply may stop after any of these fields.
                        byte[] arrDate = new byte[10];

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 10)

                            {

                                return rc;

                            }

                            arrDate[i2++] = data[str_pointer++];

                        }

                        // When the date runs right up to the trailer start, this increment puts
                        // the position one byte past it, so the check below takes the success
                        // exit. In a 60-byte reply whose date ends at offset 40, the position
                        // becomes 41, which is greater than 40.
                        ++str_pointer;

                        if (str_pointer > data_length - 20)

                        {

                            // First success exit: only the fields up to the date are set. The
                            // reference, codes and report values keep whatever a new RecievedData
                            // holds.
                            rc.RequestCode = encoding.GetString(arrRequestCode);

                            rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                            rc.Amount = encoding.GetString(arrAmount);

                            rc.CardNumber = encoding.GetString(arrCardNumber);

                            rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                            rc.Date = encoding.GetString(arrDate);

                            // Clearing the message and the flag is what turns rc into a success.
                            // Every later exit does the same after filling in more fields.
                            rc.ErrorMessage = string.Empty;

                            rc.HasError = false;

                            return rc;

                        }

                        // The reference number can be up to 14 bytes. It is scanned in the same
                        // way as the date.
                        byte[] arrReferenceNumber = new byte[14];

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 14)

                            {

                                return rc;

                            }

                            arrReferenceNumber[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        if (str_pointer > data_length - 20)

                        {

                            rc.RequestCode = encoding.GetString(arrRequestCode);

                            rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                            rc.Amount = encoding.GetString(arrAmount);

                            rc.CardNumber = encoding.GetString(arrCardNumber);

                            rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                            rc.Date = encoding.GetString(arrDate);

                            // TrimEnd('\0') removes the zero-byte padding left when the reference
                            // is shorter than 14 bytes. Fields decoded without it, such as Amount,
                            // CardNumber and the report values, keep any trailing NUL characters.
                            rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                            rc.ErrorMessage = string.Empty;

                            rc.HasError = false;

                            return rc;

                        }

                        // The terminal code can be up to 8 bytes and is post-processed before it
                        // is decoded.
                        byte[] arrTerminalCodeTemp = new byte[8];

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 8)

                            {

                                return rc;

                            }

                            arrTerminalCodeTemp[i2++] = data[str_pointer++];

                        }

                        {

                            // Removes leading '0' characters and rebuilds the buffer from what
                            // remains, so "00012345" becomes "12345" and the new array is only as
                            // long as the shortened text. Trailing NUL padding is not affected by
                            // TrimStart and is removed later, when TerminalCode is set.
                            string temp = System.Text.Encoding.UTF8.GetString(arrTerminalCodeTemp).TrimStart('0');

                            arrTerminalCodeTemp = System.Text.Encoding.UTF8.GetBytes(temp);

                        }

                        // Steps past the separator, or past the trailer start if the terminal code
                        // ended there.
                        ++str_pointer;

                        if (str_pointer > data_length - 20)

                        {

                            rc.RequestCode = encoding.GetString(arrRequestCode);

                            rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                            rc.Amount = encoding.GetString(arrAmount);

                            rc.CardNumber = encoding.GetString(arrCardNumber);

                            rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                            rc.Date = encoding.GetString(arrDate);

                            rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                            rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                            rc.ErrorMessage = string.Empty;

                            rc.HasError = false;

                            return rc;

                        }

                        // The merchant code can be up to 16 bytes. The exit after it returns every
                        // transaction field but no report values.
                        byte[] arrMerchantCode = new byte[16];

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 16)

                            {

                                return rc;

                            }

                            arrMerchantCode[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        if (str_pointer > data_length - 20)

                        {

                            rc.RequestCode = encoding.GetString(arrRequestCode);

                            rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                            rc.Amount = encoding.GetString(arrAmount);

                            rc.CardNumber = encoding.GetString(arrCardNumber);

                            rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                            rc.Date = encoding.GetString(arrDate);

                            rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                            rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                            rc.MerchantCode = encoding.GetString(arrMerchantCode).TrimEnd('\0');

                            rc.ErrorMessage = string.Empty;

                            rc.HasError = false;

                            return rc;

                        }

                        // After the merchant code the body carries report groups. Each group is a
                        // header field of up to 16 bytes, then a success field and a failure field
                        // of up to 16 bytes each, then a total of up to 30 bytes. This header
                        // buffer is shared by all groups and refilled at the start of each one.
                        byte[] arrReportHeader = new byte[16];

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 16)

                            {

                                return rc;

                            }

                            arrReportHeader[i2++] = data[str_pointer++];

                        }

                        // Inside a group there is no trailer check between the four fields, only
                        // after the total. A group is therefore read as a whole before the method
                        // can return.
                        ++str_pointer;

                        // The first group carries purchase figures. Its three buffers are created
                        // here, next to the header that introduces them.
                        byte[] arrReportPurchaseSucc = new byte[16];

                        byte[] arrReportPurchaseUnSucc = new byte[16];

                        byte[] arrReportPurchaseTotal = new byte[30];

                        // Each scan resets i2 so that the overflow test applies to the current
                        // field alone.
                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 16)

                            {

                                return rc;

                            }

                            arrReportPurchaseSucc[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 16)

                            {

                                return rc;

                            }

                            arrReportPurchaseUnSucc[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        i2 = 0;

                        // The total field allows 30 bytes, wider than the 16 of the success and
                        // failure counts.
                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 30)

                            {

                                return rc;

                            }

                            arrReportPurchaseTotal[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        // Exit after the purchase group: all transaction fields plus the three
                        // purchase values.
                        if (str_pointer > data_length - 20)

                        {

                            rc.RequestCode = encoding.GetString(arrRequestCode);

                            rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                            rc.Amount = encoding.GetString(arrAmount);

                            rc.CardNumber = encoding.GetString(arrCardNumber);

                            rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                            rc.Date = encoding.GetString(arrDate);

                            rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                            rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                            rc.MerchantCode = encoding.GetString(arrMerchantCode).TrimEnd('\0');

                            rc.ReportPurchaseSucc = encoding.GetString(arrReportPurchaseSucc);

                            rc.ReportPurchaseUnSucc = encoding.GetString(arrReportPurchaseUnSucc);

                            rc.ReportPurchaseTotal = encoding.GetString(arrReportPurchaseTotal);

                            rc.ErrorMessage = string.Empty;

                            rc.HasError = false;

                            return rc;

                        }

                        // The second group starts by refilling the header buffer. The bill values
                        // then follow in the same order: success, failure, total.
                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 16)

                            {

                                return rc;

                            }

                            arrReportHeader[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        // The bill buffers are sized like the purchase ones: 16, 16 and 30 bytes.
                        byte[] arrReportBillSucc = new byte[16];

                        byte[] arrReportBillUnSucc = new byte[16];

                        byte[] arrReportBillTotal = new byte[30];

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 16)

                            {

                                return rc;

                            }

                            arrReportBillSucc[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 16)

                            {

                                return rc;

                            }

                            arrReportBillUnSucc[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 30)

                            {

                                return rc;

                            }

                            arrReportBillTotal[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        // Exit after the bill group. The purchase and bill values are both set,
                        // and the e-voucher values are not.
                        if (str_pointer > data_length - 20)

                        {

                            rc.RequestCode = encoding.GetString(arrRequestCode);

                            rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                            rc.Amount = encoding.GetString(arrAmount);

                            rc.CardNumber = encoding.GetString(arrCardNumber);

                            rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                            rc.Date = encoding.GetString(arrDate);

                            rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                            rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                            rc.MerchantCode = encoding.GetString(arrMerchantCode).TrimEnd('\0');

                            rc.ReportPurchaseSucc = encoding.GetString(arrReportPurchaseSucc);

                            rc.ReportPurchaseUnSucc = encoding.GetString(arrReportPurchaseUnSucc);

                            rc.ReportPurchaseTotal = encoding.GetString(arrReportPurchaseTotal);

                            rc.ReportBillSucc = encoding.GetString(arrReportBillSucc);

                            rc.ReportBillUnSucc = encoding.GetString(arrReportBillUnSucc);

                            rc.ReportBillTotal = encoding.GetString(arrReportBillTotal);

                            rc.ErrorMessage = string.Empty;

                            rc.HasError = false;

                            return rc;

                        }

                        // In this method the third group carries e-voucher values.
                        // parsResponseReport reads a balance group at this point instead.
                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 16)

                            {

                                return rc;

                            }

                            arrReportHeader[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        // The e-voucher buffers have the same 16, 16 and 30 byte limits as the
                        // other groups.
                        byte[] arrReportEVoucherSucc = new byte[16];

                        byte[] arrReportEVoucherUnSucc = new byte[16];

                        byte[] arrReportEVoucherTotal = new byte[30];

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 16)

                            {

                                return rc;

                            }

                            arrReportEVoucherSucc[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 16)

                            {

                                return rc;

                            }

                            arrReportEVoucherUnSucc[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        i2 = 0;

                        while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                        {

                            if (i2 >= 30)

                            {

                                return rc;

                            }

                            arrReportEVoucherTotal[i2++] = data[str_pointer++];

                        }

                        ++str_pointer;

                        // Last success exit: every field this method knows about is set.
                        if (str_pointer > data_length - 20)

                        {

                            rc.RequestCode = encoding.GetString(arrRequestCode);

                            rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                            rc.Amount = encoding.GetString(arrAmount);

                            rc.CardNumber = encoding.GetString(arrCardNumber);

                            rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                            rc.Date = encoding.GetString(arrDate);

                            rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                            rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                            rc.MerchantCode = encoding.GetString(arrMerchantCode).TrimEnd('\0');

                            rc.ReportPurchaseSucc = encoding.GetString(arrReportPurchaseSucc);

                            rc.ReportPurchaseUnSucc = encoding.GetString(arrReportPurchaseUnSucc);

                            rc.ReportPurchaseTotal = encoding.GetString(arrReportPurchaseTotal);

                            rc.ReportBillSucc = encoding.GetString(arrReportBillSucc);

                            rc.ReportBillUnSucc = encoding.GetString(arrReportBillUnSucc);

                            rc.ReportBillTotal = encoding.GetString(arrReportBillTotal);

                            rc.ReportEVoucherSucc = encoding.GetString(arrReportEVoucherSucc);

                            rc.ReportEVoucherUnSucc = encoding.GetString(arrReportEVoucherUnSucc);

                            rc.ReportEVoucherTotal = encoding.GetString(arrReportEVoucherTotal);

                            rc.ErrorMessage = string.Empty;

                            rc.HasError = false;

                            return rc;

                        }

                        #endregion

                    }

                    #region Other Message

                    else

                    {

                        // A reply of 36 bytes or less can pass the digest check but has no body to
                        // read, so it gets the failure result.
                        return rc;

                    }

                    #endregion

                }

                #endregion

                // Reached when the e-voucher group ends on a separator before the trailer start.
                // rc then still holds the failure message and flag, even though fields were
                // scanned.
                return rc;

            }

        }



        /// <summary>
        /// Parses a report reply using parsResponse's layout, checks and masking, with two
        /// differences. There is no minimum-length test before the body. A balance group sits
        /// between the bill and e-voucher groups, so up to four report groups and eight success
        /// exits are possible.
        /// </summary>
        private RecievedData parsResponseReport(byte[] data)

        {

            {

                #region Error Message



                // The result again begins as a failure, and only the exits after the date replace
                // it.
                RecievedData rc = new RecievedData();

                rc.ErrorMessage = "خطا در دریافت اطلاعات";

                rc.HasError = true;

                #endregion

                {

                    ////chek payload MAC



                    #region Check MAC Code



                    var sha1 = new SHA1CryptoServiceProvider();



                    // Uses the same SHA-1 check as the transaction parser: all but the last 20
                    // bytes are hashed and compared with those 20 bytes. Any change to the trailer
                    // format has to be made in both methods.
                    byte[] arrHashedDataComp = sha1.ComputeHash(data, 0,

                        data.Length - 20);

                    // Releases the hasher once its single digest is taken.
                    sha1.Dispose();

                    byte[] arrHashedDataRead = new byte[20];

                    System.Buffer.BlockCopy(data, data.Length - 20,

                        arrHashedDataRead, 0, 20);

                    // A mismatch at any of the 20 positions returns before the body is read.
                    for (int i = 0; i < 20; i++)

                    {

                        if (arrHashedDataComp[i] != arrHashedDataRead[i])

                        {

                            return rc;

                        }

                    }



                    #endregion

                }

                ////parsing data



                #region parsing data



                int str_pointer = 16;

                // Reading starts at offset 16 as in parsResponse. Without the 36-byte guard, a
                // 36-byte reply stops at the first check below, because position 20 is past the
                // trailer start at 16.
                int data_length = data.Length;

                byte[] arrRequestCode = new byte[4];

                // The request code is a fixed 4 bytes. The status is a fixed 3 bytes, and a 0x1C
                // separator must follow it.
                System.Buffer.BlockCopy(data, str_pointer, arrRequestCode, 0, 4);

                str_pointer += 4;

                if (str_pointer > data_length - 20)

                {

                    return rc;

                }

                byte[] arrTransactionStatus = new byte[3];

                System.Buffer.BlockCopy(data, str_pointer, arrTransactionStatus, 0, 3);

                str_pointer += 3;

                if (str_pointer > data_length - 20)

                {

                    return rc;

                }

                // The separator after the status is mandatory here too, and its absence returns
                // the failure result.
                if (data[str_pointer++] != 0X1C)

                {

                    return rc;

                }

                if (str_pointer > data_length - 20)

                {

                    return rc;

                }

                // The amount can be up to 12 bytes before a separator. A longer run fails rather
                // than writing past the buffer.
                byte[] arrAmount = new byte[12];

                int i2 = 0;

                while (data[str_pointer] != 0X1C)

                {

                    if (i2 >= 12)

                    {

                        return rc;

                    }

                    arrAmount[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                if (str_pointer > data_length - 20)

                {

                    return rc;

                }

                // The card number can be up to 19 bytes and ends only at a separator.
                byte[] arrCardNumber = new byte[19];

                i2 = 0;

                while (data[str_pointer] != 0X1C)

                {

                    if (i2 >= 19)

                    {

                        return rc;

                    }

                    arrCardNumber[i2++] = data[str_pointer++];

                }

                {

                    // Masks the same middle range as in parsResponse. For 19 digits j2 starts at
                    // 14, so indices 6 to 14 become '*' and indices 0 to 5 and 15 to 18 stay
                    // readable.
                    int j2 = i2 - 5;

                    while (j2 > 5)

                    {

                        arrCardNumber[j2] = Convert.ToByte('*');

                        --j2;

                    }

                }

                ++str_pointer;

                if (str_pointer > data_length - 20)

                {

                    return rc;

                }

                byte[] arrSequenceNumber = new byte[4];

                // The sequence number is either empty, marked by an immediate separator, or
                // exactly 4 bytes.
                if (data[str_pointer] != 0X1C)

                {

                    System.Buffer.BlockCopy(data, str_pointer, arrSequenceNumber, 0, 4);

                    str_pointer += 4;

                }

                ++str_pointer;

                if (str_pointer > data_length - 20)

                {

                    return rc;

                }

                byte[] arrDate = new byte[10];

                i2 = 0;

                // The date and every later field may end either at a separator or at the trailer
                // start. This is what allows the success exits that follow.
                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 10)

                    {

                        return rc;

                    }

                    arrDate[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                // First success exit: transaction fields up to the date only.
                if (str_pointer > data_length - 20)

                {

                    rc.RequestCode = encoding.GetString(arrRequestCode);

                    rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                    rc.Amount = encoding.GetString(arrAmount);

                    rc.CardNumber = encoding.GetString(arrCardNumber);

                    rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                    rc.Date = encoding.GetString(arrDate);

                    rc.ErrorMessage = string.Empty;

                    rc.HasError = false;

                    return rc;

                }

                // The reference can be up to 14 bytes; its padding is trimmed when decoded.
                byte[] arrReferenceNumber = new byte[14];

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 14)

                    {

                        return rc;

                    }

                    arrReferenceNumber[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                if (str_pointer > data_length - 20)

                {

                    rc.RequestCode = encoding.GetString(arrRequestCode);

                    rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                    rc.Amount = encoding.GetString(arrAmount);

                    rc.CardNumber = encoding.GetString(arrCardNumber);

                    rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                    rc.Date = encoding.GetString(arrDate);

                    rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                    rc.ErrorMessage = string.Empty;

                    rc.HasError = false;

                    return rc;

                }

                // The terminal code can be up to 8 bytes.
                byte[] arrTerminalCodeTemp = new byte[8];

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 8)

                    {

                        return rc;

                    }

                    arrTerminalCodeTemp[i2++] = data[str_pointer++];

                }

                {

                    // Leading '0' characters are stripped and the buffer is replaced by the
                    // shorter byte form, as in the transaction parser.
                    string temp = System.Text.Encoding.UTF8.GetString(arrTerminalCodeTemp).TrimStart('0');

                    arrTerminalCodeTemp = System.Text.Encoding.UTF8.GetBytes(temp);

                }

                ++str_pointer;

                if (str_pointer > data_length - 20)

                {

                    rc.RequestCode = encoding.GetString(arrRequestCode);

                    rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                    rc.Amount = encoding.GetString(arrAmount);

                    rc.CardNumber = encoding.GetString(arrCardNumber);

                    rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                    rc.Date = encoding.GetString(arrDate);

                    rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                    rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                    rc.ErrorMessage = string.Empty;

                    rc.HasError = false;

                    return rc;

                }

                // The merchant code can be up to 16 bytes. The exit after it carries no report
                // values.
                byte[] arrMerchantCode = new byte[16];

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrMerchantCode[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                if (str_pointer > data_length - 20)

                {

                    rc.RequestCode = encoding.GetString(arrRequestCode);

                    rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                    rc.Amount = encoding.GetString(arrAmount);

                    rc.CardNumber = encoding.GetString(arrCardNumber);

                    rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                    rc.Date = encoding.GetString(arrDate);

                    rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                    rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                    rc.MerchantCode = encoding.GetString(arrMerchantCode).TrimEnd('\0');

                    rc.ErrorMessage = string.Empty;

                    rc.HasError = false;

                    return rc;

                }

                // The header buffer is refilled before each of the four groups. Each group then
                // reads success, failure and total in that order.
                byte[] arrReportHeader = new byte[16];

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportHeader[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                // Purchase group buffers: 16, 16 and 30 bytes.
                byte[] arrReportPurchaseSucc = new byte[16];

                byte[] arrReportPurchaseUnSucc = new byte[16];

                byte[] arrReportPurchaseTotal = new byte[30];

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportPurchaseSucc[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportPurchaseUnSucc[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 30)

                    {

                        return rc;

                    }

                    arrReportPurchaseTotal[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                // Exit after the purchase group.
                if (str_pointer > data_length - 20)

                {

                    rc.RequestCode = encoding.GetString(arrRequestCode);

                    rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                    rc.Amount = encoding.GetString(arrAmount);

                    rc.CardNumber = encoding.GetString(arrCardNumber);

                    rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                    rc.Date = encoding.GetString(arrDate);

                    rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                    rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                    rc.MerchantCode = encoding.GetString(arrMerchantCode).TrimEnd('\0');

                    rc.ReportPurchaseSucc = encoding.GetString(arrReportPurchaseSucc);

                    rc.ReportPurchaseUnSucc = encoding.GetString(arrReportPurchaseUnSucc);

                    rc.ReportPurchaseTotal = encoding.GetString(arrReportPurchaseTotal);

                    rc.ErrorMessage = string.Empty;

                    rc.HasError = false;

                    return rc;

                }

                // The second header introduces the bill group.
                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportHeader[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                byte[] arrReportBillSucc = new byte[16];

                byte[] arrReportBillUnSucc = new byte[16];

                byte[] arrReportBillTotal = new byte[30];

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportBillSucc[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportBillUnSucc[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 30)

                    {

                        return rc;

                    }

                    arrReportBillTotal[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                // Exit after the bill group, with purchase and bill values set.
                if (str_pointer > data_length - 20)

                {

                    rc.RequestCode = encoding.GetString(arrRequestCode);

                    rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                    rc.Amount = encoding.GetString(arrAmount);

                    rc.CardNumber = encoding.GetString(arrCardNumber);

                    rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                    rc.Date = encoding.GetString(arrDate);

                    rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                    rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                    rc.MerchantCode = encoding.GetString(arrMerchantCode).TrimEnd('\0');

                    rc.ReportPurchaseSucc = encoding.GetString(arrReportPurchaseSucc);

                    rc.ReportPurchaseUnSucc = encoding.GetString(arrReportPurchaseUnSucc);

                    rc.ReportPurchaseTotal = encoding.GetString(arrReportPurchaseTotal);

                    rc.ReportBillSucc = encoding.GetString(arrReportBillSucc);

                    rc.ReportBillUnSucc = encoding.GetString(arrReportBillUnSucc);

                    rc.ReportBillTotal = encoding.GetString(arrReportBillTotal);

                    rc.ErrorMessage = string.Empty;

                    rc.HasError = false;

                    return rc;

                }

                // In this method the third header introduces the balance group, not the e-voucher
                // group.
                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportHeader[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                // The e-voucher buffers are declared here but created only after the fourth header
                // is read. They are used only in the last exit, which comes after that assignment,
                // so C#'s definite-assignment rule is met.
                byte[] arrReportEVoucherSucc;

                byte[] arrReportEVoucherUnSucc;

                byte[] arrReportEVoucherTotal;

                // Balance group buffers use the same 16, 16 and 30 byte limits as the other
                // groups.
                byte[] arrReportBalanceSucc = new byte[16];

                byte[] arrReportBalanceUnSucc = new byte[16];

                byte[] arrReportBalanceTotal = new byte[30];

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportBalanceSucc[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportBalanceUnSucc[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 30)

                    {

                        return rc;

                    }

                    arrReportBalanceTotal[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                // Exit after the balance group. The purchase, bill and balance values are set, and
                // the e-voucher properties are not.
                if (str_pointer > data_length - 20)

                {

                    rc.RequestCode = encoding.GetString(arrRequestCode);

                    rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                    rc.Amount = encoding.GetString(arrAmount);

                    rc.CardNumber = encoding.GetString(arrCardNumber);

                    rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                    rc.Date = encoding.GetString(arrDate);

                    rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                    rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                    rc.MerchantCode = encoding.GetString(arrMerchantCode).TrimEnd('\0');

                    rc.ReportPurchaseSucc = encoding.GetString(arrReportPurchaseSucc);

                    rc.ReportPurchaseUnSucc = encoding.GetString(arrReportPurchaseUnSucc);

                    rc.ReportPurchaseTotal = encoding.GetString(arrReportPurchaseTotal);

                    rc.ReportBillSucc = encoding.GetString(arrReportBillSucc);

                    rc.ReportBillUnSucc = encoding.GetString(arrReportBillUnSucc);

                    rc.ReportBillTotal = encoding.GetString(arrReportBillTotal);

                    rc.ReportBalanceSucc = encoding.GetString(arrReportBalanceSucc);

                    rc.ReportBalanceUnSucc = encoding.GetString(arrReportBalanceUnSucc);

                    rc.ReportBalanceTotal = encoding.GetString(arrReportBalanceTotal);

                    rc.ErrorMessage = string.Empty;

                    rc.HasError = false;

                    return rc;

                }

                // The fourth header introduces the e-voucher group, whose buffers are created
                // right after it.
                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportHeader[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                arrReportEVoucherSucc = new byte[16];

                arrReportEVoucherUnSucc = new byte[16];

                arrReportEVoucherTotal = new byte[30];

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportEVoucherSucc[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 16)

                    {

                        return rc;

                    }

                    arrReportEVoucherUnSucc[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                i2 = 0;

                while (data[str_pointer] != 0X1C && str_pointer != data_length - 20)

                {

                    if (i2 >= 30)

                    {

                        return rc;

                    }

                    arrReportEVoucherTotal[i2++] = data[str_pointer++];

                }

                ++str_pointer;

                // Last success exit: every field, including all four report groups.
                if (str_pointer > data_length - 20)

                {

                    rc.RequestCode = encoding.GetString(arrRequestCode);

                    rc.TransactionStatus = encoding.GetString(arrTransactionStatus);

                    rc.Amount = encoding.GetString(arrAmount);

                    rc.CardNumber = encoding.GetString(arrCardNumber);

                    rc.SequenceNumber = encoding.GetString(arrSequenceNumber);

                    rc.Date = encoding.GetString(arrDate);

                    rc.ReferenceNumber = encoding.GetString(arrReferenceNumber).TrimEnd('\0');

                    rc.TerminalCode = encoding.GetString(arrTerminalCodeTemp).TrimEnd('\0');

                    rc.MerchantCode = encoding.GetString(arrMerchantCode).TrimEnd('\0');

                    rc.ReportPurchaseSucc = encoding.GetString(arrReportPurchaseSucc);

                    rc.ReportPurchaseUnSucc = encoding.GetString(arrReportPurchaseUnSucc);

                    rc.ReportPurchaseTotal = encoding.GetString(arrReportPurchaseTotal);

                    rc.ReportBillSucc = encoding.GetString(arrReportBillSucc);

                    rc.ReportBillUnSucc = encoding.GetString(arrReportBillUnSucc);

                    rc.ReportBillTotal = encoding.GetString(arrReportBillTotal);

                    rc.ReportBalanceSucc = encoding.GetString(arrReportBalanceSucc);

                    rc.ReportBalanceUnSucc = encoding.GetString(arrReportBalanceUnSucc);

                    rc.ReportBalanceTotal = encoding.GetString(arrReportBalanceTotal);

                    rc.ReportEVoucherSucc = encoding.GetString(arrReportEVoucherSucc);

                    rc.ReportEVoucherUnSucc = encoding.GetString(arrReportEVoucherUnSucc);

                    rc.ReportEVoucherTotal = encoding.GetString(arrReportEVoucherTotal);

                    rc.ErrorMessage = string.Empty;

                    rc.HasError = false;

                    return rc;

                }



                #endregion   





                // Reached when the data continues past the fourth group without the position
                // passing the trailer start. The failure result is returned.
                return rc;

            }

        }



        /// <summary>
        /// Builds a failure result for an errorTypes value passed as an int. Payload, Mac and Other
        /// map to error codes 4, 5 and 6, and their messages share one text with a "Payload" or
        /// "MAC" tag or no tag. Any other value returns a new RecievedData without this method
        /// setting its message, flag or code.
        /// </summary>
        private RecievedData setError(int errorNum)
        {
            RecievedData rc = new RecievedData();
            // The parameter is an int, so each branch compares it with the enum member cast to
            // int.
            if (errorNum == (int)errorTypes.Payload)
            {
                rc.ErrorMessage = "اطلاعات دریافتی در ترمینال نامعتبر است Payload";
                rc.HasError = true;
                // Code 4 marks a rejected payload. The codes here are the only ones this
                // document's methods set.
                rc.ErrorCode = 4;
                return rc;
            }
            else if (errorNum == (int)errorTypes.Mac)
            {
                rc.ErrorMessage = "اطلاعات دریافتی در ترمینال نامعتبر است MAC";
                rc.HasError = true;
                // Code 5 goes with the MAC-tagged message.
                rc.ErrorCode = 5;
                return rc;
            }
            else if (errorNum == (int)errorTypes.Other)
            {
                rc.ErrorMessage = "اطلاعات دریافتی در ترمینال نامعتبر است";
                rc.HasError = true;
                // Code 6 covers the untagged Other case.
                rc.ErrorCode = 6;
                return rc;
            }
            // Reached only for a value that matches none of the three members.
            return rc;
        }
    }
}
