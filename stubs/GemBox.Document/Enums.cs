// Stand-in for GemBox.Document's enumerations, written from the callers (values the callers cast
// from numbers keep the numbers the callers rely on).
namespace GemBox.Document;

public enum ElementType { Section, HeaderFooter, Paragraph, Run, Field, Hyperlink, SpecialCharacter, Picture, Table, TableRow, TableCell, TableOfEntries }

public enum HorizontalAlignment { Left = 0, Center = 1, Right = 2, Justify = 3 }

public enum VerticalAlignment { Top = 0, Center = 1, Bottom = 2 }

public enum UnderlineType { None = 0, Single = 1, Double = 2 }

public enum LineSpacingRule { Multiple, Exactly, AtLeast }

public enum Orientation { Portrait = 0, Landscape = 1 }

// Numbers follow the paper sizes the callers pass (9 = A4).
public enum PaperType { Letter = 1, Legal = 5, Executive = 7, A3 = 8, A4 = 9, A5 = 11 }

public enum HeaderFooterType { HeaderDefault, FooterDefault }

public enum FieldType { Page, NumPages, Toc }

public enum SpecialCharacterType { PageBreak }

public enum ListTemplateType { BulletDefault }

// Heading1..Heading9 are consecutive: callers compute Heading1 + (level - 1).
public enum StyleTemplateType { Normal, Heading1, Heading2, Heading3, Heading4, Heading5, Heading6, Heading7, Heading8, Heading9, Title, ListNumber, ListContinue }

[Flags]
public enum MultipleBorderTypes
{
    None = 0, Left = 1, Right = 2, Top = 4, Bottom = 8, InsideHorizontal = 16, InsideVertical = 32,
    Outside = Left | Right | Top | Bottom
}

public enum BorderStyle { None, Single, Double, Dotted, Dashed, Thick }

public enum HtmlType { Html }

public enum ImageSaveFormat { Png }
