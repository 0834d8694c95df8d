// Stand-in for GemBox.Document.Drawing's layout base type, written from the callers
// (Picture.Layout, whose Size the callers read).
namespace GemBox.Document.Drawing;

public abstract class Layout
{
    internal Layout(Size size) => Size = size;

    public Size Size { get; }
}
