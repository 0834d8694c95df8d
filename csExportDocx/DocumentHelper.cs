using GemBox.Document;
using Markdig;
using Newtonsoft.Json;
using System.Text;
using System.Text.RegularExpressions;
using GemBox.Document.Tables;


namespace csExportDocx;



/// <summary>
/// Pomoćna klasa za rad sa dokumentima pomoću GemBox.Document biblioteke
/// Olakšava kreiranje, formatiranje i prikaz koji u VFP-u može da se pozove bez složenosti originalne biblioteke.
/// </summary>
public class DocumentHelper
{
    public string TimeSpanStringFormat { get; set; } = @"hh\:mm\:ss";
    public string NumberStringFormat { get; set; } = "0.00";
    public string CurrencyStringFormat { get; set; } = "C2";
    public string DateFormat { get; set; } = "dd-MM-yyyy";

    /// <summary>
    /// Dokument model sa kojim klasa radi.
    /// </summary>
    private GemBox.Document.DocumentModel documentModel { get; set; } = null;

    // Referenca na aktivnu sekciju dokumenta
    private GemBox.Document.Section activeSection;

    /// <summary>
    /// Privatni konstruktor koji koriste metode za učitavanje i kreiranje dokumenta.
    /// </summary>
    private DocumentHelper()
    {
        
    }

    /// <summary>
    /// Konstruktor za DocuemntHelper klasu koja prima DocumentModel kao parametar.
    /// </summary>
    /// <param name="model">Instanca <see cref="DocumentModel"/> koja predstavlja Word dokument
    /// sa kojim će <see cref="DocumentHelper"/> raditi.</param>
    public DocumentHelper(DocumentModel model)
    {
        documentModel = model;
        // As after Load, the active section is the last section of the model.
        activeSection = model.Sections.LastOrDefault();
        // GetOrAdd guarantees the Normal style exists, so the current style is never null after
        // construction.
        var normalStyle = (ParagraphStyle)model.Styles.GetOrAdd(StyleTemplateType.Normal);
        SetCurrentStyle(new ParagraphStyleProxy(this, normalStyle));
    }

    /// <summary>
    /// Vraća aktuelni DocumentModel.
    /// </summary>
    public GemBox.Document.DocumentModel GetDocument()
    {
        return documentModel;
    }

    /// <summary>
    /// Postavlja aktivnu sekciju dokumenta.
    /// </summary>
    /// <param name="section">Lokacija sekcije u dokumentu.</param>
    /// <returns><see cref="DocumentHelper"/>.</returns>
    public DocumentHelper SetActiveSection(GemBox.Document.Section section)
    {
        activeSection = section;
        return this;
    }

    /// <summary>
    /// Postavlja licencni ključ za korišćenje komponente.
    /// </summary>
    /// <param name="licenseKey">Licencni ključ za korišćenje komponente.</param>
    public static void SetLicense(string licenseKey)
    {
        ComponentInfo.SetLicense(licenseKey);
    }

    /// <summary>
    /// Učitava postojeći DOCX dokument sa diska uz moguće dodatne opcije učitavanja i smatra ga aktivnim dokumentom u DocumentHelper
    /// </summary>
    /// <param name="filePath">Lokacija i putanja dokumenta.</param>
    /// <param name="loadOptions">Opcije za učitavanje (default: null).</param>
    /// <returns>Instanca <see cref="DocumentHelper"/> za simplifikaciju kreačije novog objekta <see cref="DocumentModel"/></returns>
    public static DocumentHelper Load(string filePath, LoadOptions loadOptions = null)
    {
        DocumentModel documentModel;
        if (loadOptions == null)
        {
            documentModel = GemBox.Document.DocumentModel.Load(filePath);
        }
        else
        {
            documentModel = GemBox.Document.DocumentModel.Load(filePath, loadOptions);
        }
        var o = new DocumentHelper();
        o.documentModel = documentModel;

        if (documentModel.Sections.Count == 0)
        {
            GemBox.Document.Section section = new GemBox.Document.Section(documentModel);
            documentModel.Sections.Add(section);
            o.activeSection = section;
        }
        else
        {
            o.activeSection = documentModel.Sections.LastOrDefault();
        }
        // Whichever branch ran above, activeSection always ends up as the last section of the
        // loaded document.
        o.activeSection = o.documentModel.Sections.LastOrDefault();

        // Kreiranje i podešavanje početnog stila za normalan tekst
        var normalStyle = (ParagraphStyle)o.documentModel.Styles.GetOrAdd(StyleTemplateType.Normal);
        // Writing methods fall back to the current style when no style name is given, so it must
        // be set before the helper is returned.
        o.SetCurrentStyle(new ParagraphStyleProxy(o, normalStyle));

        return o;
    }

    /// <summary>
    /// Kreira novi prazan DOCX dokument uz moguće dodatne oajice kreiranja
    /// </summary>
    /// <param name="orientation">Normal (0) ili Landscape (1) (default: 0 - Normal).</param>
    /// <param name="paperType">Tip papira za dokument (default: 9 - A4).</param>
    /// <returns>Instanca <see cref="DocumentHelper"/> za simplifikaciju kreačije novog objekta <see cref="DocumentModel"/></returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public static DocumentHelper CreateDocumentModel(int orientation = 0, int paperType = 9)
    {
        var o = new DocumentHelper();
        o.documentModel = new DocumentModel();

        // Kreiranje početne sekcije ako već ne postoji
        if (o.documentModel.Sections.Count == 0)
        {
            GemBox.Document.Section section = new GemBox.Document.Section(o.documentModel);
            o.documentModel.Sections.Add(section);
            o.activeSection = section;
        }
        else
        {
            o.activeSection = o.documentModel.Sections.FirstOrDefault();
        }

        // Podešavanje tipa papira
        if (Enum.IsDefined(typeof(PaperType), paperType))
        {
            // The paper type is checked against the enum before use; an unknown number throws and
            // the orientation is never applied.
            o.activeSection.PageSetup.PaperType = (PaperType)paperType;
        }
        else
        {
            throw new ArgumentOutOfRangeException(nameof(paperType), "Invalid paper type value.");
        }
        // Podešavanje orijentacije stranice
        o.activeSection.PageSetup.Orientation = (Orientation)orientation;
        // Kreiranje i podešavanje početnog stila za normalan tekst
        var normalStyle = (ParagraphStyle)o.documentModel.Styles.GetOrAdd(StyleTemplateType.Normal);
        o.SetCurrentStyle(new ParagraphStyleProxy(o, normalStyle));

        return o;
    }

    /// <summary>
    /// Kreira instancu DocxLoadOptions koja omogućava podešavanje opcija učitavanja DOCX fajlova.
    /// </summary>
    /// <returns>Novu instancu DocxLoadOptions.</returns>
    public DocxLoadOptions CreateDocxLoadOptions()
    {
        var loadOptions = new DocxLoadOptions();
        return loadOptions;
    }

    /// <summary>
    /// Kreira DataTableProxy iz mini-šeme.
    /// </summary>
    /// <param name="cSchema">C šema za definisanje kolona i alias-a.</param>
    /// <returns>Instanca DataTableProxy.</returns>
    public DataTableProxy CreateDataTableFromMiniSchema(string cSchema)
    {
        return DocumentServices.CreateDataTableFromMiniSchema(this, cSchema);
    }

    public DataTableProxy CreateDataTable()
    {
        return new DataTableProxy(this);
    }

    public DataTableProxy JsonToDataTable(string json)
    {
        return DocumentServices.JsonToDataTable(this, json);
    }

    /// <summary>
    /// Kreira instancu PdfLoadOptions koja omogućava podešavanje opcija učitavanja PDF fajlova.
    /// </summary>
    /// <returns>Novu instancu PdfLoadOptions.</returns>
    public PdfLoadOptions NewPdfLoadOptions()
    {
        var loadOptions = new PdfLoadOptions();
        return loadOptions;
    }

    /// <summary>
    /// Kreira instancu TxtLoadOptions koja omogućava podešavanje opcija učitavanja TXT fajlova.
    /// </summary>
    /// <returns>Novu instancu TxtLoadOptions.</returns>
    public TxtLoadOptions NewTxtLoadOptions()
    {
        var loadOptions = new TxtLoadOptions();
        return loadOptions;
    }


    /// <summary>
    /// Čuva DOCX dokument na disk uz moguće dodatne opcije čuvanja.
    /// </summary>
    /// <param name="filePath">Lokacija i putanja u koju se snima dokument.</param>
    /// <param name="saveOptions">Opcije za snimanje (default: null).</param>
    /// <returns>Referenca na trenutnu instancu DocumentHelper radi omogućavanja chain metoda.</returns>
    public DocumentHelper Save(string filePath, SaveOptions saveOptions = null)
    {
        if (saveOptions == null)
        {
            documentModel?.Save(filePath);
        }
        else
        {
            documentModel?.Save(filePath, saveOptions);
        }
        return this;
    }

    /// <summary>
    /// Extracts the heading text of the number you specify in the word document
    /// </summary>
    /// <param name="number">the heading number you specify</param>
    /// <param name="nivo">the heading level you specify (default: 1)</param>
    /// <returns>Heading text</returns>
    public string GetHeadingByNumber(int number, int nivo = 1)
    {
        List<string> headings = new List<string>();

        // Sakupi sve paragrafe u dokumentu
        foreach (var element in documentModel.GetChildElements(true, ElementType.Paragraph))
        {
            Paragraph paragraph = (Paragraph)element;
            // Paragraphs with no style can never be headings, so they are skipped before the name
            // is compared.
            if(paragraph.ParagraphFormat.Style == null) continue;

            // Proveri da li je stil paragrafa "Heading {nivo}"
            if (string.Equals(paragraph.ParagraphFormat.Style.Name, $"Heading {nivo}", StringComparison.OrdinalIgnoreCase))
            {
                // Line breaks are removed and tabs become spaces, so the result is a single line.
                string text = paragraph.Content.ToString().Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace("\t", " ");
                headings.Add(text);
            }
        }

        // Proveri da li je traženi broj heading-a validan
        if (number > 0 && number <= headings.Count)
        {
            // number is 1-based. For example, number 2 returns the second matching heading in
            // document order. Zero, negative or too-large numbers return an empty string.
            return headings[number - 1]; // Vrati tačan tekst heading-a
        }

        return string.Empty; // Vrati prazan string ako broj heading-a nije validan
    }

    /// <summary>
    /// Extracts the content under the heading number you specify in the word document
    /// </summary>
    /// <param name="number">the heading number you specify</param>
    /// <param name="nivo">the heading level you specify (default: 1)</param>
    /// <returns>Heading content</returns>
    public string GetContentByHeadingNumber(int number, int nivo = 1)
    {
        List<Paragraph> headingParagraphs = new List<Paragraph>();

        // Sakupi sve paragrafe u dokumentu
        var elements = documentModel.GetChildElements(true, ElementType.Paragraph).ToList();
        foreach (var element in elements)
        {
            Paragraph paragraph = (Paragraph)element;
            if(paragraph.ParagraphFormat.Style == null) continue;

            // Proveri da li je stil paragrafa "Heading {nivo}"
            if (string.Equals(paragraph.ParagraphFormat.Style.Name, $"Heading {nivo}", StringComparison.OrdinalIgnoreCase))
            {
                headingParagraphs.Add(paragraph);
            }
        }

        // Proveri da li je traženi broj heading-a validan
        if (number <= 0 || number > headingParagraphs.Count)
            return string.Empty; // Vrati prazan string ako broj heading-a nije validan

        // Pronađi početni i završni paragraf za traženi heading
        var currentHeadingParagraph = headingParagraphs[number - 1];
        // startIndex and endIndex are positions in the paragraph list, not in the section's
        // blocks.
        int startIndex = elements.IndexOf(currentHeadingParagraph);
        int endIndex = elements.Count;

        // For the last heading of the level, content runs to the end of the document.
        if (number < headingParagraphs.Count)
        {
            var nextHeadingParagraph = headingParagraphs[number];
            endIndex = elements.IndexOf(nextHeadingParagraph);
        }

        // Sakupi sadržaj između trenutnog heading-a i sledećeg heading-a
        List<string> contentParagraphs = new List<string>();
        // The heading paragraph itself is excluded; only the paragraphs after it and before the
        // next heading of the same level are joined.
        for (int i = startIndex + 1; i < endIndex; i++)
        {
            Paragraph paragraph = (Paragraph)elements[i];
            contentParagraphs.Add(paragraph.Content.ToString().Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace("\t", " "));
        }

        // Kombinuj sadržaj u jedan string sa novim redom između paragrafa
        return string.Join(Environment.NewLine, contentParagraphs);
    }


