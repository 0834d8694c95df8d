// Stand-in for GemBox.Document's PNG page image format, written from the callers. Drawing a page
// is a renderer's work, so the image is a blank white page of the page's size (points to pixels
// at 96 dpi, as the page setup's orientation gives it).
using System.Buffers.Binary;
using System.IO.Compression;
using System.IO.Hashing;

namespace GemBox.Document;

internal static class ImageFormat
{
    internal static void Save(DocumentModel document, Stream stream, SaveOptions options)
    {
        var pages = document.GetPaginator(new PaginatorOptions()).Pages;
        int number = ((ImageSaveOptions)options).PageNumber;
        if (number < 1 || number > pages.Count)
            throw new ArgumentOutOfRangeException(nameof(options), "Page number is out of range.");
        var setup = pages[number - 1].PageSetup;
        int width = (int)Math.Round(setup.PageWidth * 96 / 72), height = (int)Math.Round(setup.PageHeight * 96 / 72);

        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8; // 8-bit greyscale, no interlace
        var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, leaveOpen: true))
        {
            var row = new byte[width + 1]; // filter byte 0, then white pixels
            Array.Fill(row, (byte)255, 1, width);
            for (int y = 0; y < height; y++) zlib.Write(row);
        }
        stream.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        WriteChunk(stream, "IHDR", header);
        WriteChunk(stream, "IDAT", pixels.ToArray());
        WriteChunk(stream, "IEND", []);
    }

    static void WriteChunk(Stream stream, string type, byte[] data)
    {
        var chunk = new byte[data.Length + 12];
        BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
        System.Text.Encoding.ASCII.GetBytes(type, chunk.AsSpan(4));
        data.CopyTo(chunk, 8);
        BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(8 + data.Length), Crc32.HashToUInt32(chunk.AsSpan(4, 4 + data.Length)));
        stream.Write(chunk);
    }
}
