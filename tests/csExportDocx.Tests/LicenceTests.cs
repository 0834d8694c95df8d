/*
 * Checks the licence gate in two ways. In a fresh load context nothing works before the free key
 * is set, and a different key is refused. In free mode, a document past the paragraph limit cannot
 * be saved. Reflection is needed because types from the fresh context differ from those the test
 * is compiled against.
 */
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace csExportDocx.Tests;

// The component's licence check, as DocumentHelper reaches it.
public class LicenceTests
{
    // A fresh copy of csExportDocx and the component, whose licence has not been set yet.
    sealed class FreshContext() : AssemblyLoadContext(isCollectible: true)
    {
        /// <summary>
        /// Only these two assemblies are loaded anew, so their static licence state starts unset;
        /// returning null lets every other assembly resolve from the default context.
        /// </summary>
        protected override Assembly Load(AssemblyName name) => name.Name is "GemBox.Document" or "csExportDocx"
            ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"))
            : null;
    }

    [Fact]
    public void Component_is_refused_without_the_free_key()
    {
        var context = new FreshContext();
        var helper = context.LoadFromAssemblyName(new AssemblyName("csExportDocx")).GetType("csExportDocx.DocumentHelper")!;
        // Unwraps TargetInvocationException so that Assert.Throws sees the helper's own exception
        // type.
        object Call(string method, params object[] args)
        {
            try { return helper.GetMethod(method)!.Invoke(null, args); }
            catch (TargetInvocationException e) { throw e.InnerException!; }
        }

        // Proves that the helper loaded in the context is bound to a separate copy of GemBox.
        Assert.NotSame(typeof(GemBox.Document.DocumentModel).Assembly, helper.GetMethod("GetDocument")!.ReturnType.Assembly);
        Assert.Throws<InvalidOperationException>(() => Call("CreateDocumentModel", 0, 9));
        Assert.Throws<ArgumentException>(() => Call("SetLicense", "MY-OWN-KEY"));
        // A refused key leaves the component still locked.
        Assert.Throws<InvalidOperationException>(() => Call("CreateDocumentModel", 0, 9));
        Call("SetLicense", "FREE-LIMITED-KEY");
        Assert.NotNull(Call("CreateDocumentModel", 0, 9));
        context.Unload();
    }

    [Fact]
    public void Free_mode_refuses_to_save_more_than_20_paragraphs()
    {
        var h = DocumentModelTests.NewDoc();
        for (int i = 0; i < 20; i++) h.WriteLine($"red {i}"); // 21 paragraphs, the last one empty
        var path = Path.Combine(Path.GetTempPath(), $"gb-{Guid.NewGuid():N}.docx");

        Assert.Throws<InvalidOperationException>(() => h.Save(path));
        // The failed save leaves no file behind.
        Assert.False(File.Exists(path));
    }
}