    /// <summary>
    /// Adds a heading to the currently active section.
    /// Heading is a paragraph with a specific style (Heading1-Heading6)
    /// that serves as a chapter or subtitle in the document.
    /// After adding a heading, the current style is reset to normal text for further content.
    /// </summary>
    /// <param name="headingText">Text headings</param>
    /// <param name="nivo">heading level 1-6 (default: 1)</param>
    /// <returns><see cref="DocumentHelper"/></returns>
    /// <exception cref="ArgumentNullException">
    /// Throws if the document (documentModel) is not initialized.
    /// </exception>
    public DocumentHelper AddHeading(string headingText, int nivo = 1)
    {
        // The heading lands in the last section of the document, which also becomes the active
        // section.
        if (documentModel == null) throw new ArgumentNullException(nameof(documentModel));

        // Kreiranje novog paragrafa za naslov
        var paragraph = new Paragraph(documentModel);
        // This relies on Heading1..Heading6 being consecutive values in StyleTemplateType. For
        // example, nivo 3 gives Heading1 + 2, which is Heading3. Values outside 1–6 fall on
        // unrelated template types.
        paragraph.ParagraphFormat.Style =
            (ParagraphStyle)documentModel.Styles.GetOrAdd(StyleTemplateType.Heading1 + (nivo - 1));
        paragraph.Content.LoadText(headingText);

        // Ako nema dostupnih sekcija, kreiraj novu pre dodavanja paragrafa
        if (documentModel.Sections.Count == 0)
        {
            var newSection = new Section(documentModel);
            newSection.Blocks.Add(paragraph);
            documentModel.Sections.Add(newSection);
            activeSection = newSection;
        }
        else
        {
            // Dodavanje paragrafa u trenutnu sekciju
            documentModel.Sections[documentModel.Sections.Count - 1].Blocks.Add(paragraph);
            activeSection = documentModel.Sections[documentModel.Sections.Count - 1];
        }

        // Resetovanje trenutnog stila na normalan tekst za dalji sadržaj
        var normalParagraph = new Paragraph(documentModel);
        normalParagraph.ParagraphFormat.Style = (ParagraphStyle)documentModel.Styles[GetCurrentStyle().Name];
        documentModel.Sections.Last().Blocks.Add(normalParagraph);

        return this;
    }

    /// <summary>
    /// Exports the content between the heading level number you specify
    /// </summary>
    /// <param name="number">the heading number you specify</param>
    /// <param name="nivo">the heading level you specify (default: 1)</param>
    /// <returns>Rtf string content is exported</returns>
    /// <exception cref="ArgumentNullException">Throws if the document (documentModel) is not initialized.</exception>
    public string ExportHeadingContentToRtf(int number, int nivo = 1)
    {
        if (documentModel == null) throw new ArgumentNullException(nameof(documentModel));

        // Sakupi sve paragrafe u dokumentu
        List<Paragraph> paragraphs = new List<Paragraph>();
        // Only top-level paragraphs of each section are counted here. A heading inside a table is
        // not counted, so numbering can differ from GetHeadingByNumber.
        foreach (Section section in documentModel.Sections)
        {
            foreach (Block block in section.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    if (paragraph.ParagraphFormat?.Style?.Name == null)
                    {
                        continue;
                    }

                    if (string.Equals(paragraph.ParagraphFormat.Style.Name, $"Heading {nivo}", StringComparison.OrdinalIgnoreCase))
                    {
                        paragraphs.Add(paragraph);
                    }
                }
            }
        }

        // Proveri da li je traženi broj heading-a validan
        if (number <= 0 || number > paragraphs.Count)
            return string.Empty; // Vrati prazan string ako broj heading-a nije validan

        // Pronađi početni i završni paragraf za traženi heading
        Paragraph currentHeadingParagraph = paragraphs[number - 1];
        bool isInHeadingSection = false;

        // Kreiranje dokumenta u koji se izvozi sadržaj
        DocumentModel exportedDocument = new DocumentModel();
        Section exportSection = new Section(exportedDocument);
        exportedDocument.Sections.Add(exportSection);

        // Blocks are copied from the chosen heading onward until the next heading of the same
        // level. Headings of deeper levels are copied as content.
        foreach (Section section in documentModel.Sections)
        {
            foreach (Block block in section.Blocks)
            {
                // Ako smo u sekciji i naiđemo na novi heading istog nivoa izlazimo iz obe petlje
                if (isInHeadingSection && block is Paragraph paragraph && paragraph.ParagraphFormat?.Style?.Name != null && string.Equals(paragraph.ParagraphFormat.Style.Name, $"Heading {nivo}", StringComparison.OrdinalIgnoreCase) && paragraph != currentHeadingParagraph)
                {
                    goto izvoz;
                }

                // Sadržaj ispod heading-a se dodaje u izvezeni dokument
                if (block == currentHeadingParagraph)
                {
                    isInHeadingSection = true;
                }

                if (isInHeadingSection)
                {
                    // Only paragraphs and tables are imported; any other block type under the
                    // heading is not copied.
                    if (block is Paragraph heading)
                    {
                        // Import copies the block with its children into the export document,
                        // together with the styles it refers to.
                        exportSection.Blocks.Add(exportedDocument.Import(heading, true, false));
                    }
                    else if (block is GemBox.Document.Tables.Table tbl)
                    {
                        exportSection.Blocks.Add(exportedDocument.Import(tbl, true, false));
                    }

                    // Ako dodje do novog headera istog nivoa lomi se petlja i u exportovanom dokumentu ostaje sadržaj koji je dodat.
                    if (block is Paragraph newP && newP.ParagraphFormat?.Style?.Name != null && string.Equals(newP.ParagraphFormat.Style.Name, $"Heading {nivo}", System.StringComparison.OrdinalIgnoreCase) && newP != currentHeadingParagraph)
                    {
                        break;
                    }
                }

            }
        }

