/*
 * Runs sales through CardTerm with terminal type 1 against the SollaRenTerminal Terminal, checking
 * that each Send2Pos call raises exactly one ReceiveMessage answer. The answers land in a plain
 * list that is checked right after the call returns, so for this type the event fires before
 * Send2Pos returns.
 */
using SollaRenTerminal;
using Xunit;

namespace CardTerm.Tests;

public class SollaRenTests
{
    [Fact]
    public void SollaRenResultReachesRegisterOnce()
    {
        Terminal.Start("127.0.0.1:47200");
        var kasa = new CardTerm();
        var poruke = new List<Odgovor>();
        kasa.ReceiveMessage += poruke.Add;

        kasa.Send2Pos(1, 1, "127.0.0.1", 47200, "", 1, 12345, 0, 941, "0", 9600, 0, "", "", "", "", "");
        Odgovor prodaja = Assert.Single(poruke);
        Assert.Equal("00", prodaja.ErrNumber);
        Assert.Equal(12345, prodaja.Amount);

        poruke.Clear();
        // Crid "x" gives a 99 answer with an empty receipt and amount 0; the earlier sale's
        // Odgovor still reads 00, so the failed call left it unchanged.
        kasa.Send2Pos(1, 1, "127.0.0.1", 47200, "", 1, 12345, 0, 941, "x", 9600, 0, "", "", "", "", "");
        Odgovor greska = Assert.Single(poruke);
        Assert.Equal(("99", "", 0), (greska.ErrNumber, greska.Receipt, greska.Amount));
        Assert.Equal("00", prodaja.ErrNumber);

        // A balance does not use crid, so an empty one is no error.
        poruke.Clear();
        kasa.Send2Pos(1, 1, "127.0.0.1", 47200, "", 5, 0, 0, 941, "", 9600, 0, "", "", "", "", "");
        Assert.Equal("00", Assert.Single(poruke).ErrNumber);
    }

    [Fact]
    public void SollaRenTerminalSilentPastTheExtensionGivesError99()
    {
        Terminal.Start("127.0.0.1:47201", 1, 5);
        var kasa = new CardTerm();
        var poruke = new List<Odgovor>();
        kasa.ReceiveMessage += poruke.Add;

        // This terminal gives no result in time, so the single answer is error 99 with the timeout
        // text.
        kasa.Send2Pos(1, 1, "127.0.0.1", 47201, "", 1, 100, 0, 941, "0", 9600, 0, "", "", "", "", "");
        Odgovor o = Assert.Single(poruke);
        Assert.Equal(("99", "POS nije odgovorio na vreme"), (o.ErrNumber, o.Message));
    }
}
