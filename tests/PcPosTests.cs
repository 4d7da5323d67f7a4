/*
 * Exercises PCPOS request by request. Each test builds a PCPOS against the shared Terminal through
 * Lan or SerialLine, or against Scripted, which captures the raw request into the request field
 * and answers with a hand-built Frame. Sync calls return the reply directly, while the plain calls
 * deliver it through DataRecieved, and Raised waits up to ten seconds for that. The Terminal's
 * balance, sequence and counters persist across calls within one test, so later assertions depend
 * on earlier sales. xUnit makes a new instance per test, so each test starts from sequence 0001
 * and balance 1000000.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PcPosClassLibrary;
using PosTerminal;
using Xunit;

/// <summary>
/// The library's jobs through its public API, against a fresh stand-in terminal per test (card
/// balance 1000000, terminal password 1234), over TCP and over a socat pty pair, and replies that
/// the stand-in never sends, from a one-request listener on 127.0.0.1.
/// </summary>
public class PcPosTests : IDisposable
{
    readonly Terminal terminal = new Terminal(1000000, "1234");
    readonly int port;

    public PcPosTests()
    {
        // Port 0 lets the system pick a free port, and ListenTcp returns it, so no fixed port is
        // needed.
        port = terminal.ListenTcp(0);
    }

    public void Dispose()
    {
        terminal.Dispose();
    }

    PCPOS Lan()
    {
        return new PCPOS(port, "127.0.0.1");
    }

    string SerialLine()
    {
        // Each call uses a fresh temporary name, so each ServeSerial call gets its own pty pair
        // and links.
        string path = Path.Combine(Path.GetTempPath(), "pcpos-" + Guid.NewGuid().ToString("N"));
        terminal.ServeSerial(path);
        return path;
    }

    /// <summary>Runs a request and returns what it raises through DataRecieved.</summary>
    static RecievedData Raised(PCPOS pos, Action request)
    {
        RecievedData reply = null;
        var raised = new ManualResetEvent(false);
        DataRecievedEventHandler onReply = (sender, e) => { reply = e.recievedData; raised.Set(); };
        // The handler is detached after the wait, so handlers do not pile up on a PCPOS that
        // several Raised calls reuse.
        pos.DataRecieved += onReply;
        request();
        Assert.True(raised.WaitOne(10000), "no reply raised");
        pos.DataRecieved -= onReply;
        return reply;
    }

    /// <summary>
    /// Written by the Scripted listener thread with the bytes of the one request it received. Tests
    /// read it after Raised returns.
    /// </summary>
    byte[] request;

    /// <summary>LAN to a listener that keeps one request and answers it with reply, or closes the line (null).</summary>
    PCPOS Scripted(byte[] reply)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream line = client.GetStream();
                byte[] received = new byte[256];
                int n = 0;
                // Reads until the 16-byte header, the payload and the 20-byte digest are all in.
                // Only the low length byte is used, so this assumes a payload under 256 bytes. For
                // example, a 20-byte payload needs 56 bytes.
                while (n < 16 || n < 36 + received[3])
                {
                    int read = line.Read(received, n, received.Length - n);
                    // If the line closes before a full request arrives, request stays unset and
                    // nothing is sent.
                    if (read <= 0)
                        return;
                    n += read;
                }
                request = new byte[n];
                Array.Copy(received, request, n);
                if (reply != null)
                    line.Write(reply, 0, reply.Length);
            }
            // Each listener serves a single request; every Scripted call makes a new listener on a
            // fresh port.
            listener.Stop();
        }) { IsBackground = true }.Start();
        return new PCPOS(((IPEndPoint)listener.LocalEndpoint).Port, "127.0.0.1");
    }

    /// <summary>A reply frame: the four type bytes in hex, the payload and its SHA-1 digest.</summary>
    static byte[] Frame(string type, string payload)
    {
        byte[] body = Encoding.ASCII.GetBytes(payload);
        // The layout is a 16-byte header, then the payload, then the 20-byte SHA-1 digest. Only
        // byte 3 holds the length. For example, the 46-character SaleEndingInItsDate gives an
        // 82-byte frame.
        byte[] frame = new byte[36 + body.Length];
        frame[3] = (byte)body.Length;
        for (int i = 0; i < 4; i++)
            frame[4 + i] = Convert.ToByte(type.Substring(2 * i, 2), 16);
        body.CopyTo(frame, 16);
        // The digest covers the header and the payload, as Terminal.Answer computes it, so the
        // library accepts the frame.
        using (SHA1 sha1 = SHA1.Create())
            sha1.ComputeHash(frame, 0, 16 + body.Length).CopyTo(frame, 16 + body.Length);
        return frame;
    }

    /// <summary>
    /// A reply payload with request code 1245, status 000, amount 12000, the card number and
    /// sequence 0001, whose final field is the date with nothing after it.
    /// </summary>
    const string SaleEndingInItsDate = "1245000\u001c12000\u001c6037991234567890\u001c0001\u001c2026/12/14";

    static string Trimmed(string field)
    {
        return field.TrimEnd('\0');
    }

    static void Approved(RecievedData reply, string amount)
    {
        Assert.False(reply.HasError, reply.ErrorMessage);
        Assert.Equal("000", reply.TransactionStatus);
        Assert.Equal(amount, Trimmed(reply.Amount));
    }

    [Fact]
    public void SyncSaleOverLanReturnsTheApprovedSale()
    {
        RecievedData reply = Lan().SyncSale(12000);
        Approved(reply, "12000");
        Assert.Equal("1245", reply.RequestCode);
        // The Terminal sends all 16 digits unmasked, so the stars come from the library.
        Assert.Matches(@"^603799\*+\d+$", Trimmed(reply.CardNumber));
        Assert.Equal("0001", reply.SequenceNumber);
        // The Terminal sends "00012345", so the library yields the code without its leading zeros.
        Assert.Equal("12345", reply.TerminalCode);
    }

    [Fact]
    public void SaleOverLanRaisesTheReply()
    {
        PCPOS pos = Lan();
        Approved(Raised(pos, () => pos.Sale(5000)), "5000");
    }

    [Fact]
    public void SyncSaleOverTheSerialLineReturnsTheApprovedSale()
    {
        RecievedData reply = new PCPOS(SerialLine(), true).SyncSale(12000);
        Approved(reply, "12000");
        Assert.Equal("0001", reply.SequenceNumber);
    }

    [Fact]
    public void SaleOverTheBalanceIsInsufficientFundsInBothModes()
    {
        // Both modes share one Terminal, so 1000001 exceeds the 1000000 balance by one for each of
        // them.
        foreach (PCPOS pos in new[] { Lan(), new PCPOS(SerialLine(), true) })
        {
            RecievedData reply = pos.SyncSale(1000001);
            Assert.True(reply.HasError);
            Assert.Equal(51, reply.ErrorCode);
        }
    }

    [Fact]
    public void RepliesAreReadToTheirLastFieldAndTheirFaultsRaised()
    {
        PCPOS pos = Scripted(Frame("02F94570", SaleEndingInItsDate));
        RecievedData reply = Raised(pos, () => pos.Sale(12000));
        Approved(reply, "12000");
        Assert.Equal("2026/12/14", reply.Date);

        byte[] corrupted = Frame("02F94570", SaleEndingInItsDate);
        // Flipping one bit of the last digest byte makes the digest check fail while the payload
        // stays readable.
        corrupted[corrupted.Length - 1] ^= 1;
        pos = Scripted(corrupted);
        Assert.True(Raised(pos, () => pos.Sale(12000)).HasError);

        pos = Scripted(Frame("01770170", ""));
        Assert.Equal(4, Raised(pos, () => pos.Sale(12000)).ErrorCode);

        pos = Scripted(null);
        Assert.Equal(132, Raised(pos, () => pos.Sale(12000)).ErrorCode);
    }

    [Fact]
    public void SaleOfNothingRaisesInvalidPriceWithoutAPort()
    {
        PCPOS pos = Lan();
        RecievedData reply = Raised(pos, () => pos.Sale(0));
        Assert.True(reply.HasError);
        Assert.Equal(131, reply.ErrorCode);
    }

    static void Section(string succeeded, string failed, string total, string succ, string unSucc, string sum)
    {
        Assert.Equal(new[] { succeeded, failed, total }, new[] { Trimmed(succ), Trimmed(unSucc), Trimmed(sum) });
    }

    static void ReportsTwoSalesABalanceEnquiryAndAnEVoucher(RecievedData report)
    {
        Assert.False(report.HasError, report.ErrorMessage);
        // Purchases total 3000 + 5000 = 8000. The balance enquiry counts as succeeded with a total
        // of 0, because the Terminal adds nothing to its total. SynceVoucher(1, 1) shows as 10000.
        Section("2", "0", "8000", report.ReportPurchaseSucc, report.ReportPurchaseUnSucc, report.ReportPurchaseTotal);
        Section("0", "0", "0", report.ReportBillSucc, report.ReportBillUnSucc, report.ReportBillTotal);
        Section("1", "0", "0", report.ReportBalanceSucc, report.ReportBalanceUnSucc, report.ReportBalanceTotal);
        Section("1", "0", "10000", report.ReportEVoucherSucc, report.ReportEVoucherUnSucc, report.ReportEVoucherTotal);
    }

    PCPOS AfterTwoSalesABalanceEnquiryAndAnEVoucher()
    {
        PCPOS pos = Lan();
        pos.SyncSale(3000);
        pos.SyncSale(5000);
        pos.SyncBalanceEnquiry();
        pos.SynceVoucher(1, 1);
        return pos;
    }

    [Fact]
    public void SyncReportReturnsEachSection()
    {
        ReportsTwoSalesABalanceEnquiryAndAnEVoucher(AfterTwoSalesABalanceEnquiryAndAnEVoucher().SyncReport());
    }

    [Fact]
    public void ReportRaisesEachSection()
    {
        PCPOS pos = AfterTwoSalesABalanceEnquiryAndAnEVoucher();
        ReportsTwoSalesABalanceEnquiryAndAnEVoucher(Raised(pos, () => pos.Report("30")));
    }

    [Fact]
    public void InsurranceSaleEchoesTheAmountAndRefusesNoPrice()
    {
        PCPOS pos = Lan();
        Approved(Raised(pos, () => pos.InsurranceSale(4000, 77)), "4000");
        Approved(pos.SyncInsurranceSale(6000, 77, "30"), "6000");
        Assert.Equal(131, pos.SyncInsurranceSale(0, 77).ErrorCode);
    }

    [Fact]
    public void ReceiptRepeatsTheLastApprovedTransaction()
    {
        PCPOS pos = Lan();
        RecievedData sale = pos.SyncSale(2500);
        foreach (RecievedData receipt in new[] { Raised(pos, () => pos.Receipt()), pos.SyncReceipt("30"), pos.SyncprintReceipt() })
        {
            Approved(receipt, "2500");
            Assert.Equal(sale.SequenceNumber, receipt.SequenceNumber);
            Assert.Equal(sale.ReferenceNumber, receipt.ReferenceNumber);
        }
        PCPOS scripted = Scripted(Frame("60600000", SaleEndingInItsDate));
        Raised(scripted, () => scripted.Receipt("30"));
        // The slice skips the 16-byte header and the 20-byte digest, leaving only the payload the
        // library sent for Receipt("30").
        Assert.Equal("1245\u001c\u001c\u001c\u001c\u001c\0\0\0\u001e", Encoding.ASCII.GetString(request, 16, request.Length - 36));
    }

    [Fact]
    public void CancelAndFinishAreApproved()
    {
        PCPOS pos = Lan();
        // With no transaction shown, the Terminal leaves the amount field empty, so Amount trims
        // to "".
        Approved(pos.SynccancelTrans(), "");
        Approved(pos.SyncFinish(), "");
    }

    [Fact]
    public void EVoucherSendsTheAmountOfItsPriceAndNothingForOtherPrices()
    {
        PCPOS pos = Lan();
        // eVoucher(1, 10) is sent as 100000 and SynceVoucher(2, 5) as 50000.
        Approved(Raised(pos, () => pos.eVoucher(1, 10)), "100000");
        Approved(pos.SynceVoucher(2, 5, "30"), "50000");
        Assert.Equal(131, pos.SynceVoucher(1, 0).ErrorCode);
        Assert.Equal(131, pos.SynceVoucher(1, 3, "1").ErrorCode);
    }

    [Fact]
    public void BalanceEnquiryAnswersTheBalanceLessASale()
    {
        PCPOS pos = Lan();
        pos.SyncSale(10000);
        // The card balance is 1000000 - 10000 = 990000 after the sale.
        Approved(Raised(pos, () => pos.BalanceEnquiry()), "990000");
        Approved(pos.SyncBalanceEnquiry("30"), "990000");
    }

    [Fact]
    public void RefundGivesTheAmountBackOnce()
    {
        PCPOS pos = Lan();
        // The sequence "0001" parses to 1, which Refund takes as an int.
        int sequence = int.Parse(pos.SyncSale(7000).SequenceNumber);
        Approved(Raised(pos, () => pos.Refund("1234", sequence)), "7000");
        // The Terminal answers a second refund with 002, an unknown sequence with 025 and a wrong
        // password with 121.
        Assert.Contains("already reversed", Raised(pos, () => pos.Refund("1234", sequence)).ErrorMessage);
        Assert.Contains("Record Not Found", Raised(pos, () => pos.Refund("1234", 99)).ErrorMessage);
        Assert.Equal(121, Raised(pos, () => pos.Refund("4321", sequence)).ErrorCode);
    }

    [Fact]
    public void BillPaymentPaysTheAmountOfThePaymentId()
    {
        PCPOS pos = Lan();
        // The Terminal charges the payment id without its last five digits, in thousands:
        // "4512345" gives 45, so 45000, and "2012345" gives 20000.
        Approved(Raised(pos, () => pos.BillPayment("1234567", "4512345")), "45000");
        Approved(pos.SyncBillPayment("1234567", "2012345", "30"), "20000");
        // Bill ids "0" and "12a4" are refused with code 131.
        Assert.Equal(131, pos.SyncBillPayment("0", "2012345").ErrorCode);
        Assert.Equal(131, pos.SyncBillPayment("12a4", "2012345").ErrorCode);
    }

    [Fact]
    public void MerchantBalanceIsTheApprovedPurchasesLessRefunds()
    {
        PCPOS pos = Lan();
        pos.SyncSale(30000);
        int refunded = int.Parse(pos.SyncSale(20000).SequenceNumber);
        Raised(pos, () => pos.Refund("1234", refunded));
        // Sales of 30000 and 20000 were made and the 20000 was refunded, so 30000 remains.
        Approved(Raised(pos, () => pos.MerchantBalance("1234")), "30000");
        Approved(Raised(pos, () => pos.MerchantBalance("1234", "30")), "30000");
    }

    [Fact]
    public void SerialLineTakesATimeoutAndOpensAgainAfterClose()
    {
        string line = SerialLine();
        PCPOS pos = new PCPOS(line, true);
        Approved(pos.SyncSale(7000, "30"), "7000");
        pos.Close();
        // After Close the same PCPOS throws on use, but a new PCPOS on the same path works and
        // sees 1000000 - 7000 = 993000.
        Assert.Throws<InvalidOperationException>(() => pos.SyncSale(7000));
        Approved(new PCPOS(line, true).SyncBalanceEnquiry(), "993000");
    }
}
