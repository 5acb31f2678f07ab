/*
 * Reads, writes and inspects files embedded in a PDF's Names/EmbeddedFiles entry with iText, and
 * extracts text from PDFs, falling back to OCR on images pulled from the document. The
 * embedded-file readers walk the EmbeddedFiles Names array as pairs of a name string and a file
 * specification, and take the file bytes from the stream under EF/F. AddXmlToPdf puts a new Names
 * dictionary with a single "factur-x.xml" attachment into the catalog. ExtractTextFromPdf calls
 * FromPdftoTiffFiles when plain extraction yields only whitespace, runs OcrTesseract on each
 * written file and then deletes it. Combine concatenates whole documents into one byte array.
 */
namespace InvoiceFormatter.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Threading;
    using iText.Kernel.Pdf;
    using iText.Kernel.Pdf.Canvas.Parser;
    using iText.Kernel.Pdf.Canvas.Parser.Listener;
    using iText.Kernel.Pdf.Filespec;
    using iText.Kernel.Pdf.Xobject;
    using iText.Kernel.Utils;

    internal static class PdfHelper
    {
        /// <summary>
        /// The target defaults to the PDF path with a .xml extension. The method returns silently
        /// when the source does not exist, and only reads the Names array directly inside the
        /// EmbeddedFiles dictionary.
        /// </summary>
        public static void ExtractXmlFromPdf(string sourcePdfFile, string targetXmlFile = "")
        {
            FileInfo fileInfo = new FileInfo(sourcePdfFile);
            if (!fileInfo.Exists)
                return;
            // "rechnung.pdf" becomes "rechnung.xml", in the source file's full directory.
            var xmlFile = string.IsNullOrEmpty(targetXmlFile) ? Path.ChangeExtension(fileInfo.FullName, ".xml") : targetXmlFile;
            // Polls every 5 seconds while the target file is locked, with no time limit.
            while (FileHelper.IsFileLocked(xmlFile))
            {
                Thread.Sleep(new TimeSpan(0, 0, 5));
            }

            StringBuilder stringBuilder = new StringBuilder();
            using (PdfReader reader = new PdfReader(fileInfo))
            {
                using (PdfDocument pdfDoc = new PdfDocument(reader))
                {
                    PdfDictionary catalog = pdfDoc.GetCatalog().GetPdfObject();
                    if (catalog.ContainsKey(PdfName.Names))
                    {
                        PdfDictionary names = catalog.GetAsDictionary(PdfName.Names);
                        if (names.ContainsKey(PdfName.EmbeddedFiles))
                        {
                            PdfDictionary embeddedFiles = names.GetAsDictionary(PdfName.EmbeddedFiles);
                            PdfArray fileArray = embeddedFiles.GetAsArray(PdfName.Names);
                            // Entries alternate between a name and its file spec, so i steps by 2:
                            // i=0 is the first name, i=1 its spec, i=2 the next name.
                            for (int i = 0; i < fileArray.Size(); i += 2)
                            {
                                string fileName = fileArray.GetAsString(i).ToString();
                                PdfDictionary fileSpec = fileArray.GetAsDictionary(i + 1);
                                PdfDictionary embeddedFileParams = fileSpec.GetAsDictionary(PdfName.EF);
                                PdfStream embeddedFileStream = embeddedFileParams.GetAsStream(PdfName.F);
                                // GetBytes() returns the decoded stream, so the file on disk holds
                                // the plain attachment content rather than its compressed form.
                                byte[] embeddedFileContent = embeddedFileStream.GetBytes();
                                // Every attachment is written to the same path, so with several
                                // embedded files the last one is what remains.
                                File.WriteAllBytes(xmlFile, embeddedFileContent);
                                Console.WriteLine($"Datei '{fileName}' in '{xmlFile}' erfolgreich extrahiert.");
                            }
                        }
                        else
                        {
                            Console.WriteLine("Keine eingebetteten Dateien gefunden.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Das Dokument enthält keine eingebetteten Dateinamen.");
                    }
                }
            }
        }

        /// <summary>
        /// The byte-array variant returns the bytes of the first embedded file without checking its
        /// name. It returns null when the catalog has no Names or EmbeddedFiles entry, or when the
        /// array is empty.
        /// </summary>
        public static byte[] ExtractXmlFromPdf(byte[] byteArray)
        {
            byte[] result = null;

            using (PdfReader reader = new PdfReader(new MemoryStream(byteArray)))
            {
                using (PdfDocument pdfDoc = new PdfDocument(reader))
                {
                    PdfDictionary catalog = pdfDoc.GetCatalog().GetPdfObject();
                    if (catalog.ContainsKey(PdfName.Names))
                    {
                        PdfDictionary names = catalog.GetAsDictionary(PdfName.Names);
                        if (names.ContainsKey(PdfName.EmbeddedFiles))
                        {
                            PdfDictionary embeddedFiles = names.GetAsDictionary(PdfName.EmbeddedFiles);
                            PdfArray fileArray = embeddedFiles.GetAsArray(PdfName.Names);
                            for (int i = 0; i < fileArray.Size(); i += 2)
                            {
                                string fileName = fileArray.GetAsString(i).ToString();
                                PdfDictionary fileSpec = fileArray.GetAsDictionary(i + 1);
                                PdfDictionary embeddedFileParams = fileSpec.GetAsDictionary(PdfName.EF);
                                PdfStream embeddedFileStream = embeddedFileParams.GetAsStream(PdfName.F);
                                Console.WriteLine($"Datei '{fileName}' in erfolgreich extrahiert.");
                                result = embeddedFileStream.GetBytes();
                                // Stops after the first pair, so later attachments are ignored.
                                break;
                            }
                        }
                        else
                        {
                            Console.WriteLine("Keine eingebetteten Dateien gefunden.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Das Dokument enthält keine eingebetteten Dateinamen.");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks only at attachment names, never at content. It is true when any name contains
        /// ".xml" anywhere, such as "factur-x.xml" or "a.xml.bak"; the match is case-sensitive, so
        /// "INVOICE.XML" gives false.
        /// </summary>
        public static bool ContainsXmlInPdf(byte[] byteArray)
        {
            bool result = false;

            using (MemoryStream memoryStream = new MemoryStream(byteArray))
            {
                using (PdfReader reader = new PdfReader(memoryStream))
                {
                    using (PdfDocument pdfDoc = new PdfDocument(reader))
                    {
                        PdfDictionary catalog = pdfDoc.GetCatalog().GetPdfObject();
                        if (catalog.ContainsKey(PdfName.Names))
                        {
                            PdfDictionary names = catalog.GetAsDictionary(PdfName.Names);
                            if (names.ContainsKey(PdfName.EmbeddedFiles))
                            {
                                PdfDictionary embeddedFiles = names.GetAsDictionary(PdfName.EmbeddedFiles);
                                PdfArray fileArray = embeddedFiles.GetAsArray(PdfName.Names);
                                for (int i = 0; i < fileArray.Size(); i += 2)
                                {
                                    string fileName = fileArray.GetAsString(i).ToString();
                                    if (fileName.Contains(".xml"))
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The source is read and the result written to destinationPdfFile in one pass. The
        /// attachment always carries the name "factur-x.xml", whatever sourceXmlFile is called.
        /// </summary>
        public static void AddXmlToPdf(string sourcePdfFile, string destinationPdfFile, string sourceXmlFile)
        {
            string embeddedFileName = "factur-x.xml";

            // locked File Check
            while (FileHelper.IsFileLocked(sourcePdfFile))
            {
                Thread.Sleep(new TimeSpan(0, 0, 1));
            }
            // locked File Check
            while (FileHelper.IsFileLocked(sourceXmlFile))
            {
                Thread.Sleep(new TimeSpan(0, 0, 1));
            }

            using (PdfReader reader = new PdfReader(sourcePdfFile))
            using (PdfWriter writer = new PdfWriter(destinationPdfFile))
            using (PdfDocument pdfDoc = new PdfDocument(reader, writer))
            {
                PdfDictionary catalog = pdfDoc.GetCatalog().GetPdfObject();

                // This fresh dictionary replaces any Names entry already in the catalog, so
                // existing name trees, including earlier attachments, are not carried over.
                PdfDictionary names = new PdfDictionary();
                PdfArray fileArray = new PdfArray();

                byte[] byteArr = File.ReadAllBytes(sourceXmlFile);

                // Description, parameter dictionary and the last argument are passed null; the
                // cast picks the overload that receives them.
                PdfFileSpec pdfFileSpec = PdfFileSpec.CreateEmbeddedFileSpec(pdfDoc, byteArr, null, embeddedFileName, (PdfDictionary)null, null);

                fileArray.Add(new PdfString(embeddedFileName));
                fileArray.Add(pdfFileSpec.GetPdfObject());

                PdfDictionary nameDictionary = new PdfDictionary();
                nameDictionary.Put(PdfName.Names, fileArray);

                names.Put(PdfName.EmbeddedFiles, nameDictionary);

                catalog.Put(PdfName.Names, names);

                // Closing writes the finished document to the destination before the success
                // message prints.
                pdfDoc.Close();
                Console.WriteLine("XML-Datei erfolgreich eingebettet.");
            }
        }

        /// <summary>
        /// Extrahiert Text aus einer PDF Datei.<br />
        /// Wenn der Text nicht ausgelesen werden kann, wird die PDF Datei nach TIFF konvertiert und mittels Tesseract-OCR-Enigne wird der Text in den Bilder-Dateien extrahiert.
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string ExtractTextFromPdf(byte[] byteArray, string fileName)
        {
            string result = string.Empty;
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                using (MemoryStream memoryStream = new MemoryStream(byteArray))
                {
                    using (PdfReader reader = new PdfReader(memoryStream))
                    {
                        // Lets iText open documents that carry only an owner password, which would
                        // otherwise be refused.
                        reader.SetUnethicalReading(true);
                        using (PdfDocument pdfDoc = new PdfDocument(reader))
                        {
                            // Page numbers in iText start at 1, so the loop runs
                            // 1..GetNumberOfPages inclusive.
                            for (int i = 1; i <= pdfDoc.GetNumberOfPages(); i++)
                            {
                                ITextExtractionStrategy strategy = new SimpleTextExtractionStrategy();
                                string text = PdfTextExtractor.GetTextFromPage(pdfDoc.GetPage(i), strategy);
                                stringBuilder.AppendLine(text);
                            }
                            pdfDoc.Close();
                        }
                        reader.Close();
                    }
                    result = stringBuilder.ToString();
                    // A scanned PDF whose pages hold only images yields just line breaks, which
                    // counts as whitespace and triggers the OCR path.
                    if (String.IsNullOrEmpty(result) || String.IsNullOrWhiteSpace(result))
                    {
                        StringBuilder stringBuilderOcr = new StringBuilder();
                        var fileList = FromPdftoTiffFiles(byteArray, fileName);
                        using (OcrTesseract ocrEngine = new OcrTesseract())
                        {
                            foreach (FileInfo fileInfo in fileList)
                            {
                                // A failure on one image is logged and the loop goes on, and the
                                // image file is deleted either way.
                                try
                                {
                                    var textFromImage = ocrEngine.GetTextFromImage(fileInfo.FullName);
                                    if (!String.IsNullOrEmpty(textFromImage))
                                    {
                                        stringBuilderOcr.AppendLine(textFromImage);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex);
                                }
                                // Löschen der TIFF erstellten Bild-Dateien
                                try
                                {
                                    File.Delete(fileInfo.FullName);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex);
                                }
                            }
                        }
                        // OCR output replaces the whitespace-only text completely; it is empty
                        // when no image produced text.
                        result = stringBuilderOcr.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Rethrows after logging, so the GC.Collect below runs only on success.
                throw;
            }

            try
            {
                // nachjustieren, da bei exceptions die stream resourcen nicht freigegeben werden koennen
                GC.Collect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return result;
        }

        /// <summary>
        /// Appends every page of each input, in the order given, into a new document. Inputs are
        /// opened with unethical reading like in ExtractTextFromPdf.
        /// </summary>
        internal static byte[] Combine(IEnumerable<byte[]> pdfs)
        {
            using (var ms = new MemoryStream())
            {
                using (PdfWriter writer = new PdfWriter(ms))
                {
                    using (PdfDocument pdfDocument = new PdfDocument(writer))
                    {
                        PdfMerger merger = new PdfMerger(pdfDocument);

                        foreach (var pdf in pdfs)
                        {
                            using (var msFile = new MemoryStream(pdf))
                            {
                                using (PdfReader reader = new PdfReader(msFile))
                                {
                                    reader.SetUnethicalReading(true);
                                    using (PdfDocument currDocument = new PdfDocument(reader))
                                    {
                                        merger.Merge(currDocument, 1, currDocument.GetNumberOfPages());
                                    }
                                }
                            }
                        }
                    }
                }

                try
                {
                    // nachjustieren, da bei exceptions die stream resourcen nicht freigegeben werden koennen
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                // This runs after the PdfDocument and writer are disposed, which finishes writing
                // the output; MemoryStream.ToArray still works once the stream is closed.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Extrahiert die Bilder einer PDF Datei in Dateien mit der Endung .tiff
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static List<FileInfo> FromPdftoTiffFiles(byte[] byteArray, string fileName)
        {
            List<FileInfo> fileInfos = new List<FileInfo>();
            using (MemoryStream memoryStream = new MemoryStream(byteArray))
            {
                // Opened without a using block and closed after the loop.
                PdfDocument pdfdocument = new PdfDocument(new PdfReader(memoryStream));
                PdfObject pdfobject;
                // Walks indirect object numbers, not pages, so images come out in object order,
                // and an image shared by several pages is written once.
                for (int i = 1; i <= pdfdocument.GetNumberOfPdfObjects(); i++)
                {
                    pdfobject = pdfdocument.GetPdfObject(i);
                    // Only image XObjects are written; content, font and other streams are skipped.
                    if (pdfobject != null && pdfobject.IsStream() && PdfName.Image.Equals(((PdfStream)pdfobject).GetAsName(PdfName.Subtype)))
                    {
                        byte[] bytes;
                        try
                        {
                            // JPEG data comes as is, raw pixel data as a PNG.
                            bytes = new PdfImageXObject((PdfStream)pdfobject).GetImageBytes();
                        }
                        catch (iText.Kernel.Exceptions.PdfException)
                        {
                            // When iText cannot convert the image, the raw undecoded stream bytes
                            // are written instead.
                            bytes = ((PdfStream)pdfobject).GetBytes(false);
                        }

                        // Streams of 48 bytes or fewer produce no file and are not returned.
                        if (bytes.Length > 48)
                        {
                            using MemoryStream imagestream = new MemoryStream(bytes);
                            FileInfo fi = new FileInfo(fileName);
                            // For fileName "scan.pdf" and object number 12 the file is
                            // "scan(13).tiff" in that file's full directory. The extension is
                            // .tiff whatever format the bytes hold, and Replace removes every
                            // case-sensitive ".pdf" in the path.
                            string _filepath = fi.FullName.Replace(".pdf", "") + "(" + (i + 1).ToString() + ").tiff";

                            using FileStream outfile = new FileStream(_filepath, FileMode.Create, FileAccess.Write);
                            imagestream.WriteTo(outfile);
                            fileInfos.Add(new FileInfo(_filepath));
                            // Both streams are closed explicitly here, before their using
                            // declarations dispose them at the end of the block.
                            imagestream.Close();
                            outfile.Close();
                        }
                        // Runs after every image object, whether or not a file was written.
                        try
                        {
                            // nachjustieren, da bei exceptions die stream resourcen nicht freigegeben werden koennen
                            GC.Collect();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                    }
                }
                pdfdocument.Close();
            }

            // The caller owns the returned files and must delete them, as ExtractTextFromPdf does
            // after OCR.
            return fileInfos;
        }
    }
}
