// Primer pozivaoca: igra ulogu Visual FoxPro programa koji preko DocumentHelper-a pravi kratak dokument.
// Upotreba: putanja.docx
using csExportDocx;

string putanja = args.Length > 0 ? args[0] : "primer.docx";

// Besplatni ključ komponente; bez njega komponenta ne radi.
DocumentHelper.SetLicense("FREE-LIMITED-KEY");

var helper = DocumentHelper.CreateDocumentModel();
helper.AddHeading("Izveštaj o prodaji");
helper.WriteFormattedText("Tekst sa **podebljanim**, *kurzivom* i __podvučenim__ delovima.", true);

var podaci = helper.CreateDataTable();
podaci.AddStringColumn("Artikal");
podaci.AddDecimalColumn("Iznos");
int red = podaci.AddRow();
podaci.AddString("Artikal", "Kafa", red);
podaci.AddDecimal("Iznos", 120.50m, red);
red = podaci.AddRow();
podaci.AddString("Artikal", "Čaj", red);
podaci.AddDecimal("Iznos", 95m, red);
helper.AddTableToNewParagraph(podaci.CreateDocumentTable().GetTable(), "Tabela 1: Prodaja");

helper.Save(putanja);
Console.WriteLine(Path.GetFullPath(putanja));
