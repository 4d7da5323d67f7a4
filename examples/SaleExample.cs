// The library's example: one Sync sale over LAN or over a serial port, then the reply's fields.
//   mono SaleExample.exe HOST PORT AMOUNT   (LAN)
//   mono SaleExample.exe PORTNAME AMOUNT    (serial)
using System;
using PcPosClassLibrary;

class SaleExample
{
    static void Main(string[] args)
    {
        PCPOS pos = args.Length == 3 ? new PCPOS(int.Parse(args[1]), args[0]) : new PCPOS(args[0], true);
        RecievedData reply = pos.SyncSale(long.Parse(args[args.Length - 1]));
        pos.Close();
        if (reply.HasError)
        {
            Console.WriteLine("error " + reply.ErrorCode + ": " + reply.ErrorMessage);
            return;
        }
        foreach (var field in typeof(RecievedData).GetProperties())
            if (field.GetValue(reply) is string value)
                Console.WriteLine(field.Name + ": " + value.TrimEnd('\0'));
    }
}
