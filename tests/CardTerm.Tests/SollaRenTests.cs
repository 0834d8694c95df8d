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
        kasa.Send2Pos(1, 1, "127.0.0.1", 47200, "", 1, 12345, 0, 941, "x", 9600, 0, "", "", "", "", "");
        Assert.Equal("99", Assert.Single(poruke).ErrNumber);
    }
}
