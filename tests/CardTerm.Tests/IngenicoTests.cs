/*
 * Drives CardTerm.Send2Pos for terminal types 2, 3 and 4 against the IngenicoTerminal Terminal,
 * and makes two lower-level checks of SendTCP: how it frames answers and what happens when the
 * connection drops. Each test instance owns one CardTerm. Its ReceiveMessage handler pushes every
 * answer into a BlockingCollection, and Next takes them in arrival order, so the assertions must
 * follow the exact sequence of answers. Terminal.Start is given the same address or pty link the
 * register is then pointed at, and each test uses a port of its own.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json.Nodes;
using CardTerm;
using IngenicoTerminal;
using Xunit;

namespace CardTerm.Tests;

// typeTerm 2-4 through CardTerm.Send2Pos, as the register calls it, against the terminal stand-in.
public class IngenicoTests
{
    private readonly global::CardTerm.CardTerm ct = new();
    /// <summary>
    /// Filled by the ReceiveMessage handler; because Next blocks on it, a test can wait for answers
    /// raised after Send2Pos has returned.
    /// </summary>
    private readonly BlockingCollection<Odgovor> got = new();

    public IngenicoTests() => ct.ReceiveMessage += got.Add;

    private Odgovor Next()
    {
        // A missing answer fails the test after 5000 ms with this message instead of blocking it
        // forever.
        Assert.True(got.TryTake(out Odgovor? o, 5000), "nema odgovora");
        return o!;
    }

    /// <summary>
    /// Fixes every Send2Pos argument except the ones the tests vary; the last four strings are
    /// header lines that the sale test later finds in the receipt (PRODAVNICA, PIB 100).
    /// </summary>
    private void Send(int typeTerm, string ip, int port, string options, int komanda, long iznos) =>
        ct.Send2Pos(typeTerm, 1, ip, port, options, komanda, iznos, 0, 941, "0", 9600, 0, "", "PRODAVNICA", "ULICA 1", "BEOGRAD", "PIB 100");

    // ACK, interim "20", then the parsed result; the cancel frame sent during the wait gives the "26" answer.
    [Theory]
    [InlineData(2, 47301)]
    [InlineData(4, 47302)]
    public void Send2Pos_Tcp_SaleRefundAndCancel(int typeTerm, int port)
    {
        // Profile "paySpot" goes with type 2 and "payTen" with type 4; the theory runs once for
        // each pair, on its own port.
        Terminal.Start(typeTerm == 2 ? "paySpot" : "payTen", $"127.0.0.1:{port}", 1);

        // A sale of 12345 gives three answers in order: the ACK (01), the interim 20, then the
        // result with error 01, status 1 and the amount echoed back.
        Send(typeTerm, "127.0.0.1", port, "", 1, 12345);
        Assert.Equal("01", Next().ErrNumber);
        Assert.Equal("20", Next().ErrNumber);
        Odgovor sale = Next();
        Assert.Equal(("01", 1, 12345), (sale.ErrNumber, sale.Status, sale.Amount));
        Assert.Matches("^[0-9]{6}$", sale.Crn);
        // The receipt is a JSON array of exactly two copies, merchant first and customer second;
        // the header strings passed in Send and the PRODAJA label appear inside it.
        JsonArray copies = JsonNode.Parse(sale.Receipt)!.AsArray();
        Assert.Equal(2, copies.Count);
        Assert.Contains("MERCHANT COPY", copies[0]!.ToJsonString());
        Assert.Contains("CUSTOMER COPY", copies[1]!.ToJsonString());
        Assert.Contains("PRODAVNICA", sale.Receipt);
        Assert.Contains("PIB 100", sale.Receipt);
        Assert.Contains("PRODAJA", sale.Receipt);

        // Command 4 is the refund: it gives the same three-answer sequence, with a receipt
        // labelled POVRAĆAJ.
        Send(typeTerm, "127.0.0.1", port, "", 4, 500);
        Assert.Equal("01", Next().ErrNumber);
        Assert.Equal("20", Next().ErrNumber);
        Odgovor refund = Next();
        Assert.Equal((1, 500), (refund.Status, refund.Amount));
        Assert.Contains("POVRAĆAJ", refund.Receipt);

        Send(typeTerm, "127.0.0.1", port, "", 1, 700);
        Assert.Equal("01", Next().ErrNumber);
        Assert.Equal("20", Next().ErrNumber);
        // Otkazi is called after the interim 20, while the sale is still pending. The cancel
        // frame's ACK comes first, then an answer with 99, TRANSAKCIJA PREKINUTA and status 0 in
        // place of a sale result.
        ct.Otkazi();
        Assert.Equal("01", Next().ErrNumber);
        Odgovor cancel = Next();
        Assert.Equal(("99", "TRANSAKCIJA PREKINUTA", 0), (cancel.ErrNumber, cancel.Message, cancel.Status));
    }

    [Fact]
    public void Send2Pos_Intesa_AnswerParsedAndCancelIsError26()
    {
        // Type 3 sends no interim 20: after the ACK, the next answer is already the result,
        // carrying the message ODOBRENO.
        Terminal.Start("intesa", "127.0.0.1:47303", 1);

        Send(3, "127.0.0.1", 47303, "", 1, 2500);
        Assert.Equal("01", Next().ErrNumber);
        Odgovor sale = Next();
        Assert.Equal(("01", 1, 2500, "ODOBRENO"), (sale.ErrNumber, sale.Status, sale.Amount, sale.Message));
        Assert.Matches("^[0-9]{6}$", sale.Crn);

        Send(3, "127.0.0.1", 47303, "", 1, 2500);
        Assert.Equal("01", Next().ErrNumber);
        // Here Otkazi directly follows the ACK, and the pending sale ends with error 26, where
        // types 2 and 4 give 99.
        ct.Otkazi();
        Assert.Equal("01", Next().ErrNumber);
        Odgovor cancel = Next();
        Assert.Equal(("26", "TRANSAKCIJA PREKINUTA"), (cancel.ErrNumber, cancel.Message));
    }

    // Over a socat pty pair: "COM7" (CardTerm port 7) in the working directory, "term7" for the stand-in.
    [Fact]
    public void Send2Pos_Serial_SaleAndMalformedOptions()
    {
        // socat is killed, so it leaves its links behind; stale ones would pass the wait below.
        File.Delete("COM7");
        File.Delete("term7");
        using Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=COM7 pty,raw,echo=0,link=term7")
        { WorkingDirectory = Environment.CurrentDirectory })!;
        try
        {
            // Polls for up to 5000 ms until socat has created both links; SpinUntil returns false
            // on timeout, and the assert then fails.
            Assert.True(SpinWait.SpinUntil(() => File.Exists("COM7") && File.Exists("term7"), 5000));
            Terminal.Start("paySpot", "term7", 1);

            // An empty IP and port 7 select the serial link; "8,n,1" is the usual notation for 8
            // data bits, no parity and 1 stop bit.
            Send(2, "", 7, "8,n,1", 1, 4200);
            Assert.Equal("01", Next().ErrNumber);
            Assert.Equal("20", Next().ErrNumber);
            Odgovor sale = Next();
            Assert.Equal(("01", 1, 4200), (sale.ErrNumber, sale.Status, sale.Amount));
            Assert.Contains("CUSTOMER COPY", sale.Receipt);

            // Options holding only one of the three fields give 99 as the very first answer, with
            // no ACK before it.
            Send(2, "", 7, "8", 1, 4200);
            Assert.Equal("99", Next().ErrNumber);
        }
        finally
        {
            socat.Kill();
        }
    }

    // A frame whose LRC is the ACK byte is still one frame, not an ACK.
    [Fact]
    public void SendTCP_FrameWithAckByteAsLrc()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        // Tries the bodies ODGOVORA to ODGOVORZ and keeps the first whose LRC (the XOR of the ETX
        // byte 0x03 and every body character) equals 0x06, so the frame's last byte has the same
        // value as an ACK.
        string body = Enumerable.Range('A', 26).Select(c => "ODGOVOR" + (char)c)
            .First(b => b.Aggregate((byte)0x03, (lrc, c) => (byte)(lrc ^ c)) == 0x06);
        var tcp = new SendTCP();
        tcp.OnMessageCallback += got.Add;
        // A one-byte message opens the connection; the accepted client on the listener side then
        // plays the terminal.
        tcp.Send2Pos([0x02], "127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port, 0, "", "");
        using var terminal = listener.AcceptTcpClient();
        // Bytes written: ACK, STX, body, ETX, then the LRC, which here equals ACK.
        terminal.GetStream().Write([0x06, 0x02, .. System.Text.Encoding.ASCII.GetBytes(body), 0x03, 0x06]);

        // The leading ACK gives 01; the next answer is the frame, with 00 and the body as Message,
        // so the trailing 0x06 was taken as the frame's LRC.
        Assert.Equal("01", Next().ErrNumber);
        Odgovor frame = Next();
        Assert.Equal(("00", body), (frame.ErrNumber, frame.Message));
        tcp.Dispose();
        listener.Stop();
    }

    // A connection reset ends the listener instead of leaving it spinning on the dead client.
    [Fact]
    public void SendTCP_ConnectionResetEndsTheListener()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var tcp = new SendTCP();
        tcp.OnMessageCallback += got.Add;
        tcp.Send2Pos([0x02], "127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port, 0, "", "");
        var terminal = listener.AcceptSocket();
        // Linger enabled with a zero timeout makes Close reset the connection instead of shutting
        // it down normally.
        terminal.LingerState = new System.Net.Sockets.LingerOption(true, 0);
        terminal.Close();

        Assert.Equal("99", Next().ErrNumber);
        // Reads the private _listenTask by reflection; it must complete within 2000 ms after the
        // 99 answer, which shows the receive loop has ended.
        var listen = (Task)typeof(SendTCP).GetField("_listenTask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(tcp)!;
        Assert.True(listen.Wait(2000), "listener se vrti");
        tcp.Dispose();
        listener.Stop();
    }

    [Fact]
    public void CardTerm_ErrorAnswers()
    {
        // Otkazi with no transaction running answers 99.
        ct.Otkazi();
        Assert.Equal("99", Next().ErrNumber);

        // The unknown terminal type 9 answers 96.
        Send(9, "127.0.0.1", 47399, "", 1, 100);
        Assert.Equal("96", Next().ErrNumber);

        // Nothing listens on 47399, so the connect fails, and the 99 answer's message mentions the
        // refusal.
        Send(2, "127.0.0.1", 47399, "", 1, 100);
        Odgovor refused = Next();
        Assert.Equal("99", refused.ErrNumber);
        Assert.Contains("refused", refused.Message, StringComparison.OrdinalIgnoreCase);

        // A handler's exception reaches the register as error 99, not as an exception.
        ct.Send2Pos(2, 1, "127.0.0.1", 47399, "", 1, 100, 0, 941, "x", 9600, 0, "", "", "", "", "");
        Assert.Equal("99", Next().ErrNumber);
    }
}
