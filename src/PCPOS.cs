/*
 * Drives a payment terminal over a serial port or a TCP connection by building framed request
 * packets, sending them, and turning the terminal's replies into RecievedData objects. Each
 * request is a 16-byte header, then payload fields separated by byte 28, then a 20-byte SHA-1
 * digest of header and payload. The header's first four bytes hold the big-endian payload length
 * and its next bytes name the request type. Serial replies go through sp_DataReceived, which reads
 * the header, waits for payload plus digest, parses them and raises DataRecieved. The Sync methods
 * store their arguments in fields, and doTransaction sends the matching request and waits on
 * DataRecieved for the reply, polling the port itself in serial mode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Net.Sockets;

namespace PcPosClassLibrary
{
    public partial class PCPOS : IDisposable
    {
        #region Fields
        /// <summary>
        /// Backing delegate for DataRecieved; it is written only through compare-and-swap in the
        /// accessors below, so subscriptions made from several threads do not lose each other.
        /// </summary>
        private DataRecievedEventHandler dataRecievedHandler;

        public event DataRecievedEventHandler DataRecieved
        {
            // Lock-free subscribe: reads the current delegate, builds the combined one and swaps
            // it in only if the field still holds what was read. If another thread changed it
            // meanwhile, CompareExchange returns the newer value and the loop retries with it.
            add
            {
                DataRecievedEventHandler handlers;
                DataRecievedEventHandler comparand = this.dataRecievedHandler;
                do
                {
                    handlers = comparand;
                    DataRecievedEventHandler combined = (DataRecievedEventHandler)Delegate.Combine(handlers, value);
                    comparand = Interlocked.CompareExchange<DataRecievedEventHandler>(ref this.dataRecievedHandler, combined, handlers);
                }
                while (comparand != handlers);
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the invocation list unchanged.
            remove
            {
                DataRecievedEventHandler handlers;
                DataRecievedEventHandler comparand = this.dataRecievedHandler;
                do
                {
                    handlers = comparand;
                    DataRecievedEventHandler remaining = (DataRecievedEventHandler)Delegate.Remove(handlers, value);
                    comparand = Interlocked.CompareExchange<DataRecievedEventHandler>(ref this.dataRecievedHandler, remaining, handlers);
                }
                while (comparand != handlers);
            }
        }

        /// <summary>
        /// Raises DataRecieved synchronously on the calling thread. That may be the serial port's
        /// event thread, a thread polling in doTransaction, or the thread that called Sale with an
        /// invalid price.
        /// </summary>
        protected virtual void OnDataRecieved(DataRecievedArgs e)
        {
            if (this.dataRecievedHandler != null)
            {
                this.dataRecievedHandler(this, e);
            }
        }

        /// <summary>
        /// Reads and writes the port name of sp; in LAN mode sp is null, so both accessors throw
        /// NullReferenceException.
        /// </summary>
        public string ComPort
        {
            get
            {
                return sp.PortName;
            }
            set
            {
                sp.PortName = value;
            }
        }
        /// <summary>
        /// Created in every mode, but connected only by the LAN constructor or an explicit
        /// connectToPOS call.
        /// </summary>
        public TcpClient client = new TcpClient();
        /// <summary>
        /// Default endpoint values; the LAN constructor overwrites both with its arguments before
        /// connecting.
        /// </summary>
        private string posIP = "10.22.22.194";
        private int posPort = 7000;
        private SerialPort sp;
        /// <summary>
        /// True once a reply header has been read into header but its payload and digest have not
        /// yet been read. It carries that state across separate DataReceived events, and each
        /// request builder resets it before sending.
        /// </summary>
        bool readHeader;
        ASCIIEncoding encoding = new ASCIIEncoding();
        object lockThis = new object();

        /// <summary>
        /// Holds the last reply header read; bytes 0-3 give the payload length and bytes 4-7 are
        /// checked for result codes in sp_DataReceived.
        /// </summary>
        byte[] header = new byte[16];
        byte[] remain = new byte[7];
        /// <summary>
        /// Payload length decoded from header, kept between events while readHeader is true.
        /// </summary>
        int payloadLen;
        /// <summary>
        /// Set only by the LAN constructor; it selects TCP over serial when sending, closing and
        /// waiting.
        /// </summary>
        bool isLan;
        /// <summary>
        /// Set by sendData from the request type bytes, so the receive path picks the parser that
        /// matches the request just sent.
        /// </summary>
        bool isReport;
        string date;
        /// <summary>
        /// price through billPaymentId hold the arguments of the latest Sync call on this instance,
        /// for doTransaction to pass to the request builders.
        /// </summary>
        long price;
        long insuranceId;
        int voucherOperator;
        int vprice;
        string billId;
        string billPaymentId;
        /// <summary>
        /// Seconds doTransaction waits for a reply, reset on each call.
        /// </summary>
        int timeout;
        #endregion
        #region Constructors
        /// <summary>
        /// Event-driven serial mode: replies arrive through SerialPort.DataReceived on a
        /// thread-pool thread. Turning off CheckForIllegalCrossThreadCalls lets handlers touch
        /// Windows Forms controls from that thread without the debugging exception. The port runs
        /// at 9600 baud with DTR and RTS raised, and Open throws if the port cannot be opened.
        /// </summary>
        public PCPOS(string portName)
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            sp = new SerialPort(portName);
            sp.BaudRate = 9600;
            sp.DtrEnable = true;
            sp.RtsEnable = true;
            ComPort = portName;
            sp.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(sp_DataReceived);
            sp.Open();
        }
        /// <summary>
        /// Polling serial mode: no DataReceived handler is attached, so replies are read only when
        /// doTransaction polls the port.
        /// </summary>
        public PCPOS(string portName, bool issync)
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            sp = new SerialPort(portName);
            sp.BaudRate = 9600;
            sp.DtrEnable = true;
            sp.RtsEnable = true;
            ComPort = portName;
            sp.Open();
        }
        /// <summary>
        /// LAN mode: connects at once, so a refused or unreachable endpoint throws from the
        /// constructor; sp stays null.
        /// </summary>
        public PCPOS(int port, string posIp)
        {
            isLan = true;
            posIP = posIp;
            posPort = port;
            connectToPOS(posIP, port);
        }
        #endregion
        #region Destructor
        /// <summary>
        /// Closes the serial port if the instance is collected without Dispose or Close; the TCP
        /// client is not touched here.
        /// </summary>
        ~PCPOS()
        {
            if (sp != null)
            {
                if (sp.IsOpen)
                {
                    sp.Close();
                }
            }
        }
        #endregion
        /// <summary>
        /// Connects the shared client; TcpClient.Connect blocks until it is connected or throws.
        /// </summary>
        public void connectToPOS(string server, int port)
        {
            client.Connect(server, port);
        }
        /// <summary>
        /// The port is set to null only after it is closed, so a port that was already closed stays
        /// referenced. In LAN mode the connection is closed.
        /// </summary>
        public void Dispose()
        {
            // Closes the TCP client only in LAN mode, where it was connected.
            if (isLan)
                client.Close();
            if (sp != null)
            {
                if (sp.IsOpen)
                {
                    sp.Close();
                    sp = null;
                }
            }
        }

        /// <summary>
        /// Unlike Dispose, this leaves sp assigned. Errors from closing the serial port are shown
        /// in a message box instead of being thrown.
        /// </summary>
        public void Close()
        {
            if (isLan)
                client.Close();
            else
            {
                try
                {
                    if (sp.IsOpen)
                        sp.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message,"خطا");
                }
            }
        }

        /// <summary>
        /// Reads one reply from the serial port in two stages: first the 16-byte header, then the
        /// rest once payloadLen + 20 bytes (payload and digest) are buffered. A reply whose body
        /// has not fully arrived stays in the port buffer with readHeader set, and a later event or
        /// poll finishes it. Runs under lockThis, so the DataReceived thread and a doTransaction
        /// poll never read at the same time. The event args are not used, which lets doTransaction
        /// pass null.
        /// </summary>
        private void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int errorCodeInInt = 0;
            RecievedData recievedData = new RecievedData();

            lock (lockThis)
            {
                try
                {
                    Console.WriteLine("bytes to read = " + ((SerialPort)sender).BytesToRead.ToString());
                    // Nothing happens until 16 bytes are buffered. This also covers the body
                    // stage, since payload plus digest is at least 20 bytes.
                    if (((SerialPort)sender).BytesToRead >= 16)
                    {
                        recievedData = new RecievedData();


                        Console.WriteLine("Start to process" + ((SerialPort)sender).BytesToRead.ToString());

                        if (!readHeader)
                        {
                            // Read can return fewer bytes than asked for, so the loop keeps
                            // reading until all 16 header bytes are in.
                            int readBytes = 0;
                            while (readBytes < 16)
                                readBytes += sp.Read(header, readBytes, (16 - readBytes));
                            Console.WriteLine("header read" + ((SerialPort)sender).BytesToRead.ToString());
                            Console.WriteLine("header[0] = " + header[0].ToString());
                            // Big-endian length from bytes 0-3, e.g. 00 00 01 2C gives 1*256 + 44
                            // = 300. A first byte of 128 or more overflows int to a negative
                            // value.
                            payloadLen = header[0] * 256 * 256 * 256 + header[1] * 256 * 256 + header[2] * 256 + header[3];
                            Console.WriteLine("payloadLen = " + payloadLen.ToString());
                            // Rejects negative lengths, and any length so large that payloadLen +
                            // 36 would overflow when the receive buffer is sized. Buffered input
                            // is dropped so the next read starts fresh, and the catch below turns
                            // the throw into an error reply.
                            if (payloadLen < 0 || payloadLen > int.MaxValue - 36)
                            {
                                sp.DiscardInBuffer();
                                throw new InvalidOperationException("Invalid payload length");
                            }
                            //result code handling
                            if (header[4] == 0x01 && header[5] == 0x77)
                            {
                                // Bytes 4-5 equal to 01 77 mark a result code. Bytes 6-7 then pick
                                // errorTypes.Payload for 01 70, errorTypes.Mac for 01 55 and
                                // errorTypes.Other for anything else, each turned into an error
                                // reply by setError.
                                if (header[6] == 0x01 && header[7] == 0x70)
                                {
                                    errorCodeInInt = Convert.ToInt16(errorTypes.Payload);
                                    recievedData = setError(errorCodeInInt);

                                }

                                else if (header[6] == 0x01 && header[7] == 0x55)
                                {
                                    errorCodeInInt = Convert.ToInt16(errorTypes.Mac);
                                    recievedData = setError(errorCodeInInt);

                                }
                                else
                                {
                                    errorCodeInInt = Convert.ToInt16(errorTypes.Other);
                                    recievedData = setError(errorCodeInInt);
                                }


                            }
                            // Set even after an error header, so the body is still read and its
                            // bytes do not stay in front of the next reply.
                            readHeader = true;
                        }


                        // Waits for payload plus the 20-byte digest. If they are not all buffered
                        // yet, readHeader stays true and the method returns, keeping header and
                        // payloadLen for the next call.
                        if (readHeader && sp.BytesToRead >= payloadLen + 20)
                        {
                            readHeader = false;
                            // Rebuilds the whole frame as header, then payload, then digest; e.g.
                            // payloadLen 300 gives a 336-byte buffer with the body starting at
                            // offset 16.
                            byte[] receivedData = new byte[payloadLen + 20 + 16];
                            Buffer.BlockCopy(header, 0, receivedData, 0, 16);
                            int readBytes = 0;
                            while (readBytes < payloadLen + 20)
                                readBytes += sp.Read(receivedData, 16 + readBytes, (payloadLen + 20 - readBytes));

                            Console.WriteLine("receivedData= " + BitConverter.ToString(receivedData));
                            Console.WriteLine("parse response" + ((SerialPort)sender).BytesToRead.ToString());

                            #region Transaction Status
                            // Header errors take precedence; handleTransactionStatus checks the
                            // frame only when the header was clean.
                            if (!recievedData.HasError)
                                recievedData = handleTransactionStatus(receivedData);
                            #endregion
                            #region Handling PosResponse
                            // isReport was set by sendData for the request this reply answers.
                            RecievedData recievedData2 = isReport ? parsResponseReport(receivedData) : parsResponse(receivedData);
                            Console.WriteLine(BitConverter.ToString(receivedData));

                            // The error fields come from the header checks above, else from the
                            // transaction-status pass, unless neither names one and the parser refused
                            // the reply.
                            if (recievedData.HasError || !recievedData2.HasError)
                            {
                                recievedData2.HasError = recievedData.HasError;
                                recievedData2.ErrorCode = recievedData.ErrorCode;
                                recievedData2.ErrorMessage = recievedData.ErrorMessage;
                            }
                            // After an error, leftover input is dropped so stale bytes are not
                            // read as the next header.
                            if (recievedData2.HasError)
                            {

                                sp.DiscardInBuffer();
                            }
                            // Every completed reply, error or not, reaches all subscribers,
                            // including the handler that doTransaction registers.
                            OnDataRecieved(new DataRecievedArgs { recievedData = recievedData2 });
                            Console.WriteLine("processing finiished");
                            #endregion

                        }

                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from reading or parsing, including the invalid-length throw,
                    // become an error reply carrying the exception's message; ErrorCode is not set
                    // here.
                    OnDataRecieved(new DataRecievedArgs {
                        recievedData = new RecievedData { ErrorMessage = ex.Message, HasError = true }
                    });
                }
                Console.WriteLine("end lock");
            }

        }
        /// <summary>
        /// Sends the first length bytes of a built packet over TCP or the serial port. Send
        /// failures are swallowed, so the caller gets no reply and doTransaction ends with its
        /// timeout error.
        /// </summary>
        private void sendData(byte[] data, int length)
        {
            // The reply to a report has a balance section, which only parsResponseReport reads.
            isReport = data[4] == 0x50 && data[5] == 0x50 && data[6] == 0x50 && data[7] == 0x51;
            byte[] b = new byte[length];
            Buffer.BlockCopy(data, 0, b, 0, length);
            // Each byte is written as two hex digits and parsed back, so b ends up holding the
            // same length bytes as data's prefix; e.g. length 47 gives a 94-character string and a
            // 47-byte array.
            string datastring = "";
            for (int i = 0; i < length; i++)
            {
                datastring += String.Format("{0:x2}", b[i]);

            }
            length = datastring.Length / 2;
            b = new byte[length];
            for (int i = 0; i < datastring.Length - 1; i += 2)
            {
                string hh = datastring.Substring(i, 2);
                b[i / 2] = Convert.ToByte(hh, 16);
            }
            try
            {
                if (isLan)
                {
                    NetworkStream ns = client.GetStream();
                    ns.Write(b, 0, b.Length);
                    // Each LAN send starts a new background thread running postProcess, which
                    // raises the TCP reply; as a background thread it does not keep the process
                    // alive.
                    new Thread(postProcess) { IsBackground = true }.Start();
                }
                else
                {
                    // In serial mode the reply is picked up by the DataReceived handler or by
                    // doTransaction's polling.
                    sp.Write(b, 0, b.Length);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hashes the first length bytes (header plus payload) with SHA-1 and writes the 20-byte
        /// digest right after them, so packet must have room for length + 20 bytes.
        /// </summary>
        private void addDigestToPacket(byte[] packet, int length)
        {
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            byte[] digest = sha1.ComputeHash(packet, 0, length);
            sha1.Dispose();
            Buffer.BlockCopy(digest, 0, packet, length, 20);
        }

        /// <summary>
        /// Each Sync method picks an operation code for doTransaction. The LAN and serial branches
        /// both end in the same doTransaction overload, which reads isLan itself.
        /// </summary>
        public RecievedData SyncReport()
        {
            RecievedData recievedData = new RecievedData();
            if (isLan)
                recievedData = doTransactionLan(1);
            else
                recievedData = doTransaction(1);

            return recievedData;
        }
        public RecievedData SyncSale(long price1)
        {
            RecievedData recievedData = new RecievedData();
            // Stored in a field because doTransaction reads the amount from price rather than
            // taking it as an argument.
            price = price1;

            if (isLan)
                recievedData = doTransactionLan(3);
            else
                recievedData = doTransaction(3);

            return recievedData;
        }
        public RecievedData SyncInsurranceSale(long price1 , long insuranceId1 )
        {
            RecievedData recievedData = new RecievedData();
            price = price1;
            insuranceId = insuranceId1;
            if (isLan)
                recievedData = doTransactionLan(4);

            else
                recievedData = doTransaction(4);

            return recievedData;
        }
        public RecievedData SyncReceipt()
        {
            RecievedData recievedData = new RecievedData();
            if (isLan)
                recievedData = doTransactionLan(5);
            else
                recievedData = doTransaction(5);

            return recievedData;
        }
        /// <summary>
        /// Operation 6 takes the same Receipt path as operation 5 in doTransaction.
        /// </summary>
        public RecievedData SyncprintReceipt()
        {
            RecievedData recievedData = new RecievedData();
            if (isLan)
                recievedData = doTransactionLan(6);
            else
                recievedData = doTransaction(6);

            return recievedData;
        }
        /// <summary>
        /// Operations 7 and 8 have no timeout overload; doTransaction calls cancelTrans and Finish
        /// without a timeout either way.
        /// </summary>
        public RecievedData SynccancelTrans()
        {
            RecievedData recievedData = new RecievedData();
            if (isLan)
                recievedData = doTransactionLan(7);
            else
                recievedData = doTransaction(7);

            return recievedData;
        }
        public RecievedData SyncFinish()
        {
            RecievedData recievedData = new RecievedData();

            if (isLan)
                recievedData = doTransactionLan(8);
            else
                recievedData = doTransaction(8);

            return recievedData;
        }
        /// <summary>
        /// The voucher amount goes to vprice, kept apart from the price that sales use.
        /// </summary>
        public RecievedData SynceVoucher(int voucherOperator1, int price1)
        {
            RecievedData recievedData = new RecievedData();
            vprice = price1;
            voucherOperator = voucherOperator1;
            if (isLan)
                recievedData = doTransactionLan(9);
            else
                recievedData = doTransaction(9);

            return recievedData;
        }
        public RecievedData SyncBalanceEnquiry()
        {
            RecievedData recievedData = new RecievedData();
            if (isLan)
                recievedData = doTransactionLan(10);
            else
                recievedData = doTransaction(10);

            return recievedData;
        }
        public RecievedData SyncBillPayment(string billId1,string billPaymentId1)
        {
            RecievedData recievedData = new RecievedData();
            billId = billId1;
            billPaymentId = billPaymentId1;
            if (isLan)
                recievedData = doTransactionLan(11);
            else
                recievedData = doTransaction(11);

            return recievedData;
        }


        /// <summary>
        /// The timeout overloads pass the string both to the request builder, which encodes it in
        /// the packet, and to doTransaction, which waits that many seconds. It must parse as an
        /// int, or Convert.ToInt32 throws before anything is sent.
        /// </summary>
        public RecievedData SyncReport(string timeout)
        {
            RecievedData recievedData = new RecievedData();
            if (isLan)
                recievedData = doTransactionLan(1, timeout);
            else
                recievedData = doTransaction(1,timeout);

            return recievedData;
        }
        public RecievedData SyncSale(long price1, string timeout)
        {
            RecievedData recievedData = new RecievedData();
            price = price1;

            if (isLan)
                recievedData = doTransactionLan(3, timeout);
            else
                recievedData = doTransaction(3, timeout);

            return recievedData;
        }
        public RecievedData SyncInsurranceSale(long price1, long insuranceId1, string timeout)
        {
            RecievedData recievedData = new RecievedData();
            price = price1;
            insuranceId = insuranceId1;

            if (isLan)
                recievedData = doTransactionLan(4, timeout);

            else
                recievedData = doTransaction(4, timeout);

            return recievedData;
        }
        public RecievedData SyncReceipt(string timeout)
        {
            RecievedData recievedData = new RecievedData();
            if (isLan)
                recievedData = doTransactionLan(5, timeout);
            else
                recievedData = doTransaction(5, timeout);

            return recievedData;
        }
        public RecievedData SyncprintReceipt(string timeout)
        {
            RecievedData recievedData = new RecievedData();
            if (isLan)
                recievedData = doTransactionLan(6, timeout);
            else
                recievedData = doTransaction(6, timeout);

            return recievedData;
        }
        
        public RecievedData SynceVoucher(int voucherOperator1, int price1, string timeout)
        {
            RecievedData recievedData = new RecievedData();
            vprice = price1;
            voucherOperator = voucherOperator1;
            if (isLan)
                recievedData = doTransactionLan(9, timeout);
            else
                recievedData = doTransaction(9, timeout);

            return recievedData;
        }
        public RecievedData SyncBalanceEnquiry(string timeout)
        {
            RecievedData recievedData = new RecievedData();
            if (isLan)
                recievedData = doTransactionLan(10, timeout);
            else
                recievedData = doTransaction(10, timeout);

            return recievedData;
        }
        public RecievedData SyncBillPayment(string billId1, string billPaymentId1, string timeout)
        {
            RecievedData recievedData = new RecievedData();
            billId = billId1;
            billPaymentId = billPaymentId1;
            if (isLan)
                recievedData = doTransactionLan(11, timeout);
            else
                recievedData = doTransaction(11, timeout);

            return recievedData;
        }
        /// <summary>
        /// doTransaction(int) and doTransactionLan(int) make the same call; the transport is chosen
        /// later from isLan.
        /// </summary>
        private RecievedData doTransaction(int operation)
        {
            return doTransaction(operation, null);
        }
        private RecievedData doTransactionLan(int operation)
        {
            return doTransaction(operation, null);
        }
        private RecievedData doTransactionLan(int operation, string timeout)
        {
            return doTransaction(operation, timeout);
        }
        /// <summary>
        /// Sends the request that the operation code names and waits, at most timeout seconds (60
        /// by default), for the reply that the receive path raises through DataRecieved. In serial
        /// mode the waiting thread runs sp_DataReceived itself, since the sync constructor hooks no
        /// DataReceived. In LAN mode postProcess raises the reply.
        /// </summary>
        private RecievedData doTransaction(int operation, string timeout)
        {
            // reply is written by onReply on whichever thread raises DataRecieved, and read by the
            // wait loop below.
            RecievedData reply = null;
            DataRecievedEventHandler onReply = delegate (object sender, DataRecievedArgs e) { reply = e.recievedData; };
            // A null timeout means the default of 60 seconds and the builder overloads that carry
            // no timeout field.
            this.timeout = timeout == null ? 60 : Convert.ToInt32(timeout);
            // Subscribing before sending also catches replies raised during the send itself, such
            // as the error 131 that Sale raises synchronously for a price of zero or less.
            DataRecieved += onReply;
            try
            {
                // Codes: 1 report, 3 sale, 4 insurance sale, 5 and 6 receipt, 7 cancel, 8 finish,
                // 9 voucher, 10 balance enquiry, 11 bill payment. Any other code sends nothing and
                // just waits out the timeout.
                switch (operation)
                {
                    case 1:
                        if (timeout == null) Report(); else Report(timeout);
                        break;
                    case 3:
                        if (timeout == null) Sale(price); else Sale(price, timeout);
                        break;
                    case 4:
                        if (timeout == null) InsurranceSale(price, insuranceId); else InsurranceSale(price, insuranceId, timeout);
                        break;
                    case 5:
                    case 6:
                        if (timeout == null) Receipt(); else Receipt(timeout);
                        break;
                    case 7:
                        cancelTrans();
                        break;
                    case 8:
                        Finish();
                        break;
                    case 9:
                        if (timeout == null) eVoucher(voucherOperator, vprice); else eVoucher(voucherOperator, vprice, timeout);
                        break;
                    case 10:
                        if (timeout == null) BalanceEnquiry(); else BalanceEnquiry(timeout);
                        break;
                    case 11:
                        if (timeout == null) BillPayment(billId, billPaymentId); else BillPayment(billId, billPaymentId, timeout);
                        break;
                }
                // The deadline counts from after the request is sent; e.g. timeout "30" waits
                // until 30 seconds past the send. A timeout of 0 or less skips the loop entirely.
                DateTime end = DateTime.Now.AddSeconds(this.timeout);
                while (reply == null && DateTime.Now < end)
                {
                    // In serial mode pending bytes are read on this thread, which is the only way
                    // replies arrive after the polling constructor. Otherwise the loop sleeps 10
                    // ms between checks. A partial reply makes sp_DataReceived return without
                    // raising anything, so the loop keeps calling it.
                    if (!isLan && sp.BytesToRead > 0)
                        sp_DataReceived(sp, null);
                    else
                        Thread.Sleep(10);
                }
            }
            finally
            {
                // Unsubscribing in finally stops later replies from writing into this call's
                // local, even if sending throws.
                DataRecieved -= onReply;
            }
            // If no reply arrives by the deadline, the result is error 132 from
            // setErrorTransactionStatus.
            return reply ?? setErrorTransactionStatus(132);
        }
        /// <summary>
        /// Builds a report request with type bytes 50 50 50 51 in header bytes 4-7, which sendData
        /// recognizes to set isReport. Tracing the offsets: 16 + 4 + 1 + 2 + 4 = 27. So the payload
        /// length is 11, header bytes 0-3 are 00 00 00 0B, the digest covers 27 bytes and 47 bytes
        /// are sent.
        /// </summary>
        public void Report()
        {
            Console.WriteLine("Start cancel  Transaction Command");

            // Clears any half-read reply state, so the next serial read starts with a fresh
            // header.
            readHeader = false;
            byte[] packet = new byte[100];
            int i = 4;
            packet[i++] = 0x50;//Report Type
            packet[i++] = 0x50;
            packet[i++] = 0x50;
            packet[i++] = 0x51;
            i = 16;
            string str = "";
            str = "1234";
            Buffer.BlockCopy(encoding.GetBytes(str), 0, packet, i, 4);
            i += 4;
            packet[i++] = 28;
            Buffer.BlockCopy(encoding.GetBytes("10"), 0, packet, i, 2);
            i += 2;
            packet[i++] = 28;
            packet[i++] = 28;
            packet[i++] = 28;
            packet[i++] = 28;
            // Turns the write offset into the payload length by dropping the 16 header bytes.
            i -= 16;
            // Splits the length into four big-endian bytes: i / 65536 fills bytes 0-1 and i %
            // 65536 fills bytes 2-3, matching how sp_DataReceived decodes payloadLen.
            int len = i / 65536;
            packet[0] = Convert.ToByte(len / 256);
            packet[1] = Convert.ToByte(len % 256);
            len = i % 65536;
            packet[2] = Convert.ToByte(len / 256);
            packet[3] = Convert.ToByte(len % 256);
            addDigestToPacket(packet, i + 16);
            sendData(packet, i + 16 + 20);//i is payload length,16->header length, 20-> digest length
            Console.WriteLine("End Cancel  Transaction Command");
        }
        /// <summary>
        /// Same packet as Report() but with a fifth separator and the timeout as a four-byte
        /// big-endian number; e.g. "90" gives 00 00 00 5A. The payload then ends at 16 + 4 + 1 + 2
        /// + 5 + 4 = 32, so the length is 16 and 52 bytes are sent.
        /// </summary>
        public void Report(string timeout)
        {
            Console.WriteLine("Start cancel  Transaction Command");

            readHeader = false;
            byte[] packet = new byte[100];
            int i = 4;
            packet[i++] = 0x50;//Report Type
            packet[i++] = 0x50;
            packet[i++] = 0x50;
            packet[i++] = 0x51;
            i = 16;
            string str = "";
            str = "1234";
            Buffer.BlockCopy(encoding.GetBytes(str), 0, packet, i, 4);
            i += 4;
            packet[i++] = 28;
            Buffer.BlockCopy(encoding.GetBytes("10"), 0, packet, i, 2);
            i += 2;
            packet[i++] = 28;
            packet[i++] = 28;
            packet[i++] = 28;
            packet[i++] = 28;
            packet[i++] = 28;
            // Convert.ToInt32 throws on a non-numeric timeout, and Convert.ToByte throws
            // OverflowException for a negative one, because len % 256 is then negative.
            int time = Convert.ToInt32(timeout);
            int len = time / 65536;
            packet[i++] = Convert.ToByte(len / 256);
            packet[i++] = Convert.ToByte(len % 256);
            len = time % 65536;
            packet[i++] = Convert.ToByte(len / 256);
            packet[i++] = Convert.ToByte(len % 256);
            i -= 16;
            len = i / 65536;
            packet[0] = Convert.ToByte(len / 256);
            packet[1] = Convert.ToByte(len % 256);
            len = i % 65536;
            packet[2] = Convert.ToByte(len / 256);
            packet[3] = Convert.ToByte(len % 256);
            addDigestToPacket(packet, i + 16);
            sendData(packet, i + 16 + 20);//i is payload length,16->header length, 20-> digest length
            Console.WriteLine("End Cancel  Transaction Command");
        }

        /// <summary>
        /// Builds a sale request with the amount as decimal ASCII digits. A price of zero or less
        /// sends nothing and instead raises error 131 through DataRecieved at once. E.g. price
        /// 15000 gives offsets 16 + 4 + 1 + 5 + 4 = 30, a payload length of 14 and 50 bytes sent.
        /// </summary>
        public void Sale(long price)
        {
            if (price > 0)
            {
                readHeader = false;
                byte[] packet = new byte[100];
                int i = 4;
                packet[i++] = 0x02;//HashDataType
                packet[i++] = 0xF9;//SignType
                packet[i++] = 0x45;//TransactionType
                packet[i++] = 0x70;//AmountType
                i = 16;
                string str = "";
                //GetTransactionID
                str = "1245";
                Buffer.BlockCopy(encoding.GetBytes(str), 0, packet, i, 4);
                i += 4;

                packet[i++] = 28;
                // Copies as many bytes as the decimal string has characters; price is positive
                // here, so its at most 19 digits fit inside the 100-byte packet.
                Buffer.BlockCopy(encoding.GetBytes(price.ToString()), 0, packet, i, price.ToString().Length);
                i += price.ToString().Length;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                i -= 16;
                int len = i / 65536;
                packet[0] = Convert.ToByte(len / 256);
                packet[1] = Convert.ToByte(len % 256);
                len = i % 65536;
                packet[2] = Convert.ToByte(len / 256);
                packet[3] = Convert.ToByte(len % 256);
                addDigestToPacket(packet, i + 16);
                sendData(packet, i + 16 + 20);//i is payload length,16->header length, 20-> digest length
            }
            else
            {
                // The error reply is built locally, and serial input is discarded only when sp
                // exists (it is null in LAN mode). It is delivered synchronously, so a waiting
                // doTransaction sees it before its loop starts.
                RecievedData recievedData = new RecievedData();
                recievedData.HasError = true;
                recievedData.ErrorCode = 131;
                recievedData.ErrorMessage = "خطا : Invalid Price(Incorrect Format)";
                if (recievedData.HasError && sp != null)
                {

                    sp.DiscardInBuffer();
                }
                OnDataRecieved(new DataRecievedArgs { recievedData = recievedData });
            }

        }
        /// <summary>
        /// Same as Sale(long) with a fifth separator and the four-byte big-endian timeout after it;
        /// price 15000 with timeout "60" gives a 19-byte payload and 55 bytes sent.
        /// </summary>
        public void Sale(long price , string timeout)
        {
            if (price > 0)
            {
                readHeader = false;
                byte[] packet = new byte[100];
                int i = 4;
                packet[i++] = 0x02;//HashDataType
                packet[i++] = 0xF9;//SignType
                packet[i++] = 0x45;//TransactionType
                packet[i++] = 0x70;//AmountType
                i = 16;
                string str = "";
                //GetTransactionID
                str = "1245";
                Buffer.BlockCopy(encoding.GetBytes(str), 0, packet, i, 4);
                i += 4;

                packet[i++] = 28;
                Buffer.BlockCopy(encoding.GetBytes(price.ToString()), 0, packet, i, price.ToString().Length);
                i += price.ToString().Length;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                int time = Convert.ToInt32(timeout);
                int len = time / 65536;
                packet[i++] = Convert.ToByte(len / 256);
                packet[i++] = Convert.ToByte(len % 256);
                len = time % 65536;
                packet[i++] = Convert.ToByte(len / 256);
                packet[i++] = Convert.ToByte(len % 256);
                i -= 16;
                len = i / 65536;
                packet[0] = Convert.ToByte(len / 256);
                packet[1] = Convert.ToByte(len % 256);
                len = i % 65536;
                packet[2] = Convert.ToByte(len / 256);
                packet[3] = Convert.ToByte(len % 256);
                addDigestToPacket(packet, i + 16);
                sendData(packet, i + 16 + 20);//i is payload length,16->header length, 20-> digest length
            }
            else
            {
                RecievedData recievedData = new RecievedData();
                recievedData.HasError = true;
                recievedData.ErrorCode = 131;
                recievedData.ErrorMessage = "خطا : Invalid Price(Incorrect Format)";
                if (recievedData.HasError && sp != null)
                {

                    sp.DiscardInBuffer();
                }
                OnDataRecieved(new DataRecievedArgs { recievedData = recievedData });
            }

            


        }
        /// <summary>
        /// Like Sale but with its own type bytes, and with the insurance id as decimal digits after
        /// five separators and no separator after it. Even a 19-digit price and a 20-character
        /// negative id keep the packet within 100 bytes: 16 + 4 + 1 + 19 + 5 + 20 + 20 = 85.
        /// </summary>
        public void InsurranceSale(long price, long insuranceId)
        {
            if (price > 0)
            {
                readHeader = false;
                byte[] packet = new byte[100];
                int i = 4;
                packet[i++] = 0x02;//HashDataType
                packet[i++] = 0xF9;//SignType
                packet[i++] = 0x50;//TransactionType
                packet[i++] = 0x52;//AmountType
                i = 16;
                string str = "";
                //GetTransactionID
                str = "1245";
                Buffer.BlockCopy(encoding.GetBytes(str), 0, packet, i, 4);
                i += 4;

                packet[i++] = 28;
                Buffer.BlockCopy(encoding.GetBytes(price.ToString()), 0, packet, i, price.ToString().Length);
                i += price.ToString().Length;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                Buffer.BlockCopy(encoding.GetBytes(insuranceId.ToString()), 0, packet, i, insuranceId.ToString().Length);
                i += insuranceId.ToString().Length;
                i -= 16;
                int len = i / 65536;
                packet[0] = Convert.ToByte(len / 256);
                packet[1] = Convert.ToByte(len % 256);
                len = i % 65536;
                packet[2] = Convert.ToByte(len / 256);
                packet[3] = Convert.ToByte(len % 256);
                addDigestToPacket(packet, i + 16);
                sendData(packet, i + 16 + 20);//i is payload length,16->header length, 20-> digest length
            }
            else
            {
                RecievedData recievedData = new RecievedData();
                recievedData.HasError = true;
                recievedData.ErrorCode = 131;
                recievedData.ErrorMessage = "خطا : Invalid Price(Incorrect Format)";
                if (recievedData.HasError && sp != null)
                {

                    sp.DiscardInBuffer();
                }
                OnDataRecieved(new DataRecievedArgs { recievedData = recievedData });
            }

        }

        /// <summary>
        /// Adds a separator after the insurance id and then the four-byte timeout, so the largest
        /// packet grows to 90 bytes including the digest.
        /// </summary>
        public void InsurranceSale(long price, long insuranceId , string timeout)
        {
            if (price > 0)
            {
                readHeader = false;
                byte[] packet = new byte[100];
                int i = 4;
                packet[i++] = 0x02;//HashDataType
                packet[i++] = 0xF9;//SignType
                packet[i++] = 0x50;//TransactionType
                packet[i++] = 0x52;//AmountType
                i = 16;
                string str = "";
                //GetTransactionID
                str = "1245";
                Buffer.BlockCopy(encoding.GetBytes(str), 0, packet, i, 4);
                i += 4;

                packet[i++] = 28;
                Buffer.BlockCopy(encoding.GetBytes(price.ToString()), 0, packet, i, price.ToString().Length);
                i += price.ToString().Length;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                packet[i++] = 28;
                Buffer.BlockCopy(encoding.GetBytes(insuranceId.ToString()), 0, packet, i, insuranceId.ToString().Length);
                i += insuranceId.ToString().Length;
                packet[i++] = 28;
                int time = Convert.ToInt32(timeout);
                int len = time / 65536;
                packet[i++] = Convert.ToByte(len / 256);
                packet[i++] = Convert.ToByte(len % 256);
                len = time % 65536;
                packet[i++] = Convert.ToByte(len / 256);
                packet[i++] = Convert.ToByte(len % 256);
                i -= 16;
                len = i / 65536;
                packet[0] = Convert.ToByte(len / 256);
                packet[1] = Convert.ToByte(len % 256);
                len = i % 65536;
                packet[2] = Convert.ToByte(len / 256);
                packet[3] = Convert.ToByte(len % 256);
                addDigestToPacket(packet, i + 16);
                sendData(packet, i + 16 + 20);//i is payload length,16->header length, 20-> digest length
            }
            else
            {
                RecievedData recievedData = new RecievedData();
                recievedData.HasError = true;
                recievedData.ErrorCode = 131;
                recievedData.ErrorMessage = "خطا : Invalid Price(Incorrect Format)";
                if (recievedData.HasError && sp != null)
                {

                    sp.DiscardInBuffer();
                }
                OnDataRecieved(new DataRecievedArgs { recievedData = recievedData });
            }

        }
        /// <summary>
        /// Only header bytes 4-5 are set here; 6-7 stay zero. The payload is the four-character
        /// field plus four separators, ending at 16 + 4 + 4 = 24, so the payload length is 8 and 44
        /// bytes are sent.
        /// </summary>
        public void Receipt()
        {
            readHeader = false;
            byte[] packet = new byte[100];
            int i = 4;
            packet[i++] = 0x60;//Transaction Type
            packet[i++] = 0x60;
            i = 16;
            string str = "";
            //GetTransactionID
            str = "1245";
            Buffer.BlockCopy(encoding.GetBytes(str), 0, packet, i, 4);
            i += 4;
            packet[i++] = 28;
            packet[i++] = 28;
            packet[i++] = 28;
            packet[i++] = 28;
            i -= 16;
            int len = i / 65536;
            packet[0] = Convert.ToByte(len / 256);
            packet[1] = Convert.ToByte(len % 256);
            len = i % 65536;
            packet[2] = Convert.ToByte(len / 256);
            packet[3] = Convert.ToByte(len % 256);
            addDigestToPacket(packet, i + 16);
            sendData(packet, i + 16 + 20);//i is payload length,16->header length, 20-> digest length
        }
        /// <summary>
        /// Five separators plus the four-byte timeout end the payload at 16 + 4 + 5 + 4 = 29,
        /// giving a payload length of 13 and 49 bytes sent.
        /// </summary>
        public void Receipt(string timeout)
        {
            readHeader = false;
            byte[] packet = new byte[100];
            int i = 4;
            packet[i++] = 0x60;//Transaction Type
            packet[i++] = 0x60;
            i = 16;
            string str = "";
            //GetTransactionID
            str = "1245";
            Buffer.BlockCopy(encoding.GetBytes(str), 0, packet, i, 4);
            i += 4;
            packet[i++] = 28;
            packet[i++] = 28;
            packet[i++] = 28;
            packet[i++] = 28;
            packet[i++] = 28;
            int time = Convert.ToInt32(timeout);
            int len = time / 65536;
            packet[i++] = Convert.ToByte(len / 256);
            packet[i++] = Convert.ToByte(len % 256);
            len = time % 65536;
            packet[i++] = Convert.ToByte(len / 256);
            packet[i++] = Convert.ToByte(len % 256);
            i -= 16;
            len = i / 65536;
            packet[0] = Convert.ToByte(len / 256);
            packet[1] = Convert.ToByte(len % 256);
            len = i % 65536;
            packet[2] = Convert.ToByte(len / 256);
            packet[3] = Convert.ToByte(len % 256);
            addDigestToPacket(packet, i + 16);
            sendData(packet, i + 16 + 20);//i is payload length,16->header length, 20-> digest length
        }
    }




}
