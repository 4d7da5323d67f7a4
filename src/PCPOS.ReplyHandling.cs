/*
 * Reads one framed reply from the TCP connection and turns it into a RecievedData that is raised
 * through OnDataRecieved. postProcess reads a 16-byte header and takes a big-endian length from
 * its first four bytes. It then reads that many bytes plus 20 more into a buffer that begins with
 * a copy of the header. The error is chosen in order: a failed read maps to code 132, an error
 * marker in the header goes to setError, and otherwise handleTransactionStatus checks status bytes
 * in the frame and maps them through setErrorTransactionStatus. The parsed reply takes that error
 * unless the parser refused the frame while no error was found.
 */
namespace PcPosClassLibrary
{
    using System;
    using System.Windows.Forms;
    using System.Net.Sockets;
    using System.IO;
    using System.IO.Ports;
    using System.Text.RegularExpressions;
    using System.Net.NetworkInformation;
    public partial class PCPOS : IDisposable
    {
        /// <summary>
        /// Each call uses up exactly one frame from the stream and blocks on reads until the frame
        /// is complete or a read throws. It fills the class field header and reads the shared
        /// fields isReport, sp and readHeader. The work after the reads runs under lockThis, so
        /// mapping, parsing and raising the event do not overlap with other code that takes the
        /// same lock.
        /// </summary>
        private void postProcess()
        {
            // Set by any exception during the two read loops. When set, it forces error 132, and
            // neither the header nor the status bytes are checked.
            bool timeout = false;
            // A read that fails leaves this empty frame, which the parsers refuse, in place of the reply.
            byte[] buffAll = new byte[20 + 16];
            // Counts the bytes read so far. It is used first for the 16 header bytes and, after a
            // reset, for the body.
            int recievedLength = 0;
            // Body size taken from the header. The frame carries length plus 20 bytes after the
            // 16-byte header.
            int length;

            NetworkStream stream = client.GetStream();
            // When the client is not connected, the method returns at once without reading and
            // without raising DataRecieved, so no reply event comes from this call.
            if (client.Connected)
            {
                try
                {
                    do
                    {
                        // Read may return fewer bytes than requested, so the loop keeps reading
                        // into header at the current offset until all 16 bytes have arrived.
                        int count = stream.Read(header, recievedLength, 16 - recievedLength);
                        // A zero-byte read means the peer closed the connection. Throwing here
                        // sends control to the catch, which turns the reply into error 132,
                        // instead of looping on reads that return nothing.
                        if (count <= 0)
                        {
                            throw new IOException("Connection closed while reading the header.");
                        }
                        recievedLength += count;

                    }
                    while (recievedLength != 16);
                    // Reset so that the same counter now counts the body bytes written after the
                    // header.
                    recievedLength = 0;
                    // Bytes 0 to 3 form a big-endian length. Example: 0,0,1,4 gives 0 + 0 + 1*256
                    // + 4 = 260.
                    length = (header[0] * 256 * 256 * 256 + header[1] * 256 * 256 + header[2] * 256 + header[3]);
                    // In the default unchecked context the int product wraps when header[0] is 128
                    // or more; 128*256*256*256 becomes -2147483648, and the negative test catches
                    // this. The upper bound keeps length + 36 from overflowing in the allocation
                    // below.
                    if (length < 0 || length > int.MaxValue - (20 + 16))
                    {
                        throw new InvalidDataException("Invalid message length.");
                    }
                    // Room for 16 header bytes plus length + 20 body bytes. For length 260 this is
                    // 296 bytes. For length 0 it is 36, which still covers offset 22 that
                    // handleTransactionStatus reads.
                    buffAll = new byte[length + 20 + 16];
                    // The header is copied to the front, so the parsers and
                    // handleTransactionStatus see header bytes such as 4 and 5 at the same offsets
                    // in buffAll.
                    Buffer.BlockCopy(header, 0, buffAll, 0, 16);
                    Console.WriteLine(length);
                    do
                    {
                        // Body bytes go after the 16-byte header. Each pass asks only for the
                        // bytes still missing, length + 20 - recievedLength, so a read never goes
                        // past the end of the buffer. For length 260, reading starts at offset 16
                        // and stops after 280 bytes.
                        int count = stream.Read(buffAll, 16 + recievedLength, length + 20 - recievedLength);
                        // Same closed-connection check as for the header. A zero return would
                        // otherwise repeat the loop forever with the same remaining count.
                        if (count <= 0)
                        {
                            throw new IOException("Connection closed while reading the message.");
                        }
                        recievedLength += count;

                    }
                    while (length + 20 - recievedLength != 0);



                }
                catch
                {
                    // Every exception from the reads lands here, including the closed-connection
                    // and bad-length ones thrown above. Only the flag is set. buffAll keeps what
                    // it held: the 36-byte initial frame if the failure came before the
                    // allocation, or a partly filled body after it.
                    Console.WriteLine("error");
                    timeout = true;
                }
                // After a failed read this prints the partial count: body bytes if the header had
                // completed, or header bytes if the header read itself failed.
                Console.WriteLine(recievedLength);
                int errorNum = 0;
                // Everything from choosing the error to raising the event runs under lockThis, so
                // it is serialized with other code that locks the same object.
                lock (lockThis)
                {
                    try
                    {
                        // Starts as a fresh object and stays so only when there was no timeout and
                        // no header error marker.
                        RecievedData re = new RecievedData();
                        // A failed read takes precedence over the header check, because header may
                        // then hold a mix of new partial bytes and bytes left from an earlier
                        // reply.
                        if (timeout)
                        {
                            re = this.setErrorTransactionStatus(132);
                        }
                        else if (header[4] == 1 && header[5] == 119)
                        {
                            // Reached when header bytes 4 and 5 are 1 and 119. Bytes 6 and 7 then
                            // choose the kind passed to setError: 1,112 selects Payload, 1,85
                            // selects Mac, and any other pair selects Other.
                            if (header[6] == 1 && header[7] == 112)
                            {

                                // The enum value is converted to a short and handed to setError,
                                // whose result becomes re.
                                errorNum = Convert.ToInt16(errorTypes.Payload);
                                re = this.setError(errorNum);

                            }
                            else if (header[6] == 1 && header[7] == 85)
                            {
                                errorNum = Convert.ToInt16(errorTypes.Mac);
                                re = this.setError(errorNum);
                            }
                            else
                            {
                                // Any other pair in bytes 6 and 7 still produces an error, so a
                                // frame with 1,119 in bytes 4 and 5 is never passed to
                                // handleTransactionStatus.
                                errorNum = Convert.ToInt16(errorTypes.Other);
                                re = this.setError(errorNum);
                            }
                        }
                        // readHeader is a field and is set to true on every path here, so the
                        // block below always runs.
                        readHeader = true;

                        if (readHeader)
                        {
                            readHeader = true;
                            // Status bytes are checked only when neither the timeout nor the
                            // header produced an error, so those two errors override any status
                            // carried in the frame.
                            if (!re.HasError)
                                re = this.handleTransactionStatus(buffAll);
                            // The frame is parsed on every path, error paths included; isReport
                            // chooses the report parser over the normal one. After a timeout the
                            // parser receives the 36-byte initial frame or a partly filled one.
                            RecievedData recieved = isReport ? this.parsResponseReport(buffAll) : this.parsResponse(buffAll);
                            Console.WriteLine(BitConverter.ToString(buffAll));
                            // A reply that the parser refused keeps its error unless the header or status names one.
                            if (re.HasError || !recieved.HasError)
                            {
                                // Copying all three fields also sets HasError to re's value when
                                // re carries no error. A reply that parsed without error therefore
                                // ends with re's default code and message.
                                recieved.HasError = re.HasError;
                                recieved.ErrorCode = re.ErrorCode;
                                recieved.ErrorMessage = re.ErrorMessage;
                            }
                            // On any final error, the serial port's receive buffer is discarded
                            // when sp is set, so bytes left over there are not read as part of a
                            // later reply.
                            if (recieved.HasError && this.sp != null)
                            {
                                this.sp.DiscardInBuffer();
                            }
                            // The merged result goes to OnDataRecieved while lockThis is still
                            // held.
                            this.OnDataRecieved(new DataRecievedArgs { recievedData = recieved });
                            Console.WriteLine("processing finiished");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from mapping, parsing or the call above becomes an error
                        // reply that carries the exception message, so a failure still produces an
                        // event. If the first OnDataRecieved call is what threw, handlers receive
                        // a second event for the same frame.
                        this.OnDataRecieved(new DataRecievedArgs { recievedData = new RecievedData { ErrorMessage = ex.Message, HasError = true } });
                    }
                    Console.WriteLine("end lock");
                }
            }
            else
            {

                return;
            }




        }

        /// <summary>
        /// Maps a numeric status to a RecievedData with HasError set to true, the number in
        /// ErrorCode and a fixed message text. postProcess calls it with 132 when a read fails, and
        /// handleTransactionStatus calls it with values converted from errorTypes2. A number that
        /// has no case, such as 0 or 1, returns the object created first, with none of these fields
        /// set by this method.
        /// </summary>
        RecievedData setErrorTransactionStatus(int errorNum)
        {
            // Returned as it is for any number without a case, because the switch has no default
            // branch.
            RecievedData recieved = new RecievedData();
            switch (errorNum)
            {

                // Cases 2 to 99 and 120 to 133 each set ErrorCode to their own case number, so a
                // caller can compare ErrorCode with the number it passed.
                case 2:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : already reversed";
                    recieved.HasError = true;
                    recieved.ErrorCode = 2;
                    break;
                case 3:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Merchant";    //خطا : Invalid Merchant
                    recieved.HasError = true;
                    recieved.ErrorCode = 3;
                    break;
                case 9:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : System Busy";  //خطا : System Busy
                    recieved.HasError = true;
                    recieved.ErrorCode = 9;
                    break;
                case 12:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Transaction Invalid";  //خطا : Transaction Invalid
                    recieved.HasError = true;
                    recieved.ErrorCode = 12;
                    break;
                case 13:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Incorrect Amount";   //خطا : Incorrect Amount
                    recieved.HasError = true;
                    recieved.ErrorCode = 13;
                    break;
                case 14:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Card Number";   //خطا : Invalid Card Number
                    recieved.HasError = true;
                    recieved.ErrorCode = 14;
                    break;
                case 19:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Reenter Transaction"; //خطا : Reenter Transaction
                    recieved.HasError = true;
                    recieved.ErrorCode = 19;
                    break;
                case 25:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Record Not Found"; //خطا : Record Not Found
                    recieved.HasError = true;
                    recieved.ErrorCode = 25;
                    break;
                case 30:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Required Data";   //خطا : Invalid Required Data
                    recieved.HasError = true;
                    recieved.ErrorCode = 30;
                    break;
                case 31:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Acquirer";  //خطا : Invalid Acquirer
                    recieved.HasError = true;
                    recieved.ErrorCode = 31;
                    break;
                case 33:
                    recieved = new RecievedData();
                    // Expired card has two codes, 33 and 54, and the number at the end of the
                    // message tells them apart.
                    recieved.ErrorMessage = "خطا : Expired Card 33";
                    recieved.HasError = true;
                    recieved.ErrorCode = 33;
                    break;
                case 34:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Not Approval";
                    recieved.HasError = true;
                    recieved.ErrorCode = 34;
                    break;
                case 36:
                    recieved = new RecievedData();
                    // Restricted card also has two codes, 36 and 62, told apart in the same way by
                    // the number in the message.
                    recieved.ErrorMessage = "خطا : Restricted Card 36";
                    recieved.HasError = true;
                    recieved.ErrorCode = 36;
                    break;
                case 38:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Exceeded Pin Retry";  //خطا : Exceeded Pin Retry
                    recieved.HasError = true;
                    recieved.ErrorCode = 38;
                    break;
                case 39:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Unrecognized Account Info";  //خطا : Unrecognized Account Info
                    recieved.HasError = true;
                    recieved.ErrorCode = 39;
                    break;
                case 41:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Lost Card";   //خطا : Lost Card
                    recieved.HasError = true;
                    recieved.ErrorCode = 41;
                    break;
                case 43:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Stolen Card";   //خطا : Stolen Card
                    recieved.HasError = true;
                    recieved.ErrorCode = 43;
                    break;
                case 51:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Insufficient Funds";  //خطا : Insufficient Funds
                    recieved.HasError = true;
                    recieved.ErrorCode = 51;
                    break;
                case 54:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Expired Card 54";
                    recieved.HasError = true;
                    recieved.ErrorCode = 54;
                    break;
                case 55:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Incorrect PIN";  //خطا : Incorrect PIN
                    recieved.HasError = true;
                    recieved.ErrorCode = 55;
                    break;
                case 56:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : No Card Record";  //خطا : No Card Record
                    recieved.HasError = true;
                    recieved.ErrorCode = 56;
                    break;
                case 57:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Service Not Allowed On Card";
                    recieved.HasError = true;
                    recieved.ErrorCode = 57;
                    break;
                case 58:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Card Not Allowed On Terminal";  //خطا : Card Not Allowed On Terminal
                    recieved.HasError = true;
                    recieved.ErrorCode = 58;
                    break;
                case 61:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Withdrawal Amount";  //خطا : Withdrawal Amount
                    recieved.HasError = true;
                    recieved.ErrorCode = 61;
                    break;
                case 62:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Restricted Card 62";
                    recieved.HasError = true;
                    recieved.ErrorCode = 62;
                    break;
                case 65:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Restricted Withdrawal No";  //خطا : Restricted Withdrawal No
                    recieved.HasError = true;
                    recieved.ErrorCode = 65;
                    break;


                case 66:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Inactive Account";  //خطا : Inactive Account
                    recieved.HasError = true;
                    recieved.ErrorCode = 66;
                    break;
                case 67:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Capture Card";  //خطا : Capture Card
                    recieved.HasError = true;
                    recieved.ErrorCode = 67;
                    break;
                case 68:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Received Too Late";  //خطا : Received Too Late
                    recieved.HasError = true;
                    recieved.ErrorCode = 68;
                    break;
                case 75:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Exceeded Password Retry";  //خطا : Exceeded Password Retry
                    recieved.HasError = true;
                    recieved.ErrorCode = 75;
                    break;
                case 76:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Incorrect Interchange Amount";  //خطا : Incorrect Interchange Amount
                    recieved.HasError = true;
                    recieved.ErrorCode = 76;
                    break;
                case 77:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Working Day";  //خطا : Invalid Working Day
                    recieved.HasError = true;
                    recieved.ErrorCode = 77;
                    break;
                case 78:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Inactive Card";  //خطا : Inactive Card
                    recieved.HasError = true;
                    recieved.ErrorCode = 78;
                    break;
                case 79:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Undefined Account";  //خطا : Undefined Account
                    recieved.HasError = true;
                    recieved.ErrorCode = 79;
                    break;
                case 80:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Internal Error";  //خطا : Internal Error
                    recieved.HasError = true;
                    recieved.ErrorCode = 80;
                    break;
                case 84:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : No Response"; //خطا : No Response
                    recieved.HasError = true;
                    recieved.ErrorCode = 84;
                    break;
                case 90:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Cutoff In Progress"; //Cutoff in Progress
                    recieved.HasError = true;
                    recieved.ErrorCode = 90;
                    break;
                case 91:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Time Out";//Time Out
                    recieved.HasError = true;
                    recieved.ErrorCode = 91;
                    break;
                case 92:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Card Issuer";
                    recieved.HasError = true;
                    recieved.ErrorCode = 92;
                    break;
                case 93:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Incomplete Transaction";
                    recieved.HasError = true;
                    recieved.ErrorCode = 93;
                    break;
                case 94:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Duplicate Message";
                    recieved.HasError = true;
                    recieved.ErrorCode = 94;
                    break;
                case 95:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Incorrect Old PIN";
                    recieved.HasError = true;
                    recieved.ErrorCode = 95;
                    break;
                case 97:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : All Charge Sold";
                    recieved.HasError = true;
                    recieved.ErrorCode = 97;
                    break;
                case 98:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Charge Not Available";
                    recieved.HasError = true;
                    recieved.ErrorCode = 98;
                    break;
                case 99:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Incorrect Bill Payment ID";
                    recieved.HasError = true;
                    recieved.ErrorCode = 99;
                    break;
                // The messages for codes 120 to 129 end with a Terminal Error marker in the text,
                // which separates them from the codes below 100.
                case 120:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Transaction Amount (Terminal Error)";
                    recieved.HasError = true;
                    recieved.ErrorCode = 120;
                    break;
                case 121:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Terminal Password (Terminal Error)";
                    recieved.HasError = true;
                    recieved.ErrorCode = 121;
                    break;
                case 122:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Bill ID (Terminal Error)";
                    recieved.HasError = true;
                    recieved.ErrorCode = 122;
                    break;
                case 123:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Payment ID (Terminal Error)";
                    recieved.HasError = true;
                    recieved.ErrorCode = 123;
                    break;
                case 124:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Insufficient Transaction Data (Terminal Error)";
                    recieved.HasError = true;
                    recieved.ErrorCode = 124;
                    break;
                case 125:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid eVoucher Code (Terminal Error) ";
                    recieved.HasError = true;
                    recieved.ErrorCode = 125;
                    break;
                case 126:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Transaction Not Found (Terminal Error) ";
                    recieved.HasError = true;
                    recieved.ErrorCode = 126;
                    break;
                case 127:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Card Reader Or Get Pin Time out(Terminal Error)";
                    recieved.HasError = true;
                    recieved.ErrorCode = 127;
                    break;
                case 128:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Transaction Cancel By User(Terminal Error)";
                    recieved.HasError = true;
                    recieved.ErrorCode = 128;
                    break;
                case 129:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Other Error(Terminal Error)";
                    recieved.HasError = true;
                    recieved.ErrorCode = 129;
                    break;
                case 999:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : cancel by pos";
                    recieved.HasError = true;
                    recieved.ErrorCode = 129;
                    break;
                case 130:
                    recieved = new RecievedData();
                    // Code 130 is the last one that handleTransactionStatus can reach through its
                    // status-byte branches.
                    recieved.ErrorMessage = "خطا : Other Error(NO Print Paper Available)";
                    recieved.HasError = true;
                    recieved.ErrorCode = 130;
                    break;
                case 131:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Invalid Price(Incorrect Format)";
                    recieved.HasError = true;
                    recieved.ErrorCode = 131;
                    break;
                // postProcess passes 132 whenever reading the reply throws, so this message also
                // covers closed connections and rejected lengths, not only timeouts.
                case 132:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : TimeOut"; //TimeOut
                    recieved.HasError = true;
                    recieved.ErrorCode = 132;
                    break;
                case 133:
                    recieved = new RecievedData();
                    recieved.ErrorMessage = "خطا : Pos Disconnected";
                    recieved.HasError = true;
                    recieved.ErrorCode = 133;
                    break;

            }
            return recieved;
        }

        /// <summary>
        /// Looks for a status in a complete frame and maps the first match to an error through
        /// setErrorTransactionStatus. The frame needs at least 23 bytes, and frames from
        /// postProcess always have at least 36. When nothing matches, it returns a new RecievedData
        /// with no fields set here. postProcess calls it only when no earlier error was found.
        /// </summary>
        RecievedData handleTransactionStatus(byte[] receivedData)
        {
            RecievedData taransactionStatus = new RecievedData();
            int errorNum = 0;
            // Each byte is compared through its decimal text, so byte value 3 matches "3"; this is
            // the same as comparing the byte with the number. Bytes 4 and 5 are header bytes
            // copied in by postProcess. The value pair 3,99 is tested before the status bytes, so
            // it wins even when a status triple is also present.
            if ((receivedData[4].ToString() == "3" && receivedData[5].ToString() == "99"))
            {
                // Converting the enum gives its underlying value as a short, which becomes the
                // switch value in setErrorTransactionStatus.
                errorNum = Convert.ToInt16(errorTypes2.CancelByPos);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);

            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "48" && receivedData[22].ToString() == "50"))
            {
                // Offsets 20 to 22, the fifth to seventh bytes after the header, hold a three-byte
                // status. Each branch tests one exact triple; for example, 48,48,50 selects
                // AlreadyReversed.
                errorNum = Convert.ToInt16(errorTypes2.AlreadyReversed);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);

            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "48" && receivedData[22].ToString() == "51"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InvalidMerchant);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);

            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "48" && receivedData[22].ToString() == "57"))
            {
                errorNum = Convert.ToInt16(errorTypes2.SystemBusy);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);

            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "49" && receivedData[22].ToString() == "50"))
            {
                // Triples with 49 in the middle byte continue the first group; every triple up to
                // the branch for 49,50,48 starts with 48.
                errorNum = Convert.ToInt16(errorTypes2.TransactionInvalid);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);



            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "49" && receivedData[22].ToString() == "51"))
            {
                errorNum = Convert.ToInt16(errorTypes2.IncorrectAmount);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "49" && receivedData[22].ToString() == "52"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InvalidCardNumber);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "49" && receivedData[22].ToString() == "57"))
            {
                errorNum = Convert.ToInt16(errorTypes2.ReenterTransaction);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "53"))
            {
                errorNum = Convert.ToInt16(errorTypes2.RecordNotFound);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "51" && receivedData[22].ToString() == "48"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InvalidRequiredData);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "51" && receivedData[22].ToString() == "49"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InvalidAquirer);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "51" && receivedData[22].ToString() == "51"))
            {
                errorNum = Convert.ToInt16(errorTypes2.ExpiredCard33);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "51" && receivedData[22].ToString() == "52"))
            {
                errorNum = Convert.ToInt16(errorTypes2.NotApproval);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "51" && receivedData[22].ToString() == "54"))
            {
                errorNum = Convert.ToInt16(errorTypes2.RestrictedCard36);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "51" && receivedData[22].ToString() == "56"))
            {
                errorNum = Convert.ToInt16(errorTypes2.ExceededPinRetry);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "51" && receivedData[22].ToString() == "57"))
            {
                errorNum = Convert.ToInt16(errorTypes2.UnrecognizedAccountInfo);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "52" && receivedData[22].ToString() == "49"))
            {
                errorNum = Convert.ToInt16(errorTypes2.LostCard);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "52" && receivedData[22].ToString() == "51"))
            {
                errorNum = Convert.ToInt16(errorTypes2.StolenCard);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "53" && receivedData[22].ToString() == "49"))
            {
                // Example: 48,53,49 at offsets 20 to 22 reaches this branch and returns what
                // setErrorTransactionStatus builds for errorTypes2.InsufficientFunds.
                errorNum = Convert.ToInt16(errorTypes2.InsufficientFunds);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "53" && receivedData[22].ToString() == "52"))
            {
                errorNum = Convert.ToInt16(errorTypes2.ExpiredCard54);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "53" && receivedData[22].ToString() == "53"))
            {
                errorNum = Convert.ToInt16(errorTypes2.IncorrectPIN);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "53" && receivedData[22].ToString() == "54"))
            {
                errorNum = Convert.ToInt16(errorTypes2.NoCardRecord);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }

            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "53" && receivedData[22].ToString() == "55"))
            {
                errorNum = Convert.ToInt16(errorTypes2.ServiceNotAllowedOnCard);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "53" && receivedData[22].ToString() == "56"))
            {
                errorNum = Convert.ToInt16(errorTypes2.CardNotAllowedOnTerminal);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "54" && receivedData[22].ToString() == "49"))
            {
                errorNum = Convert.ToInt16(errorTypes2.WithdrawalAmount);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "54" && receivedData[22].ToString() == "50"))
            {
                errorNum = Convert.ToInt16(errorTypes2.RestrictedCard62);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "54" && receivedData[22].ToString() == "53"))
            {
                errorNum = Convert.ToInt16(errorTypes2.RestrictedWithdrawalNo);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "54" && receivedData[22].ToString() == "54"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InactiveAccount);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "54" && receivedData[22].ToString() == "55"))
            {
                errorNum = Convert.ToInt16(errorTypes2.CaptureCard);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "54" && receivedData[22].ToString() == "56"))
            {
                errorNum = Convert.ToInt16(errorTypes2.ReceivedTooLate);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "55" && receivedData[22].ToString() == "53"))
            {
                errorNum = Convert.ToInt16(errorTypes2.ExceededPasswordRetry);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "55" && receivedData[22].ToString() == "54"))
            {
                errorNum = Convert.ToInt16(errorTypes2.IncorrectInterchangeAmount);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "55" && receivedData[22].ToString() == "55"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InvalidWorkingDay);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "55" && receivedData[22].ToString() == "56"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InactiveCard);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "55" && receivedData[22].ToString() == "57"))
            {
                errorNum = Convert.ToInt16(errorTypes2.UndefinedAccount);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "56" && receivedData[22].ToString() == "48"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InternalError);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "56" && receivedData[22].ToString() == "52"))
            {
                errorNum = Convert.ToInt16(errorTypes2.NoResponse);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "57" && receivedData[22].ToString() == "48"))
            {
                errorNum = Convert.ToInt16(errorTypes2.CutoffInProgress);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "57" && receivedData[22].ToString() == "49"))
            {
                // This branch maps to errorTypes2.TimeOut, which is a different enum member from
                // the code 132 that postProcess uses for failed reads.
                errorNum = Convert.ToInt16(errorTypes2.TimeOut);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "57" && receivedData[22].ToString() == "50"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InvalidCardIssuer);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "57" && receivedData[22].ToString() == "51"))
            {
                errorNum = Convert.ToInt16(errorTypes2.IncompleteTransaction);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "57" && receivedData[22].ToString() == "52"))
            {
                errorNum = Convert.ToInt16(errorTypes2.DuplicateMessage);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "57" && receivedData[22].ToString() == "53"))
            {
                errorNum = Convert.ToInt16(errorTypes2.IncorrectOldPIN);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "57" && receivedData[22].ToString() == "55"))
            {
                errorNum = Convert.ToInt16(errorTypes2.AllChargeSold);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "57" && receivedData[22].ToString() == "56"))
            {
                errorNum = Convert.ToInt16(errorTypes2.ChargeNotAvailable);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "48" && receivedData[21].ToString() == "57" && receivedData[22].ToString() == "57"))
            {
                errorNum = Convert.ToInt16(errorTypes2.IncorrectBillPaymentID);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "48"))
            {
                // Triples that start with 49 form the second group: 49,50,48 through 49,50,57, and
                // then 49,51,48.
                errorNum = Convert.ToInt16(errorTypes2.InvalidTransactionAmountTE);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "49"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InvalidTerminalPasswordTE);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "50"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InvalidBillIDTE);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "51"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InvalidPaymentIDTE);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "52"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InsufficientTransactionDataTE);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "53"))
            {
                errorNum = Convert.ToInt16(errorTypes2.InvalideVoucherCodeTE);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "54"))
            {
                errorNum = Convert.ToInt16(errorTypes2.TransactionNotFoundTE);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "55"))
            {
                errorNum = Convert.ToInt16(errorTypes2.CardReaderOrGetPinTimeoutTE);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "56"))
            {
                errorNum = Convert.ToInt16(errorTypes2.TransactionCancelByUserTE);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "50" && receivedData[22].ToString() == "57"))
            {
                errorNum = Convert.ToInt16(errorTypes2.OtherErrorTE);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            else if ((receivedData[20].ToString() == "49" && receivedData[21].ToString() == "51" && receivedData[22].ToString() == "48"))
            {
                // Last branch. Any triple not listed above, and any frame without 3,99 in bytes 4
                // and 5, falls through with no match.
                errorNum = Convert.ToInt16(errorTypes2.NoPrintPaperAvailable);
                taransactionStatus = this.setErrorTransactionStatus(errorNum);
            }
            // postProcess copies this result's fields into the parsed reply unless the parser
            // refused the frame and this result carries no error.
            return taransactionStatus;
        }

    }



}
