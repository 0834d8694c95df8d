/*
 * Calls SollaRen's Send2Pos.Execute directly, both over TCP and over a socat pty pair; Execute
 * returns its Odgovor instead of raising an event. The static constructor starts one terminal on
 * 47100, which every test in the class shares. Other ports give either no terminal at all (47199)
 * or a silent one (47101). In this Odgovor, Amount is text and success is ErrNumber 00.
 */
using System.Diagnostics;
using SollaRenTerminal;
using Xunit;

namespace SollaRen.Tests;

public class Send2PosTests
{
    static Send2PosTests() => Terminal.Start("127.0.0.1:47100");

    [Theory]
    [InlineData(1, false)]
    [InlineData(4, false)]
    [InlineData(1, true)]
    [InlineData(4, true)]
    public void SaleAndRefundComplete(int komanda, bool serial)
    {
        Process socat = null;
        if (serial)
        {
            // Port 7 opens "COM7" in the working directory; the terminal answers on the pty's other end.
            File.Delete("COM7"); File.Delete("term7");
            socat = Process.Start("socat", "pty,raw,echo=0,link=COM7 pty,raw,echo=0,link=term7");
            while (!File.Exists("COM7") || !File.Exists("term7")) Thread.Sleep(50);
            // The terminal gets the absolute path of term7, while Execute reaches the other end
            // through port 7.
            Terminal.Start(Path.GetFullPath("term7"));
        }
        try
        {
            Odgovor o = new Send2Pos().Execute(1, serial ? "" : "127.0.0.1", serial ? 7 : 47100, komanda, 12345, 0, 941, "0", 9600);
            Assert.Equal("00", o.ErrNumber);
            Assert.Equal("12345", o.Amount);
            Assert.StartsWith("ODOBRENO", o.Message);
            Assert.Contains(o.Crn, o.Receipt);
        }
        finally { socat?.Kill(); socat?.WaitForExit(); }
    }

    [Fact]
    public void NonNumericCridGives99_EmptyCridIsNotNeededForBalance()
    {
        // Crid "12a" is not all digits, so the sale fails with 99; a balance (command 5) with an
        // empty crid still succeeds.
        Odgovor o = new Send2Pos().Execute(1, "127.0.0.1", 47100, 1, 100, 0, 941, "12a", 9600);
        Assert.Equal("99", o.ErrNumber);
        Assert.Equal("00", new Send2Pos().Execute(1, "127.0.0.1", 47100, 5, 0, 0, 941, "", 9600).ErrNumber);
    }

    // The failed call after a sale keeps nothing of the sale, and the sale's result stays as it was.
    [Fact]
    public void NoTerminalGivesConnectionError()
    {
        Odgovor prodaja = new Send2Pos().Execute(1, "127.0.0.1", 47100, 1, 100, 0, 941, "0", 9600);
        Odgovor o = new Send2Pos().Execute(1, "127.0.0.1", 47199, 1, 100, 0, 941, "0", 9600);
        // An unreachable terminal gives ErrNumber 1 rather than 99, with its own message, an empty
        // receipt and the amount "0".
        Assert.Equal("1", o.ErrNumber);
        Assert.Equal("Nije uspela konekcija na POS", o.Message);
        Assert.Equal(("", "0"), (o.Receipt, o.Amount));
        Assert.Equal("00", prodaja.ErrNumber);
    }

    [Fact]
    public void TerminalSilentPastTheExtensionGivesError99()
    {
        Terminal.Start("127.0.0.1:47101", 1, 5);
        Odgovor o = new Send2Pos().Execute(1, "127.0.0.1", 47101, 1, 100, 0, 941, "0", 9600);
        Assert.Equal(("99", "POS nije odgovorio na vreme"), (o.ErrNumber, o.Message));
    }
}
