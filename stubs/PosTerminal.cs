// Stand-in for the bank's card terminal, a device these machines lack; it is not the real
// terminal. It answers the library's requests over TCP on 127.0.0.1 and over a serial line (a
// socat pty pair) with replies computed from its own card, balance and transactions, in the
// layout that PCPOS.parsResponse and parsResponseReport read, SHA-1 digest included.
// Settings: --port (7000), --serial PATH (none), --balance (1000000), --password (1234).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace PosTerminal
{
    public class Terminal : IDisposable
    {
        const char FS = '\x1c';
        const string CardNumber = "6037991234567890";
        const string TerminalCode = "00012345";
        const string MerchantCode = "000000987654";
        // Report sections, in the order of the reply: purchase, bill, balance, eVoucher.
        static readonly string[] SectionNames = { "PURCHASE", "BILL", "BALANCE", "EVOUCHER" };

        class Record
        {
            public int Section;
            public long Amount;
            public string Sequence;
            public string Reference;
            public bool Refunded;
        }

        readonly object state = new object();
        readonly List<Record> records = new List<Record>();
        readonly int[] succeeded = new int[4];
        readonly int[] failed = new int[4];
        readonly long[] totals = new long[4];
        readonly string password;
        long balance;
        int sequence;
        TcpListener listener;
        Process socat;
        string[] links;

        public Terminal(long balance, string password)
        {
            this.balance = balance;
            this.password = password;
        }

        public static void Main(string[] args)
        {
            var settings = new Dictionary<string, string> { { "--port", "7000" }, { "--serial", null }, { "--balance", "1000000" }, { "--password", "1234" } };
            for (int i = 0; i + 1 < args.Length; i += 2)
                settings[args[i]] = args[i + 1];
            var terminal = new Terminal(long.Parse(settings["--balance"]), settings["--password"]);
            Console.CancelKeyPress += (sender, e) => terminal.Dispose();
            Console.WriteLine("stand-in terminal on 127.0.0.1:" + terminal.ListenTcp(int.Parse(settings["--port"])));
            if (settings["--serial"] != null)
            {
                terminal.ServeSerial(settings["--serial"]);
                Console.WriteLine("stand-in terminal on serial line " + settings["--serial"]);
            }
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Serves each connection on 127.0.0.1:port (0: any free port) and returns the port.</summary>
        public int ListenTcp(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Start(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Start(() => Serve(client.GetStream()));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Makes a pty pair with socat, the library's end at path, and serves the other end.</summary>
        public void ServeSerial(string path)
        {
            string own = path + ".terminal";
            links = new[] { path, own };
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + path + " pty,raw,echo=0,link=" + own) { UseShellExecute = false });
            for (int i = 0; i < 250 && !(File.Exists(path) && File.Exists(own)); i++)
                Thread.Sleep(20);
            // Unbuffered: a buffered FileStream blocks on a pty under Mono.
            Stream line = new FileStream(own, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            Start(() => Serve(line));
        }

        public void Dispose()
        {
            if (listener != null)
                listener.Stop();
            if (socat != null && !socat.HasExited)
            {
                socat.Kill();
                foreach (string link in links)
                    File.Delete(link);
            }
        }

        static void Start(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        void Serve(Stream line)
        {
            try
            {
                while (true)
                {
                    byte[] header = Read(line, 16);
                    byte[] payload = Read(line, header[0] << 24 | header[1] << 16 | header[2] << 8 | header[3]);
                    Read(line, 20);
                    byte[] reply = Answer(header, payload);
                    line.Write(reply, 0, reply.Length);
                    line.Flush();
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        static byte[] Read(Stream line, int count)
        {
            byte[] data = new byte[count];
            for (int n = 0; n < count;)
            {
                int read = line.Read(data, n, count - n);
                if (read <= 0)
                    throw new IOException("line closed");
                n += read;
            }
            return data;
        }

        byte[] Answer(byte[] header, byte[] payload)
        {
            // Fields are read by position; only the optional timeout after them may hold 0x1C.
            string[] fields = Encoding.ASCII.GetString(payload).Split(FS);
            string status = "000", report = "";
            long? amount = null;
            Record shown = null;
            lock (state)
            {
                switch (BitConverter.ToString(header, 4, 4))
                {
                    case "02-F9-45-70": // sale
                    case "02-F9-50-52": // insurance sale
                        shown = Pay(0, long.Parse(fields[1]), ref status);
                        break;
                    case "02-F9-4C-62": // bill payment: the payment id's digits but its last five, in thousands
                        string paymentId = fields[3];
                        if (paymentId.Length <= 5)
                            status = "123";
                        else
                            shown = Pay(1, long.Parse(paymentId.Substring(0, paymentId.Length - 5)) * 1000, ref status);
                        break;
                    case "02-F9-52-76": // e-voucher: the operator code follows the serial
                        string voucherOperator = fields[0].Substring(4);
                        if (voucherOperator != "9912" && voucherOperator != "9935")
                        {
                            status = "125";
                            failed[3]++;
                        }
                        else
                            shown = Pay(3, long.Parse(fields[1]), ref status);
                        break;
                    case "02-F9-59-62": // balance enquiry
                        succeeded[2]++;
                        amount = balance;
                        break;
                    case "02-F9-44-72": // refund: sequence, then terminal password
                        Record refunded = records.Find(r => r.Sequence == fields[4]);
                        if (fields[5] != password)
                            status = "121";
                        else if (refunded == null)
                            status = "025";
                        else if (refunded.Refunded)
                            status = "002";
                        else
                        {
                            refunded.Refunded = true;
                            balance += refunded.Amount;
                            shown = refunded;
                        }
                        break;
                    case "02-F9-54-6D": // merchant balance: approved purchases less refunds
                        if (fields[5] != password)
                            status = "121";
                        else
                            amount = records.Where(r => r.Section == 0 && !r.Refunded).Sum(r => r.Amount);
                        break;
                    case "60-60-00-00": // receipt: the last approved transaction again
                        if (records.Count == 0)
                            status = "025";
                        else
                            shown = records[records.Count - 1];
                        break;
                    case "50-50-50-51": // report
                        for (int i = 0; i < 4; i++)
                            report += FS + SectionNames[i] + FS + succeeded[i] + FS + failed[i] + FS + totals[i];
                        break;
                    case "0F-F8-01-70": // cancel
                    case "0F-FF-45-70": // finish
                        break;
                    default:
                        status = "012";
                        break;
                }
            }
            if (shown != null)
                amount = shown.Amount;
            string text = fields[0].Substring(0, 4) + status + FS + amount + FS + CardNumber
                + FS + (shown == null ? "" : shown.Sequence) + FS + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)
                + FS + (shown == null ? "" : shown.Reference) + FS + TerminalCode + FS + MerchantCode + report;
            byte[] body = Encoding.ASCII.GetBytes(text);
            byte[] frame = new byte[16 + body.Length + 20];
            frame[2] = (byte)(body.Length >> 8);
            frame[3] = (byte)body.Length;
            Buffer.BlockCopy(header, 4, frame, 4, 4);
            Buffer.BlockCopy(body, 0, frame, 16, body.Length);
            using (SHA1 sha1 = SHA1.Create())
                Buffer.BlockCopy(sha1.ComputeHash(frame, 0, 16 + body.Length), 0, frame, 16 + body.Length, 20);
            return frame;
        }

        /// <summary>Takes amount from the card (051 when it is over the balance) and records it.</summary>
        Record Pay(int section, long amount, ref string status)
        {
            if (amount > balance)
            {
                failed[section]++;
                status = "051";
                return null;
            }
            balance -= amount;
            succeeded[section]++;
            totals[section] += amount;
            var record = new Record { Section = section, Amount = amount, Sequence = (++sequence % 10000).ToString("D4") };
            record.Reference = DateTime.Now.ToString("yyMMddHHmm", CultureInfo.InvariantCulture) + record.Sequence;
            records.Add(record);
            return record;
        }
    }
}
