/*
 * Checks PdfHelper on PDFs made by TestData: embedding and reading back invoice XML, text taken
 * from a text layer or by OCR from a page image, and merging several PDFs. Every file goes into
 * its own random temporary folder from TempPath, so tests never see each other's files.
 */
using InvoiceFormatter.Helpers;
using PdfSharp.Pdf.IO;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;

namespace InvoiceFormatter.Tests
{
    public class PdfHelperTests
    {
        private static string TempPath(string name)
        {
            // A new random folder for each call, created before the path is returned, so the
            // caller can write there at once.
            return Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, name);
        }

        [Fact]
        public void EmbeddedXmlIsFoundAndExtractedAndAPlainPdfHasNone()
        {
            string plain = TestData.WritePdf(TempPath("plain.pdf"), "Rechnung");
            string xmlFile = Path.Combine(Path.GetDirectoryName(plain), "invoice.xml");
            File.WriteAllText(xmlFile, "<Invoice>RE-2026-17</Invoice>");
            string zugferd = Path.Combine(Path.GetDirectoryName(plain), "zugferd.pdf");

            PdfHelper.AddXmlToPdf(plain, zugferd, xmlFile);

            // The XML can be read back both as bytes and as a file.
            Assert.True(PdfHelper.ContainsXmlInPdf(File.ReadAllBytes(zugferd)));
            Assert.Equal("<Invoice>RE-2026-17</Invoice>", Encoding.UTF8.GetString(PdfHelper.ExtractXmlFromPdf(File.ReadAllBytes(zugferd))));
            Assert.False(PdfHelper.ContainsXmlInPdf(File.ReadAllBytes(plain)));
            // A PDF without an attachment gives false and null, not an exception.
            Assert.Null(PdfHelper.ExtractXmlFromPdf(File.ReadAllBytes(plain)));

            string target = Path.Combine(Path.GetDirectoryName(plain), "extracted.xml");
            // The target exists beforehand, so the exact match below shows its content is replaced
            // and not appended.
            File.WriteAllText(target, "");
            PdfHelper.ExtractXmlFromPdf(zugferd, target);
            Assert.Equal("<Invoice>RE-2026-17</Invoice>", File.ReadAllText(target));
        }

        [Fact]
        public void TextComesFromTheTextLayerElseFromOcrOfTheScannedPage()
        {
            string textPdf = TestData.WritePdf(TempPath("text.pdf"), "Rechnungsnummer: RE-2026-17\nGesamtBetragBrutto: 1.329,39");
            string text = PdfHelper.ExtractTextFromPdf(File.ReadAllBytes(textPdf), textPdf);
            Assert.Contains("Rechnungsnummer: RE-2026-17", text);
            Assert.Contains("GesamtBetragBrutto: 1.329,39", text);

            string scanPdf = TestData.WriteScanPdf(TempPath("scan.pdf"), "Invoice Total 4711");
            // The scan has no text layer, so this text can only come from OCR of the image.
            Assert.Contains("Invoice Total 4711", PdfHelper.ExtractTextFromPdf(File.ReadAllBytes(scanPdf), scanPdf));
            // A scan whose image is stored as raw (Flate) pixel data instead of JPEG.
            string rawScanPdf = TestData.WriteScanPdf(Path.Combine(Path.GetDirectoryName(scanPdf), "rawscan.pdf"), "Invoice Total 4712", ImageFormat.Png);
            Assert.Contains("Invoice Total 4712", PdfHelper.ExtractTextFromPdf(File.ReadAllBytes(rawScanPdf), rawScanPdf));
            // No .tiff file is left in the folder after OCR.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(scanPdf), "*.tiff"));
        }

        [Fact]
        public void CombineKeepsAllPagesOfItsInputs()
        {
            byte[] one = File.ReadAllBytes(TestData.WritePdf(TempPath("one.pdf"), "Seite 1"));
            byte[] two = File.ReadAllBytes(TestData.WritePdf(TempPath("two.pdf"), "Seite 2"));

            // The first input is passed twice, and each occurrence adds its own page: 1 + 1 + 1 =
            // 3.
            byte[] combined = PdfHelper.Combine(new[] { one, two, one });

            Assert.Equal(3, PdfReader.Open(new MemoryStream(combined), PdfDocumentOpenMode.Import).PageCount);
            // The second input's page is in the result, not only the pages of the repeated input.
            Assert.Contains("Seite 2", PdfHelper.ExtractTextFromPdf(combined, TempPath("combined.pdf")));
        }
    }
}
