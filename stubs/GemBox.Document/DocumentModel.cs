// Stand-in for GemBox.Document's DocumentModel (sections, styles, settings, import, clone,
// element walk, load and save), written from the callers. Load and Save pick the file format
// from the options' type or the file's extension; the licence check and the free mode's
// paragraph limit are applied here, in Load(Stream, ...) and Save(Stream, ...).
namespace GemBox.Document;

public sealed partial class DocumentModel
{
    public DocumentModel()
    {
        ComponentInfo.EnsureLicensed();
        Styles = new StyleCollection(this);
    }

    public SectionCollection Sections { get; } = new();
    public StyleCollection Styles { get; }
    public DocumentSettings Settings { get; } = new();

    // Sections and, when recursive, all their descendants in document order.
    public IEnumerable<Element> GetChildElements(bool recursive) =>
        recursive ? Sections.SelectMany(s => new Element[] { s }.Concat(s.Descendants())) : Sections;

    public IEnumerable<Element> GetChildElements(bool recursive, ElementType elementType) =>
        GetChildElements(recursive).Where(e => e.Type == elementType);

    // A copy of an element from any document, belonging to this one. The styles it uses are
    // taken over by name: a same-named style here is always used, whatever useDestinationStyles says.
    public T Import<T>(T source, bool deep, bool useDestinationStyles = false) where T : Element =>
        (T)source.CloneTo(this, deep);

    public DocumentModel Clone(bool cloneDescendants)
    {
        var copy = new DocumentModel();
        foreach (var style in Styles) copy.Styles.Add(style.CloneStyle());
        foreach (var style in copy.Styles)
            if (style.BaseStyle != null) style.BaseStyle = copy.Styles[style.BaseStyle.Name];
        Settings.Clone(copy);
        if (cloneDescendants) copy.Sections.AddClonesOf(Sections, copy);
        return copy;
    }

    public static DocumentModel Load(string path) => Load(path, null);

    public static DocumentModel Load(string path, LoadOptions options)
    {
        options ??= Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".docx" => new DocxLoadOptions(),
            ".html" or ".htm" => new HtmlLoadOptions(),
            ".rtf" => new RtfLoadOptions(),
            ".pdf" => new PdfLoadOptions(),
            ".txt" => new TxtLoadOptions(),
            _ => throw new NotSupportedException($"Unsupported file format: {path}")
        };
        using var stream = File.OpenRead(path);
        return Load(stream, options);
    }

    public static DocumentModel Load(Stream stream, LoadOptions options)
    {
        ComponentInfo.EnsureLicensed();
        var document = options switch
        {
            DocxLoadOptions => DocxFormat.Load(stream, options),
            HtmlLoadOptions => HtmlFormat.Load(stream, options),
            RtfLoadOptions => RtfFormat.Load(stream, options),
            PdfLoadOptions => PdfFormat.Load(stream, options),
            TxtLoadOptions => TxtFormat.Load(stream, options),
            _ => throw new ArgumentNullException(nameof(options))
        };
        ComponentInfo.CheckFreeLimit(document);
        return document;
    }

    public void Save(string path) => Save(path, Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".docx" => new DocxSaveOptions(),
        ".html" or ".htm" => new HtmlSaveOptions(),
        ".rtf" => new RtfSaveOptions(),
        ".pdf" => new PdfSaveOptions(),
        ".txt" => new TxtSaveOptions(),
        ".png" => new ImageSaveOptions(ImageSaveFormat.Png),
        _ => throw new NotSupportedException($"Unsupported file format: {path}")
    });

    // The file is written only once the whole document has been saved.
    public void Save(string path, SaveOptions options)
    {
        using var buffer = new MemoryStream();
        Save(buffer, options);
        File.WriteAllBytes(path, buffer.ToArray());
    }

    public void Save(Stream stream, SaveOptions options)
    {
        ComponentInfo.EnsureLicensed();
        ComponentInfo.CheckFreeLimit(this);
        switch (options)
        {
            case DocxSaveOptions: DocxFormat.Save(this, stream, options); break;
            case HtmlSaveOptions: HtmlFormat.Save(this, stream, options); break;
            case RtfSaveOptions: RtfFormat.Save(this, stream, options); break;
            case PdfSaveOptions: PdfFormat.Save(this, stream, options); break;
            case TxtSaveOptions: TxtFormat.Save(this, stream, options); break;
            case ImageSaveOptions: ImageFormat.Save(this, stream, options); break;
            default: throw new ArgumentNullException(nameof(options));
        }
    }
}

public sealed class DocumentSettings
{
    public bool UpdateStylesOnOpen { get; set; }

    // Copies these settings into the target document.
    public DocumentSettings Clone(DocumentModel target)
    {
        target.Settings.UpdateStylesOnOpen = UpdateStylesOnOpen;
        return target.Settings;
    }
}
