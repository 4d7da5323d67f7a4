using System;
using System.IO;
using System.Threading;
using PcPosClassLibrary;
using PosTerminal;
using Xunit;

/// <summary>
/// The library's jobs through its public API, against a fresh stand-in terminal per test (card
/// balance 100000, terminal password 1234), over TCP and over a socat pty pair.
/// </summary>
public class PcPosTests : IDisposable
{
    readonly Terminal terminal = new Terminal(100000, "1234");
    readonly int port;

    public PcPosTests()
    {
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
        pos.DataRecieved += onReply;
        request();
        Assert.True(raised.WaitOne(10000), "no reply raised");
        pos.DataRecieved -= onReply;
        return reply;
    }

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
        Assert.Matches(@"^603799\*+\d+$", Trimmed(reply.CardNumber));
        Assert.Equal("0001", reply.SequenceNumber);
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
        foreach (PCPOS pos in new[] { Lan(), new PCPOS(SerialLine(), true) })
        {
            RecievedData reply = pos.SyncSale(100001);
            Assert.True(reply.HasError);
            Assert.Equal(51, reply.ErrorCode);
        }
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
}
