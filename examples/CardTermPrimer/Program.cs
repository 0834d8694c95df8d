// Primer pozivaoca: igra ulogu kase koja kreira COM komponentu CardTerm i plaća karticom.
// Upotreba: typeTerm ipadress port komanda iznos crid1 [title1 title2 title3 title4] [otkaziPosleMs] [timeoutSec]
// Prazan ipadress ("") bira serijski port COM{port}.
using CardTerm;

if (args.Length < 6)
{
    Console.WriteLine("Upotreba: typeTerm ipadress port komanda iznos crid1 [title1 title2 title3 title4] [otkaziPosleMs] [timeoutSec]");
    return 1;
}
string Arg(int i, string def) => args.Length > i ? args[i] : def;

var term = new CardTerm.CardTerm();
var kraj = new ManualResetEventSlim();
term.ReceiveMessage += o =>
{
    Console.WriteLine($"ErrNumber={o.ErrNumber} Status={o.Status} Amount={o.Amount} Crn={o.Crn} Message={o.Message}");
    if (!string.IsNullOrEmpty(o.Receipt)) Console.WriteLine("Receipt=" + o.Receipt);
    // "01" bez statusa je potvrda prijema, "20" i "25" su međustatusi; sve ostalo je konačan odgovor.
    if (o.Status == 1 || (o.ErrNumber != "01" && o.ErrNumber != "20" && o.ErrNumber != "25")) kraj.Set();
};

int otkaziPosle = int.Parse(Arg(10, "0"));
if (otkaziPosle > 0)
    _ = Task.Delay(otkaziPosle).ContinueWith(_ => term.Otkazi());

// Ostale vrednosti kasa prosleđuje ovako: uuid 1, bez opcija, bez dodatnog iznosa, valuta 941 (RSD), 9600 bauda.
term.Send2Pos(int.Parse(args[0]), 1, args[1], int.Parse(args[2]), "", int.Parse(args[3]), long.Parse(args[4]), 0, 941,
    args[5], 9600, 0, "", Arg(6, ""), Arg(7, ""), Arg(8, ""), Arg(9, ""));

if (!kraj.Wait(TimeSpan.FromSeconds(int.Parse(Arg(11, "30")))))
{
    Console.WriteLine("Isteklo vreme čekanja na odgovor");
    return 2;
}
return 0;
