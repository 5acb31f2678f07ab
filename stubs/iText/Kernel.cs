// Stand-in for the iText 7 kernel: a small replacement of the members InvoiceFormatter calls, over PDFsharp and PdfPig.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iText.Kernel.Exceptions;
using Sharp = PdfSharp.Pdf;
using Pig = UglyToad.PdfPig;

namespace iText.Kernel.Exceptions
{
    public class PdfException : Exception
    {
        public PdfException(string message) : base(message) { }
    }
}

namespace iText.Kernel.Pdf
{
    public class PdfReader : IDisposable
    {
        internal readonly byte[] Bytes;
        /// <summary>
        /// The whole file is read into memory here, so Close and Dispose have nothing to release,
        /// unlike iText, whose reader keeps the source open until it is closed.
        /// </summary>
        public PdfReader(string path) { Bytes = File.ReadAllBytes(path); }
        public PdfReader(FileInfo file) : this(file.FullName) { }
        public PdfReader(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            Bytes = ms.ToArray();
        }
        /// <summary>
        /// The argument is ignored, whereas iText uses this flag to let a file protected by an
        /// owner password be read without that password.
        /// </summary>
        public PdfReader SetUnethicalReading(bool unethicalReading) => this;
        public void Close() { }
        public void Dispose() { }
    }

    public class PdfWriter : IDisposable
    {
        internal readonly string Path;
        internal readonly Stream Stream;
        public PdfWriter(string path) { Path = path; }
        public PdfWriter(Stream stream) { Stream = stream; }
        public void Dispose() { }
    }

    public class PdfDocument : IDisposable
    {
        internal readonly Sharp.PdfDocument Doc;
        readonly byte[] bytes;
        PdfWriter writer;
        Pig.PdfDocument pig;
        Dictionary<int, Sharp.PdfObject> objects;

        public PdfDocument(PdfReader reader) : this(reader, null) { }
        public PdfDocument(PdfWriter writer) { Doc = new Sharp.PdfDocument(); this.writer = writer; }
        public PdfDocument(PdfReader reader, PdfWriter writer)
        {
            bytes = reader.Bytes;
            this.writer = writer;
            var mode = writer == null ? Sharp.IO.PdfDocumentOpenMode.Import : Sharp.IO.PdfDocumentOpenMode.Modify;
            Doc = Sharp.IO.PdfReader.Open(new MemoryStream(bytes), mode);
        }

        public PdfCatalog GetCatalog() => new PdfCatalog(new PdfDictionary(Doc.Internals.Catalog));
        public int GetNumberOfPages() => Doc.PageCount;
        public PdfPage GetPage(int pageNum) => new PdfPage(this, pageNum);

        public int GetNumberOfPdfObjects() => Objects().Keys.DefaultIfEmpty(0).Max() + 1;
        public PdfObject GetPdfObject(int objNum) => Objects().TryGetValue(objNum, out var o) ? PdfObject.Wrap(o) : null;
        Dictionary<int, Sharp.PdfObject> Objects() => objects ??= Doc.Internals.GetAllObjects().ToDictionary(Sharp.Advanced.PdfInternals.GetObjectNumber);

        internal Pig.PdfDocument PigDoc() => pig ??= Pig.PdfDocument.Open(bytes);

        public void Close()
        {
            // A target stream is left open after saving, whereas iText's PdfDocument.Close closes
            // the writer's stream by default.
            if (writer?.Path != null) Doc.Save(writer.Path);
            else if (writer != null) Doc.Save(writer.Stream, false);
            writer = null;
            pig?.Dispose();
            pig = null;
        }
        public void Dispose() => Close();
    }

    public class PdfCatalog
    {
        readonly PdfDictionary dict;
        internal PdfCatalog(PdfDictionary dict) { this.dict = dict; }
        public PdfDictionary GetPdfObject() => dict;
    }

    public class PdfPage
    {
        internal readonly PdfDocument Document;
        internal readonly int Number;
        internal PdfPage(PdfDocument document, int number) { Document = document; Number = number; }
    }

    public class PdfObject
    {
        internal readonly Sharp.PdfItem Item;
        internal PdfObject(Sharp.PdfItem item) { Item = item; }
        public virtual bool IsStream() => false;

        internal static PdfObject Wrap(Sharp.PdfItem item)
        {
            if (item is Sharp.Advanced.PdfReference r) item = r.Value;
            return item switch
            {
                null => null,
                Sharp.PdfDictionary d when d.Stream != null => new PdfStream(d),
                Sharp.PdfDictionary d => new PdfDictionary(d),
                Sharp.PdfArray a => new PdfArray(a),
                Sharp.PdfString s => new PdfString(s),
                Sharp.PdfName n => new PdfName(n.Value),
                _ => new PdfObject(item),
            };
        }