        // Export the extracted content to RTF format
    izvoz:
        using (var stream = new MemoryStream())
        {
            // The RTF is written to memory and read back as text, so no file is touched.
            exportedDocument.Save(stream, SaveOptions.RtfDefault);
            // The stream has to be rewound before reading, or ReadToEnd returns an empty string.
            stream.Position = 0;
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }





    }

    /// <summary>
    /// Exports the content between the heading level number you specify
    /// </summary>
    /// <param name="number">the heading number you specify</param>
    /// <param name="nivo">the heading level you specify (default: 1)</param>
    /// <returns>Html string content is exported</returns>
    /// <exception cref="ArgumentNullException">Throws if the document (documentModel) is not initialized.</exception>
    public string ExportHeadingContentToHtml(int number, int nivo = 1)
    {
        // Same selection rules as ExportHeadingContentToRtf; only the output format differs.
        if (documentModel == null) throw new ArgumentNullException(nameof(documentModel));

        // Sakupi sve paragrafe u dokumentu
        List<Paragraph> paragraphs = new List<Paragraph>();
        foreach (Section section in documentModel.Sections)
        {
            foreach (Block block in section.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    if (paragraph.ParagraphFormat?.Style?.Name == null)
                    {
                        continue;
                    }
                    if (string.Equals(paragraph.ParagraphFormat.Style.Name, $"Heading {nivo}", StringComparison.OrdinalIgnoreCase))
                    {
                        paragraphs.Add(paragraph);
                    }
                }
            }
        }

        // Proveri da li je traženi broj heading-a validan
        if (number <= 0 || number > paragraphs.Count)
            return string.Empty; // Vrati prazan string ako broj heading-a nije validan

        // Pronađi početni i završni paragraf za traženi heading
        var currentHeadingParagraph = paragraphs[number - 1];
        bool isInHeadingSection = false;

        // Kreiranje dokumenta u koji se izvozi sadržaj
        var exportedDocument = new DocumentModel();
        var exportSection = new Section(exportedDocument);
        exportedDocument.Sections.Add(exportSection);


        foreach (Section section in documentModel.Sections)
        {
            foreach (Block block in section.Blocks)
            {
                // Ako smo u sekciji i naiđemo na novi heading istog nivoa izlazimo iz obe petlje
                if (isInHeadingSection && block is Paragraph paragraph && paragraph.ParagraphFormat?.Style?.Name != null && string.Equals(paragraph.ParagraphFormat.Style.Name, $"Heading {nivo}", StringComparison.OrdinalIgnoreCase) && paragraph != currentHeadingParagraph)
                {
                    goto izvoz;
                }

                //Sadrzaj ispod heading-a se dodaje u izvezeni dokument
                if (block == currentHeadingParagraph)
                {
                    isInHeadingSection = true;
                }

                if (isInHeadingSection)
                {
                    if (block is Paragraph heading)
                    {
                        exportSection.Blocks.Add(exportedDocument.Import(heading, true, false));
                    }
                    else if (block is GemBox.Document.Tables.Table tbl)
                    {
                        exportSection.Blocks.Add(exportedDocument.Import(tbl, true, false));
                    }

                    //Ako dodje do novog headera istog nivoa lomi se petlja i u exportovanom dokumentu ostaje sadrzaj koji je dodat.
                    if (block is Paragraph newP && newP.ParagraphFormat?.Style?.Name != null && string.Equals(newP.ParagraphFormat.Style.Name, $"Heading {nivo}", StringComparison.OrdinalIgnoreCase) && newP != currentHeadingParagraph)
                    {
                        break;
                    }

                }


            }
        }
        // Export the extracted content to HTML format
    izvoz:
        using (var stream = new MemoryStream())
        {
            // The HTML is written to memory and read back as text, so no file is touched.
            exportedDocument.Save(stream, SaveOptions.HtmlDefault);
            // The stream has to be rewound before reading, or ReadToEnd returns an empty string.
            stream.Position = 0;
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }





    }


    /// <summary>
    /// Performs find and replace on all text which contains {{Key}} in word document with value of Json dict.
    /// </summary>
    /// <param name="jsonData">The json dictionary string of name-value pair</param>
    /// <requires>NuGet Pakcage "Newtonsoft.Json" must be installed in the project (install and use latest version).</requires>
    /// <returns><see cref="DocumentHelper"/></returns>
    /// <exception cref="ArgumentNullException">Throws if the document (documentModel) is not initialized.</exception>
    /// <exception cref="ArgumentException">Throws if the json is not valid.</exception>
    public DocumentHelper PerformTextMerge(string jsonData)
    {
        if (documentModel == null) throw new ArgumentNullException(nameof(documentModel));
        // The JSON must be a flat object of string values, for example {"Name":"Ana"}. The literal
        // "null" deserializes to null and is rejected below.
        var replacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);
        if (replacements == null) throw new ArgumentException("Invalid JSON data", nameof(jsonData));

        foreach (Element element in documentModel.GetChildElements(true, ElementType.Paragraph))
        {
            Paragraph paragraph = (Paragraph)element;
            foreach (var replacement in replacements)
            {
                // Key "Name" is searched as the text "{{Name}}".
                string searchText = "{{" + replacement.Key + "}}";
                string replaceText = replacement.Value;

                // Only the first occurrence of each placeholder in a paragraph is replaced. A
                // second "{{Name}}" in the same paragraph stays as it is.
                ContentRange contentRange = paragraph.Content.Find(searchText).FirstOrDefault();
                if (contentRange != null)
                {
                    // A JSON null value clears the placeholder instead of failing.
                    contentRange.LoadText(replaceText ?? string.Empty);
                }
            }
        }

        return this;
    }


    /// <summary>
    /// Deletes the heading and all the content under it that matches the json number array in the word document.
    /// </summary>
    /// <param name="jsonChapterIndexes">The json int array  to be deleted e.g. [1,3,4,5]</param>
    /// <requires>NuGet Pakcage "Newtonsoft.Json" must be installed in the project (install and use latest version).</requires>
    /// <returns><see cref="DocumentHelper"/></returns>
    public DocumentHelper DeleteHeadingsWithContent(string jsonChapterIndexes)
    {
        // Chapter numbers are 1-based Heading 1 positions. For example, [2] removes the second
        // Heading 1 and everything up to the third.
        var chaptersToDelete = JsonConvert.DeserializeObject<List<int>>(jsonChapterIndexes);
        int currentChapter = 0;
        bool deleteCurrentChapter = false;
        var elementsToDelete = new List<Block>();

        foreach (var section in documentModel.Sections)
        {
            foreach (var block in section.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    // Only Heading 1 starts a chapter; lower headings stay inside the current
                    // chapter and are deleted with it.
                    if (paragraph.ParagraphFormat?.Style?.Name?.Equals("heading 1", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        currentChapter++;
                        // Content before the first Heading 1 belongs to chapter 0. It is never
                        // listed, so it is never deleted.
                        deleteCurrentChapter = chaptersToDelete.Contains(currentChapter);
                    }
                }

                // The flag is not reset between sections, so a chapter that spans a section
                // boundary is removed completely.
                if (deleteCurrentChapter)
                {
                    elementsToDelete.Add(block);
                }
            }
        }

        // Removal happens after the scan, because removing blocks while enumerating section.Blocks
        // would break the enumeration.
        foreach (var element in elementsToDelete)
        {
            element?.ParentCollection?.Remove(element);
        }

        return this;
    }





    /// <summary>
    /// Konvertuje Markdown tekst u HTML i dodaje ga u dokument.
    /// </summary>
    /// <param name="markdown">Markdown tekst.</param>
    /// <param name="cssFile">Putanja do CSS fajla čiji se sadržaj ubacuje u style tag (opciono).</param>
    /// <param name="stylename">Ne koristi se.</param>
    /// <param name="styleName">Ime stila za paragrafe (opciono).</param>
    /// <returns><see cref="DocumentHelper"/></returns>
    public DocumentHelper InsertMarkdownAsHtml(string markdown, string cssFile = "", string stylename = "", string styleName = null)
    {
        if (documentModel == null) throw new ArgumentNullException(nameof(documentModel));

        // UseAdvancedExtensions enables Markdig extras such as pipe tables, which become tables
        // after the HTML import below.
        var pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
        var htmlContent = Markdig.Markdown.ToHtml(markdown, pipeline);

        string completeFile = @"
        <html>
        <style>
        </style>
        <body>
        <p>SADRZAJ</p>
        </body>
        </html>";

        // Markdig output replaces the SADRZAJ marker inside the template body.
        completeFile = completeFile.Replace("SADRZAJ", htmlContent);

        // Dodajte sadržaj CSS fajla unutar style taga u HTML
        if (!string.IsNullOrEmpty(cssFile))
        {
            // The CSS file is read on every call, and its text goes right after the opening style
            // tag.
            string styleContent = File.ReadAllText(cssFile);
            completeFile = completeFile.Replace("<style>", "<style>" + styleContent);
        }

        // Paragraph and table styling of the imported HTML is handled by AddHtmlToNewParagraph.
        AddHtmlToNewParagraph(completeFile, styleName);

        return this;
    }

    /// <summary>
    /// Kopira poglavlja određena brojevima u JSON formatu u novi GemBox.Document.DocumentHelper.
    /// </summary>
    /// <param name="jsonChapterIndexes">JSON string koji predstavlja niz brojeva (int32) za poglavlja koja se kopiraju.</param>
    /// <returns>Novi instantu GemBox.Document.DocumentHelper koji sadrži kopirana poglavlja.</returns>
    public DocumentHelper CopyChaptersToNewDocument(string jsonChapterIndexes)
    {
        // An empty string is rejected before parsing, and an empty array "[]" is rejected after
        // parsing, so at least one chapter is always requested.
        if (string.IsNullOrEmpty(jsonChapterIndexes)) throw new ArgumentException("JSON string ne može biti null ili prazan", nameof(jsonChapterIndexes));

        var chapterIndexes = JsonConvert.DeserializeObject<int[]>(jsonChapterIndexes);
        if (chapterIndexes == null || chapterIndexes.Length == 0) throw new ArgumentException("Nevažeći JSON podaci", nameof(jsonChapterIndexes));

        var newDocument = new GemBox.Document.DocumentModel();
        newDocument.Settings.UpdateStylesOnOpen = true;
        // Settings of the source document are cloned into the new one.
        documentModel?.Settings.Clone(newDocument); // Kloniranje podešavanja u novi dokument

        int currentChapterIndex = 0;
        bool copyCurrentChapter = false;

        foreach (var section in documentModel?.Sections)
        {
            foreach (var block in section.Blocks)
            {
                // Chapters are counted the same way as in DeleteHeadingsWithContent: Heading 1 in
                // any letter case, 1-based, and content before the first heading never matches.
                if (block is Paragraph paragraph && paragraph.ParagraphFormat?.Style?.Name?.Equals("Heading 1", StringComparison.OrdinalIgnoreCase) == true)
                {
                    currentChapterIndex++;
                    copyCurrentChapter = chapterIndexes.Contains(currentChapterIndex);
                }

                if (copyCurrentChapter)
                {
                    // Every copied block goes into one section, so page setup that differed
                    // between source sections is not carried over.
                    if (newDocument.Sections.Count == 0)
                        newDocument.Sections.Add(new GemBox.Document.Section(newDocument));

                    // Import brings the styles a block uses into the new document; without it the
                    // block would still belong to the source model.
                    var cloned = newDocument.Import(block, true);
                    newDocument.Sections[0].Blocks.Add(cloned);
                }
            }
        }
        // The Title style is set to size 16 and list numbering is cleared from the ListNumber and
        // ListContinue styles in the new document.
        var titleStyle = (ParagraphStyle)newDocument.Styles.GetOrAdd(StyleTemplateType.Title);
        titleStyle.CharacterFormat.Size = 16;
        var listNumberStyle = (ParagraphStyle)newDocument.Styles.GetOrAdd(StyleTemplateType.ListNumber);
        documentModel.Styles.GetOrAdd(StyleTemplateType.ListNumber);
        listNumberStyle.ListFormat.ClearFormatting();
        var listContinueStyle = (ParagraphStyle)newDocument.Styles.GetOrAdd(StyleTemplateType.ListContinue);
        listContinueStyle.ListFormat.ClearFormatting();
        // The result is a new helper; this helper and its document are not changed by the copy.
        return new DocumentHelper(newDocument);

    }

    /// <summary>
    /// Dodaje numerusane brojeve uz headere gde svaki Headinng 1 dobija jedinstven redni broj
    /// heading 1.1 heading 2.2.1 heading 2.2.2 heading x.... i td.
    /// </summary>
    /// <returns></returns>
    public DocumentHelper AddNumberedPrefixesToHeadings()
    {
        // Prefixes are written straight into the heading text, so calling this twice adds a second
        // prefix.
        List<Element> headingElements = documentModel?.GetChildElements(true, ElementType.Paragraph).ToList();
        Dictionary<int, int> counters = new Dictionary<int, int>();

        foreach (Element element in headingElements)
        {
            Paragraph paragraph = (Paragraph)element;
            string styleName = paragraph.ParagraphFormat?.Style?.Name;

            if (styleName != null && styleName.StartsWith("Heading ", StringComparison.OrdinalIgnoreCase))
            {
                // The level comes from the style name. "Heading 2" gives 2; a style such as
                // "Heading X" fails TryParse and is left unnumbered.
                if (int.TryParse(styleName.Substring("Heading ".Length), out int nivo))
                {
                    if (!counters.ContainsKey(nivo))
                    {
                        counters[nivo] = 0;
                    }

                    counters[nivo]++;

                    // Reset all deeper level counters.
                    for (int i = nivo + 1; i <= counters.Keys.Max(); i++)
                    {
                        counters[i] = 0;
                    }

                    // Generate prefix for current heading based on hierarchical numbering.
                    string prefix = string.Join(".", counters.Where(kvp => kvp.Key <= nivo).OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value)) + ".";

                    // Insert generated prefix at the beginning of the heading text.
                    paragraph.Content.Start.LoadText(prefix + " ");
                }
            }
        }
        return this;
    }

    /// <summary>
    /// Zamenjuje zadati podstring sa tabelom u svim sekcijama dokumenta.
    /// </summary>
    /// <param name="marker">Markirani tekst koji se zamenjuje.</param>
    /// <param name="table">Tabela koja se ubacuje.</param>
    /// <returns>Referenca na trenutnu instancu DocumentHelper radi omogućavanja chain metoda.</returns>
    public DocumentHelper ReplaceTextWithTable(string marker, GemBox.Document.Tables.Table table)
    {
        foreach (var section in documentModel.Sections)
        {
            for (int i = 0; i < section.Blocks.Count; i++)
            {
                var paragraph = section.Blocks[i] as Paragraph;
                if (paragraph != null)
                {
                    // The match is case-insensitive and covers the whole paragraph. The paragraph
                    // holding the marker is removed entirely, including any other text in it.
                    if (paragraph.Content.ToString().Contains(marker, StringComparison.OrdinalIgnoreCase))
                    {
                        // The paragraph's alignment is carried over to the table, so a centered
                        // marker gives a centered table.
                        var alignment = paragraph.ParagraphFormat.Alignment;
                        section.Blocks.RemoveAt(i);
                        table.TableFormat.Alignment = alignment;
                        // The table passed in is inserted itself, not a copy.
                        section.Blocks.Insert(i, table);
                        // Only the first matching top-level paragraph is replaced. Paragraphs
                        // inside tables are not searched, because only section blocks are scanned.
                        return this; // Završava se metoda nakon prve zamene
                    }
                }
            }
        }
        return this;
    }

    /// <summary>
    /// chapterIndex and tableIndex are both 1-based. Returns null when the chapter has fewer tables
    /// or does not exist.
    /// </summary>
    public DocumentTableProxy FindTableInChapter(int chapterIndex, int tableIndex)
    {
        int currentChapterIndex = 0;
        bool inCorrectChapter = false;
        int tableCounter = 0;

        // The walk goes through all descendants in document order, so tables nested inside table
        // cells are also counted.
        foreach (var element in documentModel.GetChildElements(true))
        {
            if (element is Paragraph paragraph)
            {
                if (paragraph.ParagraphFormat?.Style?.Name == null)
                {
                    continue;
                }
                // Check for the end of the current chapter/heading
                if (paragraph.ParagraphFormat.Style.Name.Equals("Heading 1", StringComparison.OrdinalIgnoreCase))
                {
                    currentChapterIndex++;
                    inCorrectChapter = currentChapterIndex == chapterIndex;

                    // We might transition into a new chapter so break if we no longer need to look
                    if (currentChapterIndex > chapterIndex)
                    {
                        break;
                    }
                }
            }

            if (inCorrectChapter && element is GemBox.Document.Tables.Table table)
            {
                tableCounter++;

                if (tableCounter == tableIndex)
                    return new DocumentTableProxy(this, table);
            }
        }

        return null;
    }

    /// <summary>
    /// Adds a table to the currently active section.
    /// </summary>
    /// <param name="table">Tabela koja će biti dodata.</param>
    /// <returns><see cref="DocumentTableProxy"/> za dodatu tabelu</returns>
    public DocumentTableProxy AddTableToNewParagraph(GemBox.Document.Tables.Table table, string naslov = "", int alignment = 0)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");
        if (table == null) throw new ArgumentNullException(nameof(table));
        if (documentModel.Sections.Count == 0)
        {
            activeSection = new GemBox.Document.Section(documentModel);
            documentModel.Sections.Add(activeSection);
        }

        if (!string.IsNullOrEmpty(naslov))
        {
            // WriteLine ends the current paragraph and opens a fresh one, so the caption does not
            // merge with earlier text.
            WriteLine();

            WriteFormatted(naslov);

            // Zadnji paragraf koji je upravo dodat.
            var paragraph = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();
            paragraph.ParagraphFormat.SpaceBefore = 10;
            paragraph.ParagraphFormat.SpaceAfter = 1;
            paragraph.CharacterFormatForParagraphMark.Italic = true;

            // The first call creates the NaslovTabele style from this caption's format. Later
            // calls reuse that style unchanged.
            SaveCurrentParagraphStyleAsNewStyle("NaslovTabele");

            ApplyStyleToCurrentParagraph("NaslovTabele");

            paragraph.ParagraphFormat.Style.CharacterFormat.Italic = true;
        }

        // Dodaje kopiju tabele
        var tableCopy = table.Clone(true);
        documentModel.Sections[documentModel.Sections.Count - 1].Blocks.Add(tableCopy);

        // alignment is cast without a check, and 0 is the first HorizontalAlignment value.
        var align = (HorizontalAlignment)alignment;


        tableCopy.TableFormat.Alignment = align;

        return new DocumentTableProxy(this, tableCopy);
    }

    /// <summary>
    /// Adds a paragraph to the currently active section.
    /// The text is uploaded to the new paragraph having the current paragraph format (text style).
    /// This function serves as a simple formatting of plain text style and does not support additional formatting.
    /// </summary>
    /// <param name="text">Text to be added</param>
    /// <param name="styleName">Particular style of the text you can specify.</param>
    /// <returns><see cref="DocumentHelper"/></returns>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the document model has not been initialized.
    /// </exception>
    /// <exception cref="ArgumentNullException">
    /// Thrown when the given text parameter is null.
    /// </exception>

    public DocumentHelper AddTextToNewParagraph(string text, string styleName = null)
{
    if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");
    if (text == null) throw new ArgumentNullException(nameof(text));

    // Kreiranje novog paragrafa sa tekstom
    var paragraph = new Paragraph(documentModel, text);

    // If a style name is specified and exists in the document, use that style.
    if (!string.IsNullOrEmpty(styleName) && documentModel.Styles.Contains(styleName))
    {
        paragraph.ParagraphFormat.Style = (ParagraphStyle)documentModel.Styles[styleName];
    }
    else
    {
        // Default to using the current style if no style name is provided or the style doesn't exist.
        paragraph.ParagraphFormat.Style = GetCurrentStyle().GetParagraphStyle();
    }

    // Dodavanje paragrafa u trenutnu sekciju
    if (documentModel.Sections.Count == 0)
    {
        var section = new GemBox.Document.Section(documentModel);
        section.Blocks.Add(paragraph);
        documentModel.Sections.Add(section);
        activeSection = section;
    }
    else
    {
        documentModel.Sections[documentModel.Sections.Count - 1].Blocks.Add(paragraph);
        activeSection = documentModel.Sections[documentModel.Sections.Count - 1];
    }

    return this;
}


    public DocumentHelper AddRtfTextToNewParagraph(string rtfText)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");
        // An empty string is rejected as well as null.
        if (string.IsNullOrEmpty(rtfText)) throw new ArgumentNullException(nameof(rtfText));

        // Kreiranje inicijalnog paragrafa koji će držati RTF sadržaj
        var paragraph = new Paragraph(documentModel);

        // Konvertujte prosleđeni RTF tekst u DocumentModel objekat
        using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(rtfText)))
        {
            var loadOptions = new RtfLoadOptions();
            var tempDocumentModel = GemBox.Document.DocumentModel.Load(ms, loadOptions);

            // Prenesite sadržaj iz privremenog modela u trenutni paragraf
            foreach (var block in tempDocumentModel.Sections[0].Blocks)
            {
                if (block is Paragraph tempParagraph)
                {
                    foreach (var inline in tempParagraph.Inlines)
                    {
                        // Inlines are imported because each one still belongs to the temporary
                        // document.
                        paragraph.Inlines.Add(documentModel.Import(inline, true));
                    }
                }
            }
        }

        // Dodavanje paragrafa u trenutnu sekciju
        if (documentModel.Sections.Count == 0)
        {
            var section = new GemBox.Document.Section(documentModel);
            section.Blocks.Add(paragraph);
            documentModel.Sections.Add(section);
            activeSection = section;
        }
        else
        {
            documentModel.Sections[documentModel.Sections.Count - 1].Blocks.Add(paragraph);
            activeSection = documentModel.Sections[documentModel.Sections.Count - 1];
        }

        return this;
    }

    /// <summary>
    /// Adds HTML content as a new paragraph to the currently active section.
    /// </summary>
    /// <param name="htmlContent">HTML content to be added as a new paragraph.</param>
    /// <param name="styleName">Name of the paragraph style to be associated with the new paragraph (optional).</param>
    /// <returns>The DocumentHelper instance for chaining methods.</returns>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the document model has not been initialized.
    /// </exception>
    public DocumentHelper AddHtmlToNewParagraph(string htmlContent, string styleName = null)
    {
        bool imaTabele = false;
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");
        // With no style given, paragraphs take the current style; that name must exist in
        // documentModel.Styles for the lookup below.
        if (string.IsNullOrEmpty(styleName))
        {
            styleName = GetCurrentStyle().Name;
        }

        var loadOptions = new HtmlLoadOptions();
        loadOptions.HtmlType = HtmlType.Html;

        // With both Inherit options on, the imported HTML takes paragraph and character formatting
        // from the document's defaults.
        loadOptions.InheritParagraphFormat = true;
        loadOptions.InheritCharacterFormat = true;

        // The bytes are produced with the load options' own encoding, so the parser reads them
        // back the same way.
        using (var ms = new MemoryStream(loadOptions.Encoding.GetBytes(htmlContent)))
        {
            var htmlDocument = GemBox.Document.DocumentModel.Load(ms, loadOptions);
            // One shared table style is fetched once, before the loop, and reused for every
            // imported table.
            var tableStyle = DocumentTableProxy.VfpGridTable4Accent3Style(documentModel, 10);

            foreach (var htmlSection in htmlDocument.Sections)
            {
                foreach (var htmlBlock in htmlSection.Blocks)
                {
                    // Import deep-copies each block, together with its styles, into this document
                    // before it is added.
                    var importedContent = documentModel.Import(htmlBlock, true);

                    // Blocks go to the active section, unlike most writing methods, which use the
                    // last section.
                    activeSection.Blocks.Add(importedContent);


                    // When a table will be recognized then apply predefined table style so the document looks better
                    if (importedContent is GemBox.Document.Tables.Table tbl)
                    {
                        imaTabele = true;
                                tbl.TableFormat.Style = tableStyle;
                                tbl.TableFormat.StyleOptions |= TableStyleOptions.BandedRows;
                                tbl.TableFormat.StyleOptions |= TableStyleOptions.FirstRow;
                    }

                    // Paragraphs without a style or with the "Normal" style get the requested or code style
                    if (importedContent is GemBox.Document.Paragraph para)
                    {
                        if (para.ParagraphFormat.Style == null || para?.ParagraphFormat?.Style?.Name?.Equals("Normal", StringComparison.OrdinalIgnoreCase) == true)
                        {
                            if (!DocumentServices.IsParagraphFontMonospace(para))
                            {
                                // The first Normal paragraph after a table gets the Normal style
                                // instead of the requested one, and the flag is then cleared.
                                // Paragraphs after that get the requested style again.
                                if (imaTabele)
                                {
                                    para.ParagraphFormat.Style = (ParagraphStyle)documentModel.Styles.GetOrAdd(StyleTemplateType.Normal);
                                    imaTabele = false;
                                }
                                else
                                {
                                    para.ParagraphFormat.Style = (ParagraphStyle)documentModel.Styles[styleName];
                                }

                            }
                            else
                            {
                                // Once a Code style exists it is reused, but its font is forced
                                // back to Consolas 10 each time.
                                if (documentModel.Styles.Contains("Code"))
                                {
                                    para.ParagraphFormat.Style = (ParagraphStyle)documentModel.Styles["Code"];
                                    para.ParagraphFormat.Style.CharacterFormat.FontName = "Consolas";
                                    para.ParagraphFormat.Style.CharacterFormat.Size = 10;
                                }
                                else
                                {

                                    // Create a code paragraph style
                                    var codeStyle = (ParagraphStyle)GemBox.Document.Style.CreateStyle(StyleTemplateType.Normal, documentModel);
                                    codeStyle.Name = "Code";
                                    documentModel.Styles.Add(codeStyle);

                                    codeStyle.ParagraphFormat.LeftIndentation = 0;
                                    codeStyle.ParagraphFormat.RightIndentation = 0;
                                    codeStyle.ParagraphFormat.SpaceBefore = 6;
                                    codeStyle.ParagraphFormat.SpaceAfter = 12;
                                    codeStyle.ParagraphFormat.LineSpacing = 1;
                                    codeStyle.ParagraphFormat.LineSpacingRule = LineSpacingRule.Multiple;
                                    codeStyle.ParagraphFormat.NoSpaceBetweenParagraphsOfSameStyle = true;
                                    codeStyle.CharacterFormat.Bold = false;
                                    codeStyle.CharacterFormat.Italic = false;
                                    codeStyle.CharacterFormat.UnderlineStyle = UnderlineType.None;
                                    codeStyle.CharacterFormat.FontColor = Color.Black;
                                    codeStyle.CharacterFormat.HighlightColor = Color.Empty;
                                    codeStyle.CharacterFormat.FontName = "Consolas";
                                    codeStyle.CharacterFormat.Size = 10;
                                    para.ParagraphFormat.Style = codeStyle;
                                }



                            }
                        }
                    }
                }
            }
        }

        return this;
    }

    


    /// <summary>
    /// Adds content to the last paragraph of the active document section using the specified formatting.
    /// </summary>
    /// <param name="text">The textual content to be added.</param>
    /// <param name="bold">A boolean indicating if the text should be bold.</param>
    /// <param name="italic">A boolean indicating if the text should be italic.</param>
    /// <param name="underline">A boolean indicating if the text should be underlined.</param>
    /// <param name="strikethrough">A boolean indicating if the text should have a strikethrough.</param>
    /// <param name="textColor">The color of the text specified in hex format (e.g., "#RRGGBB").</param>
    /// <param name="backgroundColor">The color of the text background specified in hex format (e.g., "#RRGGBB").</param>
    /// <param name="fontName">The font name for the text.</param>
    /// <returns>Returns the DocumentHelper instance for chaining methods.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the document model is not initialized.</exception>
    public DocumentHelper Write(
       string text,
       bool bold = false,
       bool italic = false,
       bool underline = false,
       bool strikethrough = false,
       string textColor = null,
       string backgroundColor = null,
       string fontName = null)
    {
        if (documentModel == null)
            throw new InvalidOperationException("DocumentModel is not initialized.");

        // Text goes into the last paragraph of the last section, whatever activeSection points to.
        // Repeated calls keep extending the same line.
        var paragraph = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();
        if (paragraph == null)
        {
            paragraph = new Paragraph(documentModel);
            documentModel.Sections.Last().Blocks.Add(paragraph);
            // The current style is applied by name to the last paragraph of activeSection. That
            // paragraph is the new one only when activeSection is the last section.
            SetParagraphStyle(currentStyle.Name);
        }

        var run = new Run(documentModel, text);
        ApplyFormatting(run, bold, italic, underline, strikethrough, textColor, backgroundColor, fontName);
        paragraph.Inlines.Add(run);

        return this;
    }

    /// <summary>
    /// Adds content as a line in the active document section and starts a new paragraph.
    /// </summary>
    /// <param name="text">The textual content to be added as a line.</param>
    /// <returns>Returns the DocumentHelper instance for chaining methods.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the document model is not initialized.</exception>
    public DocumentHelper WriteLine(
    string text = "",
    bool bold = false,
    bool italic = false,
    bool underline = false,
    bool strikethrough = false,
    string textColor = null,
    string backgroundColor = null,
    string fontName = null,
    string styleName = null) // Parameter for paragraph style name
    {
        if (documentModel == null)
            throw new InvalidOperationException("DocumentModel is not initialized.");

        // The text finishes the last paragraph, and a new empty paragraph follows. The next Write
        // therefore starts on a new line.
        var paragraph = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();
        if (paragraph == null)
        {
            paragraph = new Paragraph(documentModel);
            documentModel.Sections.Last().Blocks.Add(paragraph);
        }

        var run = new Run(documentModel, text);
        ApplyFormatting(run, bold, italic, underline, strikethrough, textColor, backgroundColor, fontName);
        paragraph.Inlines.Add(run);

        // Create a new paragraph and apply the specified or current paragraph style
        var newParagraph = new Paragraph(documentModel);
        // An unknown style name falls back to the current style, so it never throws.
        if (!string.IsNullOrEmpty(styleName) && documentModel.Styles.Contains(styleName))
        {
            // Apply the specified style if it exists
            newParagraph.ParagraphFormat.Style = (ParagraphStyle)documentModel.Styles[styleName];
        }
        else
        {
            // Otherwise, apply the current paragraph style from GetCurrentStyle()
            newParagraph.ParagraphFormat.Style = GetCurrentStyle().GetParagraphStyle();
        }

        documentModel.Sections.Last().Blocks.Add(newParagraph);

        return this;
    }

    /// <summary>
    /// Adds content to the active document's latest paragraph, and parses Markdown syntax for styling.
    /// </summary>
    /// <param name="text">The textual content, potentially containing Markdown syntax, to be added.</param>
    /// <returns>Returns the DocumentHelper instance for chaining methods.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the document model is not initialized.</exception>
    public DocumentHelper WriteFormatted(string text)
    {
        if (documentModel == null)
            throw new InvalidOperationException("DocumentModel is not initialized.");

        // Line breaks become spaces, so one call always fills a single paragraph. Use
        // WriteFormattedText for multi-line input.
        text = text.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");

        // ParseMarkdown may itself append paragraphs (for headings and list items). The runs it
        // returns are added to the last paragraph, looked up below.
        var runs = ParseMarkdown(text, documentModel);

        var paragraph = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();
        if (paragraph == null)
        {
            paragraph = new Paragraph(documentModel);
            documentModel.Sections.Last().Blocks.Add(paragraph);
            SetParagraphStyle(currentStyle.Name);
        }

        foreach (var run in runs)
        {
            paragraph.Inlines.Add(run);
        }

        return this;
    }

    public DocumentHelper WriteFormattedText(string text, bool forceNewParagraph = false)
    {
        if (documentModel == null)
            throw new InvalidOperationException("DocumentModel is not initialized.");

        var paragraph = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();
        if (paragraph == null)
        {
            paragraph = new Paragraph(documentModel);
            documentModel.Sections.Last().Blocks.Add(paragraph);
            SetParagraphStyle(currentStyle.Name);
        }

        // Each line is handled separately. For example, "a\n\nb" gives "a", then a paragraph
        // break, then "b".
        var lines = text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

        foreach (var line in lines)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                var old = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();

                // An empty paragraph is added only when the last paragraph has text, so several
                // blank lines in a row give a single break.
                if (old == null || !string.IsNullOrWhiteSpace(old.Content.ToString())) WriteLine();
            }
            else
            {
                WriteFormatted(line);
                // With forceNewParagraph, every non-blank line ends its own paragraph even without
                // a blank line after it.
                if (forceNewParagraph)
                {
                    var old = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();

                    if (old == null || !string.IsNullOrWhiteSpace(old.Content.ToString())) WriteLine();
                }
            }
        }

        return this;
    }

    // Metoda za parsiranje Markdown sintakse
    private List<Run> ParseMarkdown(string text, DocumentModel documentModel)
    {
        var styledRuns = new List<Run>();

        // Poništenje svih neželjenih karaktera prilikom prenosa iz SQL tabele kao i pri otvaranju dokumenta
        text = text.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");

        // One to six leading # characters mark a heading. For example, "## Title" becomes Heading
        // 2 with text "Title". Seven or more fall through to normal text, and the # characters
        // stay.
        if (text.StartsWith("#"))
        {
            int nivo = 0;
            while (nivo < text.Length && text[nivo] == '#')
            {
                nivo++;
            }
            if (nivo > 0 && nivo <= 6)
            {
                var heading = text.Substring(nivo).Trim();
                var oldParagraph = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();
                var oldParaStyle = oldParagraph?.ParagraphFormat.Style;

                // The heading replaces the last paragraph's text and style instead of adding a new
                // paragraph. This pairs with WriteLine leaving an empty paragraph behind.
                if (oldParagraph != null)
                {
                    oldParagraph.ParagraphFormat.Style = (ParagraphStyle)documentModel.Styles.GetOrAdd(StyleTemplateType.Heading1 + (nivo - 1));
                    oldParagraph.Content.LoadText(heading);
                }
                else
                {
                    var paragraph = new Paragraph(documentModel);
                    oldParaStyle = (ParagraphStyle)documentModel.Styles.GetOrAdd(StyleTemplateType.Normal);

                    paragraph.ParagraphFormat.Style = (ParagraphStyle)documentModel.Styles.GetOrAdd(StyleTemplateType.Heading1 + (nivo - 1));
                    paragraph.Content.LoadText(heading);
                    documentModel.Sections.Last().Blocks.Add(paragraph);
                }

                // A paragraph with the previous style follows the heading, so later text does not
                // continue in heading style.
                var newParagraph = new Paragraph(documentModel);
                if (oldParaStyle != null)
                {
                    newParagraph.ParagraphFormat.Style = oldParaStyle;
                }

                documentModel.Sections.Last().Blocks.Add(newParagraph);

                // The empty list tells the caller nothing more to add, because the heading text
                // was already loaded directly.
                return styledRuns;
            }
        }

        // Only indents of zero, two or four spaces before "- " are recognised, giving list levels
        // 0, 1 and 2. Other indents are treated as plain text.
        if (text.StartsWith("- ") || text.StartsWith("  - ") || text.StartsWith("    - "))
        {
            int listLevel = 0;
            if (text.StartsWith("  - "))
            {
                listLevel = 1;
                text = text.Substring(4).Trim(); // Remove two spaces and dash
            }
            else if (text.StartsWith("    - "))
            {
                listLevel = 2;
                text = text.Substring(6).Trim(); // Remove four spaces and dash
            }
            else
            {
                text = text.Substring(2).Trim(); // Remove single dash and space
            }

            var para = new Paragraph(documentModel);
            // Each list item gets its own new ListStyle object.
            var styleListItem = new ListStyle(ListTemplateType.BulletDefault);
            para.ListFormat.Style = styleListItem;
            para.ListFormat.ListLevelNumber = listLevel;
            // The list paragraph is appended now, so the caller's lookup of the last paragraph
            // finds it and the item's runs land inside it.
            documentModel.Sections.Last().Blocks.Add(para);

            styledRuns.AddRange(ParseLine(text, para, documentModel));
            return styledRuns;

        }
        else
        {
            styledRuns.AddRange(ParseLine(text, null, documentModel));
            return styledRuns;
        }
    }

    private List<Run> ParseLine(string text, Paragraph paragraph, DocumentModel documentModel)
    {
        var styledRuns = new List<Run>();
        var buffer = new StringBuilder();
        bool isBold = false, isItalic = false;
        bool isBoldItalic = false;
        bool isUnderline = false, isStrikethrough = false;
        bool isRed = false, isYellowHighlight = false;
        bool isCode = false;

        // Markers toggle state, and an unclosed marker keeps its formatting to the end of the
        // line.
        for (int i = 0; i < text.Length; i++)
        {
            // Handle Bold + Italic (***)
            if (i + 2 < text.Length && text.Substring(i, 3) == "***")
            {
                if (buffer.Length > 0)
                {
                    var run = new Run(documentModel, buffer.ToString());
                    ApplyFormatting(run, isBold, isItalic, isUnderline, isStrikethrough, isRed ? "#FF0000" : null, isYellowHighlight ? "#FFFF00" : null, isCode ? "Consolas" : null);
                    styledRuns.Add(run);
                    buffer.Clear();
                }
                isBoldItalic = !isBoldItalic;
                // *** sets bold and italic together. A following ** or * toggles just one of them,
                // which can leave the two out of step.
                isBold = isItalic = isBoldItalic;  // Set both at the same time
                i += 2; // Skip the next two '*' characters
            }
            // Handle Bold (**)
            else if (i + 1 < text.Length && text.Substring(i, 2) == "**")
            {
                if (buffer.Length > 0)
                {
                    var run = new Run(documentModel, buffer.ToString());
                    ApplyFormatting(run, isBold, isItalic, isUnderline, isStrikethrough, isRed ? "#FF0000" : null, isYellowHighlight ? "#FFFF00" : null, isCode ? "Consolas" : null);
                    styledRuns.Add(run);
                    buffer.Clear();
                }
                isBold = !isBold;
                i++; // Skip the next '*' character
            }

            // Handle Underline (__)
            else if (i + 1 < text.Length && text.Substring(i, 2) == "__")
            {
                int countUnderscores = 2;
                while (i + countUnderscores < text.Length && text[i + countUnderscores] == '_')
                {
                    countUnderscores++;
                }
                // Exactly two underscores toggle underline. Three or more, as in "snake___case",
                // are kept as literal text.
                if (countUnderscores == 2)
                {
                    if (buffer.Length > 0)
                    {
                        var run = new Run(documentModel, buffer.ToString());
                        ApplyFormatting(run, isBold, isItalic, isUnderline, isStrikethrough, isRed ? "#FF0000" : null, isYellowHighlight ? "#FFFF00" : null, isCode ? "Consolas" : null);
                        styledRuns.Add(run);
                        buffer.Clear();
                    }
                    isUnderline = !isUnderline;
                    i++; // Preskoči jedan dodatni karakter ako je u pitanju par
                }
                else
                {
                    // Ako ima više od dva underscore-a, tretira ih kao obične karaktere
                    buffer.Append(text.Substring(i, countUnderscores));
                    // The loop's own increment covers the first underscore, so one less is skipped
                    // here.
                    i += countUnderscores - 1; // Preskoči sve underscore-e osim prvog jer će for loop preći na prvi
                }
            }

            // Handle Strikethrough (~~)
            else if (i + 1 < text.Length && text.Substring(i, 2) == "~~")
            {
                if (buffer.Length > 0)
                {
                    var run = new Run(documentModel, buffer.ToString());
                    ApplyFormatting(run, isBold, isItalic, isUnderline, isStrikethrough, isRed ? "#FF0000" : null, isYellowHighlight ? "#FFFF00" : null, isCode ? "Consolas" : null);
                    styledRuns.Add(run);
                    buffer.Clear();
                }
                isStrikethrough = !isStrikethrough;
                i++; // Skip the next '~' character
            }
            // Handle Yellow Highlight (===)
            else if (i + 2 < text.Length && text.Substring(i, 3) == "===")
            {
                if (buffer.Length > 0)
                {
                    var run = new Run(documentModel, buffer.ToString());
                    ApplyFormatting(run, isBold, isItalic, isUnderline, isStrikethrough, isRed ? "#FF0000" : null, isYellowHighlight ? "#FFFF00" : null, isCode ? "Consolas" : null);
                    styledRuns.Add(run);
                    buffer.Clear();
                }
                isYellowHighlight = !isYellowHighlight;
                i += 2; // Skip the next '=' characters
            }
            // Handle Red Text (==)
            else if (i + 1 < text.Length && text.Substring(i, 2) == "==")
            {
                if (buffer.Length > 0)
                {
                    var run = new Run(documentModel, buffer.ToString());
                    ApplyFormatting(run, isBold, isItalic, isUnderline, isStrikethrough, isRed ? "#FF0000" : null, isYellowHighlight ? "#FFFF00" : null, isCode ? "Consolas" : null);
                    styledRuns.Add(run);
                    buffer.Clear();
                }
                isRed = !isRed;
                i++; // Skip the next '=' character
            }

            // Handle Backtick (`)

            else if (text[i] == '`')
            {
                if (buffer.Length > 0)
                {
                    var run = new Run(documentModel, buffer.ToString());
                    ApplyFormatting(run, isBold, isItalic, isUnderline, isStrikethrough, isRed ? "#FF0000" : null, isYellowHighlight ? "#FFFF00" : null, isCode ? "Consolas" : null);
                    styledRuns.Add(run);
                    buffer.Clear();
                }
                isCode = !isCode;
            }
            // Handle Single Italic (*)
            else if (text[i] == '*')
            {
                if (buffer.Length > 0)
                {
                    var run = new Run(documentModel, buffer.ToString());
                    ApplyFormatting(run, isBold, isItalic, isUnderline, isStrikethrough, isRed ? "#FF0000" : null, isYellowHighlight ? "#FFFF00" : null, isCode ? "Consolas" : null);
                    styledRuns.Add(run);
                    buffer.Clear();
                }
                isItalic = !isItalic;
            }
            // Handle regular text
            else
            {
                // Characters that start no marker, such as a single '_', '~' or '=', are kept as
                // plain text.
                buffer.Append(text[i]);
            }
        }

        // Add any remaining text to runs
        if (buffer.Length > 0)
        {
            var run = new Run(documentModel, buffer.ToString());
            ApplyFormatting(run, isBold, isItalic, isUnderline, isStrikethrough, isRed ? "#FF0000" : null, isYellowHighlight ? "#FFFF00" : null, isCode ? "Consolas" : null);
            styledRuns.Add(run);
        }

        return styledRuns;
    }

    /// <summary>
    /// Flags only ever switch formatting on; false leaves whatever the run inherits. fontSize -1
    /// means no change.
    /// </summary>
    private void ApplyFormatting(Run run, bool bold, bool italic, bool underline, bool strikethrough, string textColor, string backgroundColor, string fontName, int fontSize = -1)
    {
        if (bold) run.CharacterFormat.Bold = true;
        if (italic) run.CharacterFormat.Italic = true;
        if (underline) run.CharacterFormat.UnderlineStyle = UnderlineType.Single;
        if (strikethrough) run.CharacterFormat.Strikethrough = true;

        if (!string.IsNullOrEmpty(textColor))
        {
            // ColorConverter accepts "#RRGGBB" as well as known color names such as "Red". An
            // unparsable value throws here.
            var converter = new System.Drawing.ColorConverter();
            var convertedColor = (System.Drawing.Color)converter.ConvertFromString(textColor);
            // Only red, green and blue are carried over; the alpha channel of the parsed color is
            // dropped.
            run.CharacterFormat.FontColor = new GemBox.Document.Color(convertedColor.R, convertedColor.G, convertedColor.B);
        }

        if (!string.IsNullOrEmpty(backgroundColor))
        {
            var converter = new System.Drawing.ColorConverter();
            var convertedColor = (System.Drawing.Color)converter.ConvertFromString(backgroundColor);
            run.CharacterFormat.HighlightColor = new GemBox.Document.Color(convertedColor.R, convertedColor.G, convertedColor.B);
        }

        if (!string.IsNullOrEmpty(fontName))
        {
            run.CharacterFormat.FontName = fontName;
        }

        if (fontSize != -1)
        {
            run.CharacterFormat.Size = fontSize;
        }
    }

    /// <summary>
    /// Kreira praznu tabelu i vraća proxy za manipulaciju tabelom.
    /// </summary>
    /// <returns>Proxy objekat DocumentTableProxy koji omogućava manipulaciju kreiranom tabelom.</returns>
    public DocumentTableProxy CreateEmptyTable(int tableWidthPercentage = 100)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        var table = new GemBox.Document.Tables.Table(documentModel);

        ParagraphStyle normalParagraphStyle =
         DocumentTableProxy.CreateTableNormalParagraphStyle(documentModel, 10);


        // Width is given as a percentage of the available width, for example 100 for full width.
        table.TableFormat.PreferredWidth = new TableWidth(tableWidthPercentage, TableWidthUnit.Percentage);
        var proxy = new DocumentTableProxy(this, table);
        // The table is not added to the document. The caller inserts it, for example with
        // AddTableToNewParagraph.
        proxy.UpdateTableStyleOptions(false,"FirstRow, FirstColumn, BandedRows, LastRow, LastColumn, BandedColumns");
        return proxy;
    }

    public DocumentTableProxy CreateTableFromDescription(string tableDescription, int tableWidthPercentage = 90)
    {
        var tableStyle = DocumentTableProxy.VfpGridTable4Accent3Style(documentModel, 10);
        // FirstColumn is removed from the shared style's options, so tables styled with it
        // elsewhere also lose first-column emphasis.
        tableStyle.TableFormat.StyleOptions &= ~TableStyleOptions.FirstColumn;

        var table = new GemBox.Document.Tables.Table(documentModel);
        ParagraphStyle normalParagraphStyle =
         DocumentTableProxy.CreateTableNormalParagraphStyle(documentModel, 10);

        // Blank lines are dropped because empty entries are removed.
        string[] rows = tableDescription.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

        foreach (var rowDescription in rows)
        {
            var row = new GemBox.Document.Tables.TableRow(documentModel);
            // Each row is written as "| a | b |". Skip(1) drops the text before the first pipe,
            // and the loop stops before the last entry, which dropped the text after the closing
            // pipe. For example, "| x | y |" gives the cells "x" and "y".
            string[] cells = rowDescription.Trim().Split('|').Skip(1).Select(cell => cell.Trim()).ToArray();
            for (int i = 0; i < cells.Length - 1; i++)
            {
                string text = cells[i];
                var cell = new GemBox.Document.Tables.TableCell(documentModel);

                if (text.Contains("(merged"))
                {
                    // "y (merged 2 cells)" splits into "y " and " 2 ". The second part gives
                    // ColumnSpan 2. A non-numeric count makes int.Parse throw.
                    string[] splitMarker = text.Split(new string[] { "(merged", "cells)" }, StringSplitOptions.RemoveEmptyEntries);
                    var parsedMarker = int.Parse(splitMarker[1].Trim());

                    cell.ColumnSpan = parsedMarker;
                }

                // Cell texts containing "cell " or "_cell_", or blank ones, become empty cells.
                if (text.Contains("cell ", StringComparison.OrdinalIgnoreCase) || text.Contains("_cell_", StringComparison.OrdinalIgnoreCase) || text.Trim() == "")
                {
                    var paragraph = new Paragraph(documentModel, "");
                    paragraph.ParagraphFormat.Style = normalParagraphStyle;
                    cell.Blocks.Add(paragraph);
                }
                else
                {
                    if (text.Contains("(merged ", StringComparison.OrdinalIgnoreCase))
                    {
                        string delimiter = "(merged ";
                        int pos = text.IndexOf(delimiter, StringComparison.OrdinalIgnoreCase);
                        // The merge note is cut off, so only "y" appears in the cell.
                        text = text.Substring(0, pos).Trim();
                        var paragraph = new Paragraph(documentModel, text);
                        paragraph.ParagraphFormat.Style = normalParagraphStyle;
                        cell.Blocks.Add(paragraph);
                    }
                    else
                    {
                        var paragraph = new Paragraph(documentModel, text);
                        paragraph.ParagraphFormat.Style = normalParagraphStyle;
                        cell.Blocks.Add(paragraph);
                    }
                }


                row.Cells.Add(cell);
            }
            table.Rows.Add(row);
        }

        table.TableFormat.Style = tableStyle;
        table.TableFormat.PreferredWidth = new GemBox.Document.Tables.TableWidth(tableWidthPercentage, GemBox.Document.Tables.TableWidthUnit.Percentage);
        var proxy = new DocumentTableProxy(this, table);
        // The table is returned without being added to the document.
        proxy.UpdateTableStyleOptions(false, "FirstRow, FirstColumn, BandedRows, LastRow, LastColumn, BandedColumns");
        return proxy;
    }

    public DocumentTableProxy CreateTableWithRowsAndColumns(int rowCount, int columnCount, int tableWidthPercentage = 100)
    {
        var table = new GemBox.Document.Tables.Table(documentModel);

        ParagraphStyle normalParagraphStyle =
         DocumentTableProxy.CreateTableNormalParagraphStyle(documentModel, 10);

        table.TableFormat.PreferredWidth = new TableWidth(tableWidthPercentage, TableWidthUnit.Percentage);
        

        // Every cell gets an empty paragraph in the table text style, so it can be written to
        // straight away.
        for (int i = 0; i < rowCount; i++)
        {
            var row = new GemBox.Document.Tables.TableRow(documentModel);
            for (int j = 0; j < columnCount; j++)
            {
                var cell = new GemBox.Document.Tables.TableCell(documentModel);
                var paragraph = new Paragraph(documentModel, "");
                paragraph.ParagraphFormat.Style = normalParagraphStyle;
                cell.Blocks.Add(paragraph);
                row.Cells.Add(cell);
            }
            table.Rows.Add(row);
        }

        // The table is returned without being added to the document.
        var proxy = new DocumentTableProxy(this, table);
        proxy.UpdateTableStyleOptions(false, "FirstRow, FirstColumn, BandedRows, LastRow, LastColumn, BandedColumns");
        return proxy;
    }

    /// <summary>
    /// Adds an image to the currently active section.
    /// </summary>
    /// <param name="imagePath">Putanja do slike koja će biti dodata.</param>
    /// <exception cref="InvalidOperationException">Thrown when the document model has not been initialized.</exception>
    /// <exception cref="ArgumentNullException">Thrown when the given image path is null.</exception>
    public DocumentHelper AddImage(string imagePath, double width = -1, double height = -1, bool addToNewParagraph = false)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");
        if (string.IsNullOrEmpty(imagePath)) throw new ArgumentNullException(nameof(imagePath));

        GemBox.Document.Picture picture = new GemBox.Document.Picture(documentModel, imagePath);

        // Promena veličine slike ukoliko su zadate nove dimenzije
        if (width > 0) picture.Layout = new InlineLayout(new GemBox.Document.Size(width, picture.Layout.Size.Height));
        if (height > 0) picture.Layout = new InlineLayout(new GemBox.Document.Size(picture.Layout.Size.Width, height));
        if (width > 0 && height > 0) picture.Layout = new InlineLayout(new GemBox.Document.Size(width, height));

        // Ako je flag postavljen, stavljanje slike u novi paragraf
        if (addToNewParagraph)
        {
            var newParagraph = new Paragraph(documentModel);
            newParagraph.Inlines.Add(picture);

            if (documentModel.Sections.Count == 0)
            {
                var section = new GemBox.Document.Section(documentModel);
                section.Blocks.Add(newParagraph);
                documentModel.Sections.Add(section);
                activeSection = section;
            }
            else
            {
                documentModel.Sections[documentModel.Sections.Count - 1].Blocks.Add(newParagraph);
                activeSection = documentModel.Sections[documentModel.Sections.Count - 1];
            }
        }
        else
        {
            // U postojeći poslednji paragraf
            var paragraph = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();
            if (paragraph == null)
            {
                paragraph = new Paragraph(documentModel);
                documentModel.Sections.Last().Blocks.Add(paragraph);
            }

            paragraph.Inlines.Add(picture);
        }

        return this;
    }



    /// <summary>
    /// Retrieves the page number where a specific heading appears in the document.
    /// </summary>
    /// <param name="headingNumber">The numerical representation of the heading in the document.</param>
    /// <param name="headingLevel">The level of the heading (e.g., 1 for Heading1). Default value is 1.</param>
    /// <returns>Returns the page number where the specified heading is located. Returns -1 if the heading is not found.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the document model is not initialized.</exception>
    public int GetPageNumberOfHeading(int headingNumber, int headingLevel = 1)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        
        // All descendant paragraphs are scanned, so headings inside tables are counted too.
        var headings = documentModel.GetChildElements(true).OfType<Paragraph>()
                                        .Where(p => p.ParagraphFormat.Style != null &&
                                                    string.Equals(p.ParagraphFormat.Style.Name, $"Heading {headingLevel}", StringComparison.OrdinalIgnoreCase)).ToList();

        if (headingNumber <= 0 || headingNumber > headings.Count)
            return -1;

        var targetHeading = headings[headingNumber - 1];
        // Building the paginator lays out the whole document, so this call costs as much as
        // rendering it.
        var paginator = documentModel.GetPaginator(new PaginatorOptions { UpdateFields = true });

        int pageCounter = 0;
        foreach (var page in paginator.Pages)
        {
            // Pages are counted from 1. A heading that has no layout on any page returns -1.
            if (page.GetElementLayout(targetHeading) != null)
                return pageCounter + 1; // Because the counter is zero-based
            pageCounter++;
        }

        return -1;
    }

    /// <summary>
    /// Exports the specified page of the document as a PNG image.
    /// </summary>
    /// <param name="pageIndex">The zero-based index of the page to export.</param>
    /// <param name="outputPath">The path where the PNG image should be saved.</param>
    /// <returns>Returns the DocumentHelper instance.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the document model is not initialized.</exception>
    public DocumentHelper SavePageAsPng(int pageIndex, string outputPath)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        var paginator = documentModel.GetPaginator(new PaginatorOptions { UpdateFields = true });
        // pageIndex is 0-based, for example 0 is the first page.
        if (pageIndex < 0 || pageIndex >= paginator.Pages.Count)
            throw new ArgumentOutOfRangeException(nameof(pageIndex), "Page index is out of range.");

        var page = paginator.Pages[pageIndex];

        using (var ms = new MemoryStream())
        {
            // PageNumber is given pageIndex + 1.
            var options = new ImageSaveOptions(ImageSaveFormat.Png) { PageNumber = pageIndex + 1 };
            documentModel.Save(ms, options);

            System.IO.File.WriteAllBytes(outputPath, ms.ToArray());
        }

        return this;
    }

    /// <summary>
    /// Adds a table of contents to the document.
    /// </summary>
    /// <param name="tocHeading">Optional heading to add above the table of contents.</param>
    /// <returns>Returns the DocumentHelper instance for chaining.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the document model is not initialized.</exception>
    public DocumentHelper AddTableOfContents(string tocHeading = "Sadržaj")
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        if (!string.IsNullOrEmpty(tocHeading))
        {
            // The heading is added to the active section, and the table of contents follows it in
            // the same section.
            var headingParagraph = new Paragraph(documentModel, tocHeading);
            activeSection.Blocks.Add(headingParagraph);

            ParagraphStyle applicableStyle = null;
            if (documentModel.Styles.Contains("TOC Heading"))
            {
                applicableStyle = (ParagraphStyle)documentModel.Styles["TOC Heading"];
            }

            if (applicableStyle == null)
            {
                // On first use the TOC Heading style is built from this paragraph: bold,
                // underlined, size 16. Later calls reuse the stored style.
                ApplyFormattingToCurrentParagraph(bold: true, underline: true, fontSize: 16);
                SaveCurrentParagraphStyleAsNewStyle("TOC Heading");
                applicableStyle = (ParagraphStyle)documentModel.Styles["TOC Heading"];
            }
            SetParagraphStyle(applicableStyle.Name);
        }

        // Dodavanje tabele sadržaja u trenutnu tačku dokumenta.
        activeSection.Blocks.Add(new TableOfEntries(documentModel, FieldType.Toc));

        // The table of contents is filled straight away from the headings already present.
        // Headings added later show only after UpdateTableOfContents is called again.
        UpdateTableOfContents();


        return this;
    }

    /// <summary>
    /// Ažurira tabelu sadržaja u dokumentu. Ovo bi trebalo da se poziva nakon dodavanja svih
    /// naslovnih poglavlja u dokument.
    /// </summary>
    /// <returns>Vraća instancu DocumentHelper, omogućavajući ulančavanje metoda.</returns>
    public DocumentHelper UpdateTableOfContents()
    {
        // Only the first table of contents in the document is updated. First() throws when the
        // document has none.
        var toc = (TableOfEntries)documentModel.GetChildElements(true, ElementType.TableOfEntries).First();
        toc.Update();
        return this;
    }


    /// <summary>
    /// Ažurira sva polja u dokumentu koja zahtevaju izračunavanje prilikom generisanja izlaznog dokumenta.
    /// </summary>
    /// <returns>Vraća instancu DocumentHelper, omogućavajući ulančavanje metoda.</returns>
    /// <exception cref="InvalidOperationException">Izuzetak se baca ako dokument model nije inicijalizovan.</exception>
    public DocumentHelper UpdateAllFields()
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        // Ovaj poziv će prisiliti sva polja da se ažuriraju kada se dokument izračuna
        documentModel.GetPaginator(new PaginatorOptions { UpdateFields = true });

        return this;
    }

    /// <summary>
    /// Dodaje footer u dokument.
    /// </summary>
    /// <param name="footerText">Tekst koji će biti dodat u footer.</param>
    public DocumentHelper AddFooter(string footerText)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");
        // An existing default footer is reused, so repeated calls stack paragraphs in one footer.
        var footer = activeSection.HeadersFooters.FirstOrDefault(hf => hf.HeaderFooterType == HeaderFooterType.FooterDefault)
                     ?? new HeaderFooter(documentModel, HeaderFooterType.FooterDefault);
        var paragraph = new Paragraph(documentModel, footerText);
        footer.Blocks.Add(paragraph);
        if (!activeSection.HeadersFooters.Contains(footer))
            activeSection.HeadersFooters.Add(footer);
        return this;
    }

    /// <summary>
    /// Dodaje header u dokument.
    /// </summary>
    /// <param name="headerText">Tekst koji će biti dodat u header.</param>
    public DocumentHelper AddHeader(string headerText)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");
        // An existing default header is reused, so repeated calls stack paragraphs in one header.
        var header = activeSection.HeadersFooters.FirstOrDefault(hf => hf.HeaderFooterType == HeaderFooterType.HeaderDefault)
                     ?? new HeaderFooter(documentModel, HeaderFooterType.HeaderDefault);
        var paragraph = new Paragraph(documentModel, headerText);
        header.Blocks.Add(paragraph);
        if (!activeSection.HeadersFooters.Contains(header))
            activeSection.HeadersFooters.Add(header);
        return this;
    }

    /// <summary>
    /// Dodaje broj stranice u dokument.
    /// </summary>
    /// <param name="alignment">Poravnanje broja stranice (default: 1 - Center)</param>
    /// <param name="format">Format broja stranice ("Page {0} of {1}" - default: - {0} -)</param>
    /// <returns></returns>
    public DocumentHelper AddPageNumber(int alignment = 1, string format = "- {0} -")
    {
        var paragraph = new Paragraph(documentModel);

        // "Page {0} of {1}" splits into "Page ", " of " and "", which become text, page field,
        // text, page-count field, text. Placeholders are used by position, so the first one is
        // always the page number.
        string[] splittedText = format.Split(new[] { "{0}", "{1}" }, StringSplitOptions.None);

        if (splittedText.Length >= 1)
            paragraph.Inlines.Add(new Run(documentModel, splittedText[0]));

        paragraph.Inlines.Add(new Field(documentModel, FieldType.Page));

        if (splittedText.Length > 1)
            paragraph.Inlines.Add(new Run(documentModel, splittedText[1]));

        if (splittedText.Length > 2)
        {
            paragraph.Inlines.Add(new Field(documentModel, FieldType.NumPages));
            if (splittedText.Length > 2)
                paragraph.Inlines.Add(new Run(documentModel, splittedText[2]));
        }

        // The default 1 maps to the second HorizontalAlignment value, which the doc comment calls
        // Center.
        paragraph.ParagraphFormat.Alignment = (HorizontalAlignment)alignment;

        HeaderFooter footer = activeSection.HeadersFooters.FirstOrDefault(hf => hf.HeaderFooterType == HeaderFooterType.FooterDefault)
                     ?? new HeaderFooter(documentModel, HeaderFooterType.FooterDefault);
        // The page number goes into the existing default footer, after any footer text already
        // there.
        footer.Blocks.Add(paragraph);
        if (!activeSection.HeadersFooters.Contains(footer))
            activeSection.HeadersFooters.Add(footer);
        return this;
    }

    /// <summary>
    /// Dodaje vodeni žig (watermark) u svaki header dokumenta.
    /// </summary>
    /// <param name="watermarkText">Tekst vodenog žiga koji će biti dodat u header svake sekcije.</param>
    /// <returns>Vraća trenutnu instancu DocumentHelper, omogućavajući ulančavanje metoda.</returns>
    /// <exception cref="InvalidOperationException">Izuzetak se baca ako dokument model nije inicijalizovan.</exception>
    public DocumentHelper AddWatermark(string watermarkText)
    {
        if (documentModel == null) throw new InvalidOperationException("Document model is not initialized.");

        // Every section gets its own watermark paragraph in its default header; a header created
        // here is added to that section.
        foreach (var section in documentModel.Sections)
        {
            // The paragraph holds one run with the text in 50 pt light grey bold.
            var paragraph = new Paragraph(documentModel)
            {
                ParagraphFormat = new ParagraphFormat() { Alignment = HorizontalAlignment.Center, SpaceAfter = 0, SpaceBefore = 0 }
            };

            // Dodajte run sa konfiguracijom fonta za veliki, svetlo sivi tekst
            paragraph.Inlines.Add(new Run(documentModel, watermarkText)
            {
                CharacterFormat = new CharacterFormat()
                {
                    Size = 50,
                    FontColor = new GemBox.Document.Color(192, 192, 192), // svetlo siva boja
                    Bold = true
                }
            });

            // Dodaj header u sekciju
            HeaderFooter header = section.HeadersFooters.FirstOrDefault(hf => hf.HeaderFooterType == HeaderFooterType.HeaderDefault)
                         ?? new HeaderFooter(documentModel, HeaderFooterType.HeaderDefault);
            header.Blocks.Add(paragraph);
            if (!section.HeadersFooters.Contains(header))
                section.HeadersFooters.Add(header);
        }

        return this;
    }

    /// <summary>
    /// Replaces the first occurrence of the specified searchText in each paragraph with replaceText.
    /// </summary>
    /// <param name="searchText">The text to search for.</param>
    /// <param name="replaceText">The text to replace the search text with.</param>
    /// <returns>Returns the DocumentHelper instance for chaining methods.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the document model is not initialized.</exception>
    public DocumentHelper FindAndReplaceText(
        string searchText,
        string replaceText)
    {
        if (documentModel == null) throw new InvalidOperationException("Document model is not initialized.");

        // Prolazak kroz sve paragrafe u dokumentu
        foreach (Element element in documentModel.GetChildElements(true, ElementType.Paragraph))
        {
            Paragraph paragraph = (Paragraph)element;
            // Only the first occurrence in each paragraph is replaced, as in PerformTextMerge.
            ContentRange contentRange = paragraph.Content.Find(searchText).FirstOrDefault();
            if (contentRange != null)
            {
                contentRange.LoadText(replaceText);
            }
        }

        return this;
    }

    /// <summary>
    /// Dodaje hiperlink u dokumentu.
    /// </summary>
    /// <param name="displayText">Tekst koji će se prikazati za hiperlink.</param>
    /// <param name="url">URL koji će hiperlink otvoriti pri kliku.</param>
    /// <returns>Vraća referencu na trenutnu instancu za ulančavanje metoda.</returns>
    /// <exception cref="InvalidOperationException">Bacanje izuzetka ako dokument model nije inicijalizovan.</exception>
    public DocumentHelper AddHyperlink(string displayText, string url)
    {
        if (documentModel == null) throw new InvalidOperationException("Document model is not initialized.");

        var paragraph = new Paragraph(documentModel);
        var hyperlink = new Hyperlink(documentModel, displayText, url);
        paragraph.Inlines.Add(hyperlink);
        if (documentModel.Sections.Count == 0)
        {
            var section = new GemBox.Document.Section(documentModel);
            section.Blocks.Add(paragraph);
            documentModel.Sections.Add(section);
            activeSection = section;
        }
        else
        {
            // With existing sections the link goes to the active section, not necessarily the last
            // one.
            activeSection.Blocks.Add(paragraph);
        }

        return this;
    }

    /// <summary>
    /// Adds a page break to the document.
    /// </summary>
    /// <returns>The DocumentHelper instance for chaining.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the document model is not initialized.</exception>
    public DocumentHelper AddPageBreak()
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        if (documentModel.Sections.Count == 0)
        {
            activeSection = new GemBox.Document.Section(documentModel);
            documentModel.Sections.Add(activeSection);
        }

        var lastSection = documentModel.Sections.Last();
        var paragraph = new Paragraph(documentModel);
        // The page break sits in its own paragraph at the end of the last section.
        paragraph.Inlines.Add(new SpecialCharacter(documentModel, SpecialCharacterType.PageBreak));
        lastSection.Blocks.Add(paragraph);

        return this;
    }


    /// <summary>
    /// Postavlja margine dokumenta.
    /// </summary>
    /// <param name="top">Gornja margina u milimetrima.</param>
    /// <param name="bottom">Donja margina u milimetrima.</param>
    /// <param name="left">Leva margina u milimetrima.</param>
    /// <param name="right">Desna margina u milimetrima.</param>
    public DocumentHelper SetMargins(double top, double bottom, double left, double right)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        // One millimetre is 72 / 25.4 ≈ 2.83465 points. For example, a 25 mm margin becomes about
        // 70.87 pt.
        double mmToPoints = 2.83465; // Konverzija iz milimetara u tačke

        // Pretvaraju se milimetri u tačke
        double topInPoints = top * mmToPoints;
        double bottomInPoints = bottom * mmToPoints;
        double leftInPoints = left * mmToPoints;
        double rightInPoints = right * mmToPoints;

        if (documentModel.Sections.Count == 0)
        {
            activeSection = new GemBox.Document.Section(documentModel);
            documentModel.Sections.Add(activeSection);
        }

        // Postavljanje margina u trenutnoj sekciji
        activeSection.PageSetup.PageMargins.Top = topInPoints;
        activeSection.PageSetup.PageMargins.Bottom = bottomInPoints;
        activeSection.PageSetup.PageMargins.Left = leftInPoints;
        activeSection.PageSetup.PageMargins.Right = rightInPoints;

        return this; // Za ulančavanje metoda
    }

    /// <summary>
    /// Postavlja orijentaciju stranice.
    /// </summary>
    /// <param name="orientation">Orijentacija stranice (0 - portrait, 1 - landscape).</param>
    public DocumentHelper SetOrientation(byte orientation)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");
        // U trenutnoj sekciji se segmentu dokumenta postavlja orijentacija.
        activeSection.PageSetup.Orientation = (Orientation)orientation;
        return this;
    }

    /// <summary>
    /// Postavlja tip papira.
    /// </summary>
    /// <param name="paperType">Tip papira (npr. A4, A5, Letter).</param>
    public DocumentHelper SetPaperType(int paperType)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");
        // No range check is done here, unlike CreateDocumentModel.
        activeSection.PageSetup.PaperType = (PaperType)paperType;
        return this;
    }


    /// <summary>
    /// Postavlja prilagođenu veličinu stranice.
    /// </summary>
    /// <param name="widthMm">Širina stranice u milimetrima.</param>
    /// <param name="heightMm">Visina stranice u milimetrima.</param>
    public DocumentHelper SetPageSize(double widthMm, double heightMm)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        double mmToPoints = 2.83465; // Konverzija iz milimetara u tačke
        // Millimetres to points, for example 210 mm × 297 mm gives about 595.3 pt × 841.9 pt.
        double widthInPoints = widthMm * mmToPoints;
        double heightInPoints = heightMm * mmToPoints;
        activeSection.PageSetup.PageWidth = widthInPoints;
        activeSection.PageSetup.PageHeight = heightInPoints;
        return this;
    }

    /// <summary>
    /// Dodaje novu sekciju u dokument. Nova sekcija omogućava drugačije stilove i postavke za deo dokumenta.
    /// </summary>
    /// <returns>Referenca na trenutnu instancu DocumentHelper radi omogućavanja chain metoda.</returns>
    public DocumentHelper AddNewSection()
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        // Kreiranje nove sekcije
        var newSection = new GemBox.Document.Section(documentModel);

        // Dodavanje sekcije u dokument i postavljanje trenutne sekcije
        documentModel.Sections.Add(newSection);
        activeSection = newSection;

        return this;
    }

    /// <summary>
    /// Postavlja broj kolona za trenutnu sekciju dokumenta.
    /// </summary>
    /// <param name="columns">Broj kolona u koji će se sadržaj u sekciji rasporediti.</param>
    /// <returns>Referenca na trenutnu instancu DocumentHelper radi omogućavanja chain metoda.</returns>
    /// <exception cref="InvalidOperationException">Baca se kada dokument nije učitan.</exception>
    /// <example>
    /// docHelper.SetColumns(3); // Postavlja 3 kolone za trenutnu sekciju
    /// </example>
    public DocumentHelper SetColumns(int columns)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        // Postavlja broj kolona za trenutnu sekciju
        activeSection.PageSetup.TextColumns = new TextColumnCollection(columns);
        return this;
    }

    /// <summary>
    /// Vraća broj sekcija u aktuelnom dokumentu.
    /// Sekcije predstavljaju podjele dokumenta - npr. nove stranice ili promene formatiranja.
    /// </summary>
    /// <returns>Broj sekcija u dokumentu.</returns>
    /// <exception cref="InvalidOperationException">Baca se ako dokument nije učitan.</exception>
    public int GetSectionCount()
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");
        return documentModel.Sections.Count;
    }

    /// <summary>
    /// Pronalazi sekciju u dokumentu na osnovu njenog rednog broja.
    /// Sekcije se broje od 1 do ukupnog broja sekcija.
    /// </summary>
    /// <param name="sectionNumber">Redni broj sekcije koja se traži.</param>
    /// <returns>Pronađena sekcija ili null ako broj nije validan.</returns>
    /// <exception cref="InvalidOperationException">Baca se ako dokument nije učitan.</exception>
    public GemBox.Document.Section GetSectionByNumber(int sectionNumber)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        if (sectionNumber <= 0 || sectionNumber > documentModel.Sections.Count)
            return null;

        return documentModel.Sections[sectionNumber - 1];
    }

    /// <summary>
    /// Applies formatting to the last paragraph in the document using the specified styles.
    /// </summary>
    /// <param name="bold">If true, applies bold formatting to the paragraph's text (default is false).</param>
    /// <param name="italic">If true, applies italic formatting to the paragraph's text (default is false).</param>
    /// <param name="underline">If true, applies underline formatting to the paragraph's text (default is false).</param>
    /// <param name="strikethrough">If true, applies strikethrough formatting to the paragraph's text (default is false).</param>
    /// <param name="textColor">Specifies the color of the text in a hex format (e.g. #RRGGBB) (default is null, which means no change).</param>
    /// <param name="backgroundColor">Specifies the highlight color of the text in a hex format (e.g. #RRGGBB) (default is null, which means no change).</param>
    /// <param name="fontName">Specifies the name of the font to use (default is null, which means no change).</param>
    /// <param name="fontSize">Specifies the font size to use (default is -1, which means no change).</param>
    /// <returns>Returns the DocumentHelper instance for chaining methods.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the document model is not initialized.</exception>
    public DocumentHelper ApplyFormattingToCurrentParagraph(
       bool bold = false,
       bool italic = false,
       bool underline = false,
       bool strikethrough = false,
       string textColor = null,
       string backgroundColor = null,
       string fontName = null,
       int fontSize = -1)
    {
        if (documentModel == null) throw new InvalidOperationException("Document model nije inicijalizovan.");
        // Formatting reaches only the runs already in the last paragraph; text added later is not
        // affected.
        var paragraph = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();
        if (paragraph == null) throw new InvalidOperationException("Nema trenutnog paragrafa za formatiranje.");

        foreach (Inline inline in paragraph.Inlines)
        {
            if (inline is Run run)
            {
                ApplyFormatting(run, bold, italic, underline, strikethrough, textColor, backgroundColor, fontName, fontSize);
            }
        }

        return this;
    }

    /// <summary>
    /// Podešava poravnanje trenutnog paragrafa u dokumentu.
    /// </summary>
    /// <param name="alignment">Vrednost poravnanja (0 - left, 1 - center, 2 - right, 3 - justify).</param>
    public DocumentHelper SetParagraphAlignment(int alignment = 1)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        var paragraph = documentModel.Sections.Last().Blocks.OfType<Paragraph>().LastOrDefault();
        if (paragraph == null) throw new InvalidOperationException("Nema trenutnog paragrafa za poravnanje.");

        var paragraphFormat = paragraph.ParagraphFormat;
        // The numbers used here are 0 left, 1 center, 2 right and 3 justify, so the mapping does
        // not depend on the enum's own order.
        paragraphFormat.Alignment = alignment switch
        {
            0 => HorizontalAlignment.Left,
            1 => HorizontalAlignment.Center,
            2 => HorizontalAlignment.Right,
            3 => HorizontalAlignment.Justify,
            _ => throw new ArgumentOutOfRangeException(nameof(alignment), "Nevažeća vrednost za poravnanje.")
        };

        return this;
    }

    /// <summary>
    /// Snima trenutni paragraf (selekciju) pod imenom prosleđenog stila.
    /// Ako neki stil sa istim imenom postoji, vraćaće se postojeći stil u proxy.
    /// </summary>
    /// <param name="styleName">Ime stila koji se snima ili vraća ako postoji.</param>
    /// <returns>Klasa ParagraphStyleProxy za snimljeni ili već postojeći stil.</returns>
    /// <exception cref="InvalidOperationException">Bacanje izuzetka ukoliko nema prosledjenog ili trenutnog paragrafa u dokumentu</exception>
    public ParagraphStyleProxy SaveCurrentParagraphStyleAsNewStyle(string styleName)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        // The last paragraph of the active section is used, which can differ from the last
        // paragraph that Write and WriteFormatted touch.
        var paragraph = activeSection.Blocks.OfType<Paragraph>().LastOrDefault();
        if (paragraph == null) throw new InvalidOperationException("Nema trenutnog paragrafa za snimanje stila.");

        // Provera da li stil sa datim imenom već postoji
        var existingStyle = documentModel.Styles.Where(s => s.Name.Equals(styleName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        // When the name is already taken, the existing style is returned unchanged and the
        // paragraph is not restyled.
        if (existingStyle != null) return new ParagraphStyleProxy(this, (ParagraphStyle)existingStyle);

        // Kreiranje novog stila prema formatu trenutnog paragrafa
        var newParagraphStyle = new ParagraphStyle(styleName);

        if (paragraph.ParagraphFormat.Style != null)
        {
            newParagraphStyle.BaseStyle = paragraph.ParagraphFormat.Style.BaseStyle;
        }
        newParagraphStyle.Name = styleName;

        var newParagraphFormat = newParagraphStyle.ParagraphFormat;

        // Kopiranje osnovnih atributa formata
        newParagraphStyle.CharacterFormat = paragraph.Inlines.OfType<Run>().FirstOrDefault()?.CharacterFormat.Clone() ?? new CharacterFormat();
        newParagraphFormat.Alignment = paragraph.ParagraphFormat.Alignment;
        newParagraphFormat.LeftIndentation = paragraph.ParagraphFormat.LeftIndentation;
        newParagraphFormat.RightIndentation = paragraph.ParagraphFormat.RightIndentation;
        newParagraphFormat.Alignment = paragraph.ParagraphFormat.Alignment;
        newParagraphFormat.SpaceAfter = paragraph.ParagraphFormat.SpaceAfter;
        newParagraphFormat.SpaceBefore = paragraph.ParagraphFormat.SpaceBefore;
        newParagraphFormat.LineSpacing = paragraph.ParagraphFormat.LineSpacing;
        newParagraphFormat.LineSpacingRule = paragraph.ParagraphFormat.LineSpacingRule;
        newParagraphFormat.OutlineLevel = paragraph.ParagraphFormat.OutlineLevel;
        newParagraphFormat.Style = paragraph.ParagraphFormat.Style;
        newParagraphFormat.MirrorIndents = paragraph.ParagraphFormat.MirrorIndents;
        newParagraphFormat.KeepLinesTogether = paragraph.ParagraphFormat.KeepLinesTogether;
        newParagraphFormat.KeepWithNext = paragraph.ParagraphFormat.KeepWithNext;
        newParagraphFormat.PageBreakBefore = paragraph.ParagraphFormat.PageBreakBefore;
        newParagraphFormat.BackgroundColor = paragraph.ParagraphFormat.BackgroundColor;
        newParagraphFormat.NoSpaceBetweenParagraphsOfSameStyle = paragraph.ParagraphFormat.NoSpaceBetweenParagraphsOfSameStyle;

        // Font properties of the paragraph's current style are written back into that same style
        // object.
        if (newParagraphFormat.Style != null)
        {
            newParagraphFormat.Style.CharacterFormat.FontName = paragraph.ParagraphFormat.Style.CharacterFormat.FontName;
            newParagraphFormat.Style.CharacterFormat.Size = paragraph.ParagraphFormat.Style.CharacterFormat.Size;
            newParagraphFormat.Style.CharacterFormat.Bold = paragraph.ParagraphFormat.Style.CharacterFormat.Bold;
            newParagraphFormat.Style.CharacterFormat.Italic = paragraph.ParagraphFormat.Style.CharacterFormat.Italic;
            newParagraphFormat.Style.CharacterFormat.UnderlineStyle = paragraph.ParagraphFormat.Style.CharacterFormat.UnderlineStyle;
            newParagraphFormat.Style.CharacterFormat.FontColor = paragraph.ParagraphFormat.Style.CharacterFormat.FontColor;
            newParagraphFormat.Style.CharacterFormat.HighlightColor = paragraph.ParagraphFormat.Style.CharacterFormat.HighlightColor;
        }

        // Registracija novog stila u dokument
        documentModel.Styles.Add(newParagraphStyle);

        // The paragraph takes the new style, which is now also registered in the document.
        paragraph.ParagraphFormat.Style = newParagraphStyle;

        ParagraphStyleProxy proxy = new ParagraphStyleProxy(this, newParagraphStyle);
        return proxy;
    }

    /// <summary>Applies the specified style to the current paragraph.</summary>
    /// <param name="styleName">Name of the style to apply.</param>
    /// <returns>Returns the DocumentHelper instance for chaining methods.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the document model is not initialized.</exception>
    public DocumentHelper SetParagraphStyle(string styleName)
    {
        // Alias of ApplyStyleToCurrentParagraph; the target is the last paragraph of the active
        // section.
        return ApplyStyleToCurrentParagraph(styleName);
    }

    public DocumentHelper ApplyStyleToCurrentParagraph(string styleName)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        var paragraph = activeSection.Blocks.OfType<Paragraph>().LastOrDefault();
        if (paragraph == null) throw new InvalidOperationException("Nema trenutnog paragrafa za dodelu stila.");

        // Proverava da li stil sa datim imenom postoji u dokumentu
        if (!documentModel.Styles.Contains(styleName))
            throw new InvalidOperationException($"Stil sa imenom '{styleName}' ne postoji.");

        // Dodeljuje stil paragrafu
        paragraph.ParagraphFormat.Style = (ParagraphStyle)documentModel.Styles[styleName];

        return this;
    }


    /// <summary>
    /// Reference na trenutni stil koji se primenjuje na tekst i paragrafe u dokumentu.
    /// </summary>
    private ParagraphStyleProxy currentStyle;

    /// <summary>
    /// Postavlja trenutni stil za dodavanje teksta u dokumentu.
    /// </summary>
    /// <param name="style">Instanca ParagraphStyleProxy koja predstavlja stil.</param>
    public DocumentHelper SetCurrentStyle(ParagraphStyleProxy style)
    {
        currentStyle = style;
        return this;
    }

    /// <summary>
    /// Dobija trenutni stil za dodavanje teksta u dokumentu.
    /// </summary>
    /// <returns>Trenutni stil</returns>
    public ParagraphStyleProxy GetCurrentStyle()
    {
        // Created lazily, so the current style is never null for callers.
        if (currentStyle == null)
        {
            var normalStyle = (ParagraphStyle)documentModel.Styles.GetOrAdd(StyleTemplateType.Normal);
            SetCurrentStyle(new ParagraphStyleProxy(this, normalStyle));
        }

        return currentStyle;
    }

    /// <summary>
    /// Postavlja trenutni stil za dodavanje teksta u dokumentu po imenu.
    /// Ako stil sa datim imenom ne postoji, može se uneti mogućnost kreiranja novog stila.
    /// </summary>
    /// <param name="styleName">Ime stila.</param>
    /// <param name="createIfNotExists">Da li kreirati novi stil ako ne postoji (default: false).</param>
    public DocumentHelper SetCurrentStyleByName(string styleName, bool createIfNotExists = false)
    {
        if (documentModel.Styles.Contains(styleName))
        {
            var style = (ParagraphStyle)documentModel.Styles[styleName];
            currentStyle = new ParagraphStyleProxy(this, style);
        }
        else if (createIfNotExists)
        {
            // With createIfNotExists a new style is created; otherwise an unknown name falls back
            // to Normal.
            currentStyle = ParagraphStyleProxy.CreateParagraphStyle(this, styleName);
        }
        else
        {
            // Ako stil ne postoji, vraćamo na "Normal" stil
            var normalStyle = (ParagraphStyle)documentModel.Styles["Normal"];
            currentStyle = new ParagraphStyleProxy(this, normalStyle);
        }

        return this;
    }

    /// <summary>
    /// Kloniranje cijelog dokumenta i vraća kloniranu instancu.
    /// </summary>
    /// <param name="cloneDescendants">Ako je true, kloniraju se i svi podelementi.</param>
    /// <returns>Novi DocumentHelper sa klonirnim DocumentModel.</returns>
    /// <exception cref="InvalidOperationException">Bacanje izuzetka ako documentModel nije inicijalizovan.</exception>
    public DocumentHelper CloneDocument(bool cloneDescendants = true)
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        // The clone gets its own helper, whose active section is the clone's last section.
        var clonedModel = documentModel.Clone(cloneDescendants);
        return new DocumentHelper(clonedModel);
    }



    /// <summary>
    /// Finds markers that signify where a table must be added.
    /// The markers are in the form of {{TABELA_YXZ}} where YXZ can be any identifier.
    /// </summary>
    /// <returns>JSON niz markera pronađenih u dokumentu.</returns>
    public string FindTableMarkers()
    {
        if (documentModel == null) throw new InvalidOperationException("Dokument model nije inicijalizovan.");

        List<string> markerList = new List<string>();
        // Matches markers such as "{{TABELA_1}}". Any characters other than '}' may follow
        // TABELA_.
        Regex regex = new Regex(@"\{\{TABELA_[^\}]+\}\}");

        foreach (Element element in documentModel.GetChildElements(true, ElementType.Paragraph))
        {
            Paragraph paragraph = (Paragraph)element;
            // Matching runs on the paragraph's plain text. A marker that spans two paragraphs is
            // not found, and repeated markers are all listed.
            MatchCollection matches = regex.Matches(paragraph.Content.ToString());

            foreach (Match match in matches)
            {
                markerList.Add(match.Value);
            }
        }

        // The result is a JSON array of strings, empty ("[]") when no marker is found.
        return JsonConvert.SerializeObject(markerList);
    }


}
