// Primer pozivaoca: igra ulogu kase koja kreira COM komponentu SollaRen.Pos i poziva Execute.
// Upotreba: ipadress port komanda iznos [crid1] [uuid] [speed]
// Prazan ipadress ("") bira serijski port COM{port}.
using System;

if (args.Length < 4)
{
    Console.WriteLine("Upotreba: ipadress port komanda iznos [crid1] [uuid] [speed]");
    return 1;
}
string Arg(int i, string def) => args.Length > i ? args[i] : def;

var pos = new SollaRen.Send2Pos();
// valuta 941 (RSD), bez dodatnog iznosa
SollaRen.Odgovor o = pos.Execute(int.Parse(Arg(5, "1")), args[0], int.Parse(args[1]), int.Parse(args[2]), long.Parse(args[3]), 0, 941,
    Arg(4, "0"), int.Parse(Arg(6, "9600")));

Console.WriteLine($"ErrNumber={o.ErrNumber} Status={o.Status} Amount={o.Amount} Crn={o.Crn} Message={o.Message}");
Console.WriteLine("Receipt=" + o.Receipt);
return 0;