        // An indirect object is stored in its container by reference.
        internal Sharp.PdfItem Ref() => Item is Sharp.PdfObject { IsIndirect: true } o ? Sharp.Advanced.PdfInternals.GetReference(o) : Item;
        public override string ToString() => Item.ToString();
    }

    public class PdfName : PdfObject
    {
        public static readonly PdfName Names = new("Names"), EmbeddedFiles = new("EmbeddedFiles"), EF = new("EF"), F = new("F");
        public static readonly PdfName Subtype = new("Subtype"), Image = new("Image");
        internal readonly string Key;
        public PdfName(string name) : base(null) { Key = name.StartsWith("/") ? name : "/" + name; }
        public override string ToString() => Key.Substring(1);
        public override bool Equals(object obj) => obj is PdfName n && n.Key == Key;
        public override int GetHashCode() => Key.GetHashCode();
    }

    public class PdfString : PdfObject
    {
        public PdfString(string value) : base(new Sharp.PdfString(value)) { }
        internal PdfString(Sharp.PdfString s) : base(s) { }
        public override string ToString() => ((Sharp.PdfString)Item).Value;
    }

    public class PdfDictionary : PdfObject
    {
        internal Sharp.PdfDictionary Dict => (Sharp.PdfDictionary)Item;
        public PdfDictionary() : base(new Sharp.PdfDictionary()) { }
        internal PdfDictionary(Sharp.PdfDictionary d) : base(d) { }

        public bool ContainsKey(PdfName key) => Dict.Elements.ContainsKey(key.Key);
        public PdfObject Get(PdfName key) => Wrap(Dict.Elements[key.Key]);
        public PdfDictionary GetAsDictionary(PdfName key) => Get(key) as PdfDictionary;
        public PdfArray GetAsArray(PdfName key) => Get(key) as PdfArray;
        public PdfStream GetAsStream(PdfName key) => Get(key) as PdfStream;
        public PdfName GetAsName(PdfName key) => Get(key) as PdfName;
        /// <summary>
        /// Returns the dictionary itself, whereas iText's Put returns the value the key held
        /// before.
        /// </summary>
        public PdfObject Put(PdfName key, PdfObject value)
        {
            Dict.Elements[key.Key] = value is PdfName n ? new Sharp.PdfName(n.Key) : value.Ref();
            return this;
        }
    }

    public class PdfStream : PdfDictionary
    {
        /// <summary>
        /// Any filter outside this list throws. So RunLengthDecode, CCITTFaxDecode, JBIG2Decode,
        /// JPXDecode and Crypt fail here, though iText decodes them or passes them through.
        /// </summary>
        static readonly string[] known = { "/FlateDecode", "/Fl", "/LZWDecode", "/LZW", "/ASCIIHexDecode", "/AHx", "/ASCII85Decode", "/A85", "/DCTDecode", "/DCT" };
        internal PdfStream(Sharp.PdfDictionary d) : base(d) { }
        public override bool IsStream() => true;

        // Decodes all filters but DCTDecode, whose JPEG data comes back as is.
        public byte[] GetBytes() => GetBytes(true);
        public byte[] GetBytes(bool decoded)
        {
            if (!decoded) return Dict.Stream.Value;
            var f = Wrap(Dict.Elements["/Filter"]);
            var names = f is PdfArray a ? a.Array.Elements.Select(e => Wrap(e).ToString()) : f == null ? new string[0] : new[] { f.ToString() };
            foreach (var n in names)
                if (!known.Contains(n.StartsWith("/") ? n : "/" + n)) throw new PdfException("Filter not supported: " + n);
            return Dict.Stream.UnfilteredValue;
        }
    }

    public class PdfArray : PdfObject
    {
        internal Sharp.PdfArray Array => (Sharp.PdfArray)Item;
        public PdfArray() : base(new Sharp.PdfArray()) { }
        internal PdfArray(Sharp.PdfArray a) : base(a) { }

        public int Size() => Array.Elements.Count;
        public PdfObject Get(int index) => Wrap(Array.Elements[index]);
        public PdfString GetAsString(int index) => Get(index) as PdfString;
        public PdfDictionary GetAsDictionary(int index) => Get(index) as PdfDictionary;
        public void Add(PdfObject value) => Array.Elements.Add(value is PdfName n ? new Sharp.PdfName(n.Key) : value.Ref());
    }
}

namespace iText.Kernel.Pdf.Filespec
{
    public class PdfFileSpec
    {
        readonly PdfDictionary dict;
        PdfFileSpec(PdfDictionary dict) { this.dict = dict; }
        public PdfDictionary GetPdfObject() => dict;

