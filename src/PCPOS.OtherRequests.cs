using System;
using System.IO.Ports;
using System.Windows.Forms;
namespace PcPosClassLibrary
{
    public partial class PCPOS
    {
        /// <summary>
        /// cancel transaction
        /// </summary>
        public void cancelTrans()
        {
            // The packet uses the same layout as the other commands but has only the empty serial,
            // the version and the separators, so it has no input to check.
            Console.WriteLine("Start cancel  Transaction Command");
            //************
            readHeader = false;
            byte[] request = new byte[100];
            int j = 4;
            // 1. opration code
            request[j++] = Convert.ToByte('\u000f');
            // 0x0F 0xF8 
            request[j++] = Convert.ToByte('\u00f8');
            request[j++] = Convert.ToByte('\u0001');
            request[j++] = Convert.ToByte('p');
            int ik = 16;
            // 2. serial number is not necessary :has no data
            String strSerial = "";
            // Padding the empty string gives four '0' characters, so the serial field is always
            // exactly 4 bytes and the following offsets are fixed.
            strSerial = strSerial.PadLeft(4, '0');
            System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
            ik = ik + 4;
            // 0x1C is the field separator. Empty fields are still marked by a separator, so the
            // count of 0x1C bytes sets each field's position.
            request[ik++] = Convert.ToByte('\u001c');
            // 4. version
            System.Buffer.BlockCopy(encoding.GetBytes("10"), 0, request, ik, 2);
            // 0x01 0x00 Version 1.0
            ik = ik + 2;
            // 5. indication fields
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            // The length written to bytes 0 to 3 counts only the body from offset 16 onward. The
            // opcode area at 4 to 7 and the untouched zero bytes 8 to 15 are not counted. Here the
            // body is 4 serial digits, 1 separator, 2 version characters and 4 separators, so 11
            // in total.
            ik = ik - 16;
            // The length is split into a high and a low 16-bit half, each written big-endian. For
            // a length of 11 the four bytes are 0, 0, 0, 11. The 100-byte buffer keeps the length
            // far below 65536, so bytes 0 and 1 stay zero.
            int len = (ik / 65536);
            request[0] = Convert.ToByte(len / 256);
            request[1] = Convert.ToByte(len % 256);
            len = (ik % 65536);
            request[2] = Convert.ToByte(len / 256);
            request[3] = Convert.ToByte(len % 256);
            // create Digest and insert to Packet
            addDigestToPacket(request, ik + 16);
            // The count sent is header plus body plus 20 more bytes, 47 here. The packet is
            // therefore only complete once the digest step has filled the bytes after the body.
            sendData(request, ik + 16 + 20);
            //*********************	
            Console.WriteLine("End Cancel  Transaction Command");
        }//end fun
        /// <summary>
        /// Finish Transactions 
        /// </summary>
        public void Finish()
        {
            Console.WriteLine("Start Finish  Transaction Command");
            //************
            readHeader = false;
            byte[] request = new byte[100];
            int j = 4;
            // 1. opration code
            request[j++] = Convert.ToByte('\u000f');
            // 0x0F 0xFF 
            request[j++] = Convert.ToByte('\u00ff');
            request[j++] = Convert.ToByte('E');
            request[j++] = Convert.ToByte('p');
            int ik = 16;
            // 2. serial number is not necessary :has no data
            String strSerial = "";
            strSerial = strSerial.PadLeft(4, '0');
            System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
            ik = ik + 4;
            request[ik++] = Convert.ToByte('\u001c');
            // 4. version
            System.Buffer.BlockCopy(encoding.GetBytes("10"), 0, request, ik, 2);
            // 0x01 0x00 Version 1.0
            ik = ik + 2;
            // 5. indication fields
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            // This has the same framing as the cancel command. Only opcode bytes 2 and 3 differ,
            // so the body is again 11 bytes and 47 bytes are sent.
            ik = ik - 16;
            int len = (ik / 65536);
            request[0] = Convert.ToByte(len / 256);
            request[1] = Convert.ToByte(len % 256);
            len = (ik % 65536);
            request[2] = Convert.ToByte(len / 256);
            request[3] = Convert.ToByte(len % 256);
            // create Digest and insert to Packet
            addDigestToPacket(request, ik + 16);
            sendData(request, ik + 16 + 20);
            //*********************	
            Console.WriteLine("End Finish  Transaction Command");
        }//end fun
        /// <summary>
        /// eVoucher With Default Time 60 Second
        /// </summary>
        /// <param name="voucherOperator"></param>
        /// <param name="price"></param>
        public void eVoucher(int voucherOperator, int price)
        {
            // Zero or negative prices skip the packet and report error 131 through the
            // data-received event instead. Positive values other than 1, 2, 5, 10 and 50 raise
            // the same error further down and return.
            if (price> 0)
            {
                readHeader = false;
                byte[] request = new byte[100];
                int j = 4;
                // 1. opration code
                request[j++] = Convert.ToByte('\u0002');
                request[j++] = Convert.ToByte('\u00f9');
                request[j++] = Convert.ToByte('R');
                request[j++] = Convert.ToByte('v');
                int ik = 16;
                // 2. serial number is not necessary :has no data
                String strSerial = "";
                strSerial = strSerial.PadLeft(4, '0');
                System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
                ik = ik + 4;
                // 3. Select Operator
                if (voucherOperator == 1)
                {
                    // Operator 1 and operator 2 each write a fixed 4-character code. The offset
                    // advances by 4 after the branch whatever the operator value is.
                    System.Buffer.BlockCopy(encoding.GetBytes("9912"), 0, request, ik, 4);
                }
                else if (voucherOperator == 2)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("9935"), 0, request, ik, 4);
                }
                ik = ik + 4;
                request[ik++] = Convert.ToByte('\u001c');
                // 4. Set Price
                if (price == 1)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("10000"), 0, request, ik, 5);
                    ik = ik + 5;
                }
                else if (price == 2)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("20000"), 0, request, ik, 5);
                    ik = ik + 5;
                }
                else if (price == 5)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("50000"), 0, request, ik, 5);
                    ik = ik + 5;
                }
                else if (price == 10)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("100000"), 0, request, ik, 6);
                    ik = ik + 6;
                }
                else if (price == 50)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("500000"), 0, request, ik, 6);
                    ik = ik + 6;
                }
                else
                {
                    // Nothing is sent: the price is invalid, so error 131 is raised.
                    OnDataRecieved(new DataRecievedArgs() { recievedData = setErrorTransactionStatus(131) });
                    return;
                }// end if else 
                // 5. indication fields
                request[ik++] = Convert.ToByte('\u001c');
                request[ik++] = Convert.ToByte('\u001c');
                request[ik++] = Convert.ToByte('\u001c');
                request[ik++] = Convert.ToByte('\u001c');
                ik = ik - 16;
                int len = (ik / 65536);
                request[0] = Convert.ToByte(len / 256);
                request[1] = Convert.ToByte(len % 256);
                len = (ik % 65536);
                request[2] = Convert.ToByte(len / 256);
                request[3] = Convert.ToByte(len % 256);
                // create Digest and insert to Packet
                addDigestToPacket(request, ik + 16);
                sendData(request, ik + 16 + 20);
            }//end if price > 0
            else
            {
                // if command Response has Error
                // excute user define code
                RecievedData dataRecieved = new RecievedData();
                dataRecieved.HasError = true;
                dataRecieved.ErrorCode = 131;
                dataRecieved.ErrorMessage = "خطا : Invalid Price(Incorrect Format)";
                if (dataRecieved.HasError == true && sp != null)
                {
                    // Pending serial input is dropped before the error is raised, so stale bytes
                    // are not read as the response to the next command. The HasError test is
                    // always true at this point. In LAN mode there is no port to discard.
                    sp.DiscardInBuffer();
                }
                // Callers receive local validation errors through the same event as terminal
                // responses, marked with HasError and code 131.
                OnDataRecieved(new DataRecievedArgs() { recievedData = dataRecieved });
            }//end else
        }//end fun
         /// <summary>
         /// eVoucher
         /// </summary>
         /// <param name="voucherOperator"></param>
         /// <param name="price"></param>
         /// <param name="timeout"></param>
        public void eVoucher(int voucherOperator, int price, String timeout)
        {
            if (price > 0)
            {
                readHeader = false;
                byte[] request = new byte[100];
                int j = 4;
                // 1. opration code
                request[j++] = Convert.ToByte('\u0002');
                request[j++] = Convert.ToByte('\u00f9');
                request[j++] = Convert.ToByte('R');
                request[j++] = Convert.ToByte('v');
                int ik = 16;
                // 2. serial number is not necessary :has no data
                String strSerial = "";
                strSerial = strSerial.PadLeft(4, '0');
                System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
                ik = ik + 4;
                // 3. Select Operator
                if (voucherOperator == 1)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("9912"), 0, request, ik, 4);
                }
                else if (voucherOperator == 2)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("9935"), 0, request, ik, 4);
                }
                ik = ik + 4;
                request[ik++] = Convert.ToByte('\u001c');
                // 4. Set Price
                if (price == 1)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("10000"), 0, request, ik, 5);
                    ik = ik + 5;
                }
                else if (price == 2)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("20000"), 0, request, ik, 5);
                    ik = ik + 5;
                }
                else if (price == 5)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("50000"), 0, request, ik, 5);
                    ik = ik + 5;
                }
                else if (price == 10)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("100000"), 0, request, ik, 6);
                    ik = ik + 6;
                }
                else if (price == 50)
                {
                    System.Buffer.BlockCopy(encoding.GetBytes("500000"), 0, request, ik, 6);
                    ik = ik + 6;
                }
                else
                {
                    OnDataRecieved(new DataRecievedArgs() { recievedData = setErrorTransactionStatus(131) });
                    return;
                }// end if else 
                 // 5. indication fields
                request[ik++] = Convert.ToByte('\u001c');
                // Indication fields for Timeout
                request[ik++] = Convert.ToByte('\u001c');
                request[ik++] = Convert.ToByte('\u001c');
                request[ik++] = Convert.ToByte('\u001c');
                request[ik++] = Convert.ToByte('\u001c');
                // 6. for Timeout (second)

                int Timeout = Convert.ToInt32(timeout);

                // The timeout is written as 4 big-endian bytes, as two 16-bit halves. 60 gives 0,
                // 0, 0, 60 and 70000 gives 0, 1, 0x11, 0x70. A negative timeout gives negative
                // parts, and Convert.ToByte throws OverflowException on them.
                int numberToCalculate = Timeout / 65536;

                request[ik++] = Convert.ToByte(numberToCalculate / 256);

                request[ik++] = Convert.ToByte(numberToCalculate % 256);

                numberToCalculate = (Timeout % 65536);

                request[ik++] = Convert.ToByte(numberToCalculate / 256);

                request[ik++] = Convert.ToByte(numberToCalculate % 256);
                // 7. update Len and calculate L0 L1 L2 L3
                ik = ik - 16;
                int len = (ik / 65536);
                request[0] = Convert.ToByte(len / 256);
                request[1] = Convert.ToByte(len % 256);
                len = (ik % 65536);
                request[2] = Convert.ToByte(len / 256);
                request[3] = Convert.ToByte(len % 256);
                // create Digest and insert to Packet
                addDigestToPacket(request, ik + 16);
                sendData(request, ik + 16 + 20);
            }//end if price > 0
            else
            {
                // if command Response has Error
                // excute user define code
                RecievedData dataRecieved = new RecievedData();
                dataRecieved.HasError = true;
                dataRecieved.ErrorCode = 131;
                dataRecieved.ErrorMessage = "خطا : Invalid Price(Incorrect Format)";
                if (dataRecieved.HasError == true && sp != null)
                {
                    sp.DiscardInBuffer();
                }
                OnDataRecieved(new DataRecievedArgs() { recievedData = dataRecieved });
            }//end else
        }
         /// <summary>
         /// balance Enquiry with Default Time 60 Second
         /// </summary>
         //*******************************************************************
        public void BalanceEnquiry()
        {
            //*************************************************************************
            readHeader = false;
            byte[] request = new byte[100];
            int j = 4;
            // 1. opration code
            request[j++] = Convert.ToByte('\u0002');
            request[j++] = Convert.ToByte('\u00f9');
            request[j++] = Convert.ToByte('Y');
            request[j++] = Convert.ToByte('b');
            int ik = 16;
            // 2. serial number is not necessary :has no data
            String strSerial = "";
            strSerial = strSerial.PadLeft(4, '0');
            System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
            ik = ik + 4;
             //3. Signal
            request[ik++] = Convert.ToByte('\u001c');
             //? for Connect or ?  for Disconnect
            System.Buffer.BlockCopy(encoding.GetBytes("0"), 0, request, ik, 1);
            ik++;
            // 5. indication fields
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            // The body is 4 serial digits, 1 separator, 1 signal character and 4 separators, 10
            // bytes in total. That gives length bytes 0, 0, 0, 10 and 46 bytes sent.
            ik = ik - 16;
            int len = (ik / 65536);
            request[0] = Convert.ToByte(len / 256);
            request[1] = Convert.ToByte(len % 256);
            len = (ik % 65536);
            request[2] = Convert.ToByte(len / 256);
            request[3] = Convert.ToByte(len % 256);
            // create Digest and insert to Packet
            addDigestToPacket(request, ik + 16);
            sendData(request, ik + 16 + 20);
            //*********************
        }//end fun
         /// <summary>
         /// balance Enquiry with define time
         /// </summary>
         /// <param name="timeout"></param>
        public void BalanceEnquiry(String timeout)
        {
            //*************************************************************************
            readHeader = false;
            byte[] request = new byte[100];
            int j = 4;
            // 1. opration code
            request[j++] = Convert.ToByte('\u0002');
            request[j++] = Convert.ToByte('\u00f9');
            request[j++] = Convert.ToByte('Y');
            request[j++] = Convert.ToByte('b');
            int ik = 16;
            // 2. serial number is not necessary :has no data
            String strSerial = "";
            strSerial = strSerial.PadLeft(4, '0');
            System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
            ik = ik + 4;
            //3. Signal
            request[ik++] = Convert.ToByte('\u001c');
            //? for Connect or ?  for Disconnect
            System.Buffer.BlockCopy(encoding.GetBytes("0"), 0, request, ik, 1);
            ik++;
            // 5. indication fields
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            // Indication fields for Timeout
            request[ik++] = Convert.ToByte('\u001c');
            // 6. for Timeout (second)

            int Timeout = Convert.ToInt32(timeout);

            int numberToCalculate = Timeout / 65536;

            request[ik++] = Convert.ToByte(numberToCalculate / 256);

            request[ik++] = Convert.ToByte(numberToCalculate % 256);

            numberToCalculate = (Timeout % 65536);

            request[ik++] = Convert.ToByte(numberToCalculate / 256);

            request[ik++] = Convert.ToByte(numberToCalculate % 256);

            ik = ik - 16;
            int len = (ik / 65536);
            request[0] = Convert.ToByte(len / 256);
            request[1] = Convert.ToByte(len % 256);
            len = (ik % 65536);
            request[2] = Convert.ToByte(len / 256);
            request[3] = Convert.ToByte(len % 256);
            // create Digest and insert to Packet
            addDigestToPacket(request, ik + 16);
            sendData(request, ik + 16 + 20);
            //*********************
        }//end fun
         /// <summary>
         /// refund or Returning Payment
         /// </summary>
         /// <param name="terminalPassword">Terminal Password</param>
         /// <param name="sequenceNumber">Sequence Number or Customer Transaction Number</param>
        public void Refund(String terminalPassword, int sequenceNumber)
        {
            //*************************************************************************
            readHeader = false;
            byte[] request = new byte[100];
            int j = 4;
            // 1. opration code
            request[j++] = Convert.ToByte('\u0002');
            request[j++] = Convert.ToByte('\u00f9');
            request[j++] = Convert.ToByte('D');
            request[j++] = Convert.ToByte('r');
            int ik = 16;
            // 2. serial number is not necessary :has no data
            String strSerial = "";
            strSerial = strSerial.PadLeft(4, '0');
            System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
            ik = ik + 4;
             //3. Signal
            request[ik++] = Convert.ToByte('\u001c');
             //? for Connect or ?  for Disconnect
            System.Buffer.BlockCopy(encoding.GetBytes("0"), 0, request, ik, 1);
            ik++;
            // Indication fields for Sequence Number
            request[ik++] = Convert.ToByte('\u001c'); //0x1C
            //4.Original Sequence Number(SN)
            request[ik++] = Convert.ToByte('\u001c'); //0x1C
            request[ik++] = Convert.ToByte('\u001c'); //0x1C
            // 5. sequenceNumber
            String strSequenceNumber = sequenceNumber.ToString();
            // The sequence number is left-padded to at least 4 digits, so 7 becomes "0007". Longer
            // numbers keep their full width, so 123456 takes 6 bytes and shifts the password
            // field.
            strSequenceNumber = strSequenceNumber.PadLeft(4, '0');
            System.Buffer.BlockCopy(encoding.GetBytes(strSequenceNumber), 0, request, ik, strSequenceNumber.Length);
            ik = ik + strSequenceNumber.Length;
            // Indication fields for terminalPassword
            request[ik++] = Convert.ToByte('\u001c'); //0x1C
            //6. terminalPassword
            System.Buffer.BlockCopy(encoding.GetBytes(terminalPassword), 0, request, ik, terminalPassword.Length);
            ik = ik + terminalPassword.Length;
            // No separators follow the password, so the body ends with its last byte. For sequence
            // 7 and a 4-character password the body is 6 + 3 + 4 + 1 + 4 = 18 bytes.
            ik = ik - 16;
            int len = (ik / 65536);
            request[0] = Convert.ToByte(len / 256);
            request[1] = Convert.ToByte(len % 256);
            len = (ik % 65536);
            request[2] = Convert.ToByte(len / 256);
            request[3] = Convert.ToByte(len % 256);
            // create Digest and insert to Packet
            addDigestToPacket(request, ik + 16);
            sendData(request, ik + 16 + 20);
            //*********************

        }//end fun
         /// <summary>
         /// Bill Payment
         /// </summary>
         /// <param name="billId">Bill identifier name</param>
         /// <param name="billPaymentId">Payment ID</param>
        public void BillPayment(String billId, String billPaymentId)
        {
            // A bill id that is null, not a number, or 0 or less takes the error branch with code
            // 131.
            if (long.TryParse(billId, out long id) && id > 0)
            {
                //*************************************************************************
                readHeader = false;
                byte[] request = new byte[100];
                int j = 4;
                // 1. opration code
                request[j++] = Convert.ToByte('\u0002');
                request[j++] = Convert.ToByte('\u00f9');
                request[j++] = Convert.ToByte('L');
                request[j++] = Convert.ToByte('b');
                int ik = 16;
                // 2. serial number is not necessary :has no data
                String strSerial = "";
                strSerial = strSerial.PadLeft(4, '0');
                System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
                ik = ik + 4;
                //3. Signal
                request[ik++] = Convert.ToByte('\u001c');
                //? for Connect or ?  for Disconnect
                System.Buffer.BlockCopy(encoding.GetBytes("0"), 0, request, ik, 1);
                ik++;
                // Indication fields for BillId
                request[ik++] = Convert.ToByte('\u001c'); 
                //7.1.  Bill Identifier
                System.Buffer.BlockCopy(encoding.GetBytes(billId), 0, request, ik, billId.Length);
                ik = ik + billId.Length;
                // Indication fields for billPaymentId
                request[ik++] = Convert.ToByte('\u001c'); 
                //7.2.  Payment ID
                System.Buffer.BlockCopy(encoding.GetBytes(billPaymentId), 0, request, ik, billPaymentId.Length);
                ik = ik + billPaymentId.Length;
                // Indication fields for Sequence Number
                request[ik++] = Convert.ToByte('\u001c'); 
                // Indication fields for Sequence Number
                request[ik++] = Convert.ToByte('\u001c');
                ik = ik - 16;
                int len = (ik / 65536);
                request[0] = Convert.ToByte(len / 256);
                request[1] = Convert.ToByte(len % 256);
                len = (ik % 65536);
                request[2] = Convert.ToByte(len / 256);
                request[3] = Convert.ToByte(len % 256);
                // create Digest and insert to Packet
                addDigestToPacket(request, ik + 16);
                sendData(request, ik + 16 + 20);
            }//end if Error
            else
            {
                // if command Response has Error
                // excute user define code
                RecievedData dataRecieved = new RecievedData();
                dataRecieved.HasError = true;
                dataRecieved.ErrorCode = 131;
                // The bill checks reuse the same code 131 and message as the voucher price check.
                dataRecieved.ErrorMessage = "خطا : Invalid Price(Incorrect Format)";
                if (dataRecieved.HasError == true && sp != null)
                {
                    sp.DiscardInBuffer();
                }
                OnDataRecieved(new DataRecievedArgs() { recievedData = dataRecieved });
            }//end if Error
             //*********************
        }//end fun
        /// <summary>
        /// Bill Payment
        /// </summary>
        /// <param name="billId">Bill identifier name</param>
        /// <param name="billPaymentId">Payment ID</param>
        /// <param name="timeout">Time Out (second)</param>
        public void BillPayment(String billId, String billPaymentId, String timeout)
        {
            // The check on the bill id happens before any timeout parsing, so a bad timeout string
            // only throws once the bill id has passed.
            if (long.TryParse(billId, out long id) && id > 0)
            {
                //*************************************************************************
                readHeader = false;
                byte[] request = new byte[100];
                int j = 4;
                // 1. opration code
                request[j++] = Convert.ToByte('\u0002');
                request[j++] = Convert.ToByte('\u00f9');
                request[j++] = Convert.ToByte('L');
                request[j++] = Convert.ToByte('b');
                int ik = 16;
                // 2. serial number is not necessary :has no data
                String strSerial = "";
                strSerial = strSerial.PadLeft(4, '0');
                System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
                ik = ik + 4;
                //3. Signal
                request[ik++] = Convert.ToByte('\u001c');
                //? for Connect or ?  for Disconnect
                System.Buffer.BlockCopy(encoding.GetBytes("0"), 0, request, ik, 1);
                ik++;
                // Indication fields for BillId
                request[ik++] = Convert.ToByte('\u001c'); 
                //7.1.  Bill Identifier
                System.Buffer.BlockCopy(encoding.GetBytes(billId), 0, request, ik, billId.Length);
                ik = ik + billId.Length;
                // Indication fields for billPaymentId
                request[ik++] = Convert.ToByte('\u001c');
                //7.2.  Payment ID
                System.Buffer.BlockCopy(encoding.GetBytes(billPaymentId), 0, request, ik, billPaymentId.Length);
                ik = ik + billPaymentId.Length;
                // Indication fields for Sequence Number
                request[ik++] = Convert.ToByte('\u001c');
                request[ik++] = Convert.ToByte('\u001c');
                // Indication fields for Timeout
                request[ik++] = Convert.ToByte('\u001c');
                // 6. for Timeout (second)

                int Timeout = Convert.ToInt32(timeout);

                int numberToCalculate = Timeout / 65536;

                request[ik++] = Convert.ToByte(numberToCalculate / 256);

                request[ik++] = Convert.ToByte(numberToCalculate % 256);

                numberToCalculate = (Timeout % 65536);

                request[ik++] = Convert.ToByte(numberToCalculate / 256);

                request[ik++] = Convert.ToByte(numberToCalculate % 256);

                ik = ik - 16;
                int len = (ik / 65536);
                request[0] = Convert.ToByte(len / 256);
                request[1] = Convert.ToByte(len % 256);
                len = (ik % 65536);
                request[2] = Convert.ToByte(len / 256);
                request[3] = Convert.ToByte(len % 256);
                // create Digest and insert to Packet
                addDigestToPacket(request, ik + 16);
                sendData(request, ik + 16 + 20);
            }//end if Error
            else
            {
                // if command Response has Error
                // excute user define code
                RecievedData dataRecieved = new RecievedData();
                dataRecieved.HasError = true;
                dataRecieved.ErrorCode = 131;
                dataRecieved.ErrorMessage = "خطا : Invalid Price(Incorrect Format)";
                if (dataRecieved.HasError == true && sp != null)
                {
                    sp.DiscardInBuffer();
                }
                OnDataRecieved(new DataRecievedArgs() { recievedData = dataRecieved });
            }//end if Error
             //*********************
        }//end fun
         /// <summary>
         /// Balance Verification in Terminal (this is not bank return real balnce from Bank)
         /// </summary>
         /// <param name="terminalPassword"></param>
        public void MerchantBalance(String terminalPassword)
        {
            //*************************************************************************
            readHeader = false;
            byte[] request = new byte[100];
            int j = 4;
            // 1. opration code
            request[j++] = Convert.ToByte('\u0002');
            request[j++] = Convert.ToByte('\u00f9');
            request[j++] = Convert.ToByte('T');
            request[j++] = Convert.ToByte('m');
            int ik = 16;
            // 2. serial number is not necessary :has no data
            String strSerial = "";
            strSerial = strSerial.PadLeft(4, '0');
            System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
            ik = ik + 4;
             //3. Signal
            request[ik++] = Convert.ToByte('\u001c');
             //? for Connect or ?  for Disconnect
            System.Buffer.BlockCopy(encoding.GetBytes("0"), 0, request, ik, 1);
            ik++;
            // 5. indication fields
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            request[ik++] = Convert.ToByte('\u001c');
            // 6 terminalPassword
            System.Buffer.BlockCopy(encoding.GetBytes(terminalPassword), 0, request, ik, terminalPassword.Length);
            ik = ik + terminalPassword.Length;
            ik = ik - 16;
            int len = (ik / 65536);
            request[0] = Convert.ToByte(len / 256);
            request[1] = Convert.ToByte(len % 256);
            len = (ik % 65536);
            request[2] = Convert.ToByte(len / 256);
            request[3] = Convert.ToByte(len % 256);
            // create Digest and insert to Packet
            addDigestToPacket(request, ik + 16);
            sendData(request, ik + 16 + 20);
            //*********************
        }//end fun
        /// <summary>
        /// This matches the single-argument overload, with a separator and a 4-byte big-endian
        /// timeout appended after the password. The body is 10 + password length + 5 bytes.
        /// </summary>
        public void MerchantBalance(String terminalPassword, String timeout)
        {
            //*************************************************************************
            readHeader = false;
            byte[] request = new byte[100];
            int j = 4;
            // 1. opration code
            request[j++] = Convert.ToByte('\u0002');
            request[j++] = Convert.ToByte('\u00f9');
            request[j++] = Convert.ToByte('T');
            request[j++] = Convert.ToByte('m');
            int ik = 16;
            // 2. serial number is not necessary :has no data
            String strSerial = "";
            strSerial = strSerial.PadLeft(4, '0');
            System.Buffer.BlockCopy(encoding.GetBytes(strSerial), 0, request, ik, 4);
            ik = ik + 4;
            //3. Signal
            request[ik++] = Convert.ToByte('\u001c');
            //? for Connect or ?  for Disconnect
            System.Buffer.BlockCopy(encoding.GetBytes("0"), 0, request, ik, 1);
            ik++;
            // Indication fields for terminalPassword
            request[ik++] = Convert.ToByte('\u001c'); //0x1C
            request[ik++] = Convert.ToByte('\u001c'); //0x1C
            request[ik++] = Convert.ToByte('\u001c'); //0x1C
            request[ik++] = Convert.ToByte('\u001c'); //0x1C
            // 6 terminalPassword
             System.Buffer.BlockCopy(encoding.GetBytes(terminalPassword), 0, request, ik, terminalPassword.Length);
            // The timeout must follow the password, so its offset depends on the password length.
            ik = ik + terminalPassword.Length;
            // Indication fields for Timeout
            request[ik++] = Convert.ToByte('\u001c');
            // 6. for Timeout (second)

            int Timeout = Convert.ToInt32(timeout);

            int numberToCalculate = Timeout / 65536;

            request[ik++] = Convert.ToByte(numberToCalculate / 256);

            request[ik++] = Convert.ToByte(numberToCalculate % 256);

            numberToCalculate = (Timeout % 65536);

            request[ik++] = Convert.ToByte(numberToCalculate / 256);

            request[ik++] = Convert.ToByte(numberToCalculate % 256);

            ik = ik - 16;
            int len = (ik / 65536);
            request[0] = Convert.ToByte(len / 256);
            request[1] = Convert.ToByte(len % 256);
            len = (ik % 65536);
            request[2] = Convert.ToByte(len / 256);
            request[3] = Convert.ToByte(len % 256);
            // create Digest and insert to Packet
            addDigestToPacket(request, ik + 16);
            sendData(request, ik + 16 + 20);
            //*********************
        }//end fun



    }//end class
}//end class space