        public static PdfFileSpec CreateEmbeddedFileSpec(PdfDocument doc, byte[] fileStore, string description, string fileDisplay, PdfDictionary fileParameter, PdfName afRelationship)
        {
            var d = doc.Doc;
            var file = new Sharp.PdfDictionary(d);
            file.Elements["/Type"] = new Sharp.PdfName("/EmbeddedFile");
            if (fileParameter != null) file.Elements["/Params"] = fileParameter.Item;
            file.CreateStream(fileStore);
            d.Internals.AddObject(file);

            var ef = new Sharp.PdfDictionary(d);
            ef.Elements["/F"] = Sharp.Advanced.PdfInternals.GetReference(file);
            var spec = new Sharp.PdfDictionary(d);
            spec.Elements["/Type"] = new Sharp.PdfName("/Filespec");
            spec.Elements["/F"] = new Sharp.PdfString(fileDisplay);
            spec.Elements["/UF"] = new Sharp.PdfString(fileDisplay);
            spec.Elements["/EF"] = ef;
            if (description != null) spec.Elements["/Desc"] = new Sharp.PdfString(description);
            if (afRelationship != null) spec.Elements["/AFRelationship"] = new Sharp.PdfName(afRelationship.Key);
            d.Internals.AddObject(spec);
            return new PdfFileSpec(new PdfDictionary(spec));
        }
    }
}

namespace iText.Kernel.Pdf.Xobject
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using iText.Kernel.Pdf;

    public class PdfImageXObject
    {
        readonly PdfStream stream;
        public PdfImageXObject(PdfStream stream) { this.stream = stream; }

        // JPEG data comes back as is; 8-bit RGB or gray pixel data comes back as a PNG.
        public byte[] GetImageBytes()
        {
            var e = stream.Dict.Elements;
            if ((PdfObject.Wrap(e["/Filter"])?.ToString() ?? "").Contains("DCT")) return stream.GetBytes();
            string space = PdfObject.Wrap(e["/ColorSpace"])?.ToString();
            int w = e.GetInteger("/Width"), h = e.GetInteger("/Height"), n = space == "DeviceRGB" ? 3 : space == "DeviceGray" ? 1 : 0;
            byte[] data = n == 0 || e.GetInteger("/BitsPerComponent") != 8 ? null : stream.GetBytes();
            // Indexed images and bit depths other than 8 throw here, where iText converts them to
            // an image file.
            if (data == null || data.Length < w * h * n) throw new PdfException("Image not supported: " + space);
            using var bitmap = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            var bits = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            var row = new byte[bits.Stride];
            for (int y = 0; y < h; y++)
            {
                // GDI+ keeps the channels as BGR; a gray value fills all three.
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < 3; c++) row[x * 3 + c] = data[(y * w + x) * n + (n == 3 ? 2 - c : 0)];
                Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, row.Length);
            }
            bitmap.UnlockBits(bits);
            var png = new MemoryStream();
            bitmap.Save(png, ImageFormat.Png);
            return png.ToArray();
        }
    }
}

namespace iText.Kernel.Pdf.Canvas.Parser.Listener
{
    public interface ITextExtractionStrategy { }
    public class SimpleTextExtractionStrategy : ITextExtractionStrategy { }
}

namespace iText.Kernel.Pdf.Canvas.Parser
{
    using iText.Kernel.Pdf.Canvas.Parser.Listener;

    public static class PdfTextExtractor
    {
        // Words are grouped into lines by their baseline, top to bottom, left to right.
        public static string GetTextFromPage(PdfPage page, ITextExtractionStrategy strategy)
        {
            double Y(Pig.Content.Word w) => w.Letters[0].StartBaseLine.Y;
            var lines = new List<List<Pig.Content.Word>>();
            // The strategy argument is ignored. Text always comes from PdfPig's word list, not
            // from iText's content-stream parsing.
            foreach (var w in page.Document.PigDoc().GetPage(page.Number).GetWords().OrderByDescending(Y))
            {
                var line = lines.LastOrDefault();
                if (line != null && Math.Abs(Y(line[0]) - Y(w)) < Math.Max(1, line[0].BoundingBox.Height / 2))
                    line.Add(w);
                else lines.Add(new List<Pig.Content.Word> { w });
            }
            return string.Join("\n", lines.Select(l => string.Join(" ", l.OrderBy(w => w.BoundingBox.Left).Select(w => w.Text))));
        }
    }
}

namespace iText.Kernel.Utils
{
    using iText.Kernel.Pdf;

    public class PdfMerger
    {
        readonly PdfDocument target;
        public PdfMerger(PdfDocument pdfDocument) { target = pdfDocument; }

        public PdfMerger Merge(PdfDocument from, int fromPage, int toPage)
        {
            // Only the pages are added, whereas iText's merger by default also carries outlines
            // and structure tags over.
            for (int i = fromPage; i <= toPage; i++) target.Doc.Pages.Add(from.Doc.Pages[i - 1]);
            return this;
        }
    }
}
