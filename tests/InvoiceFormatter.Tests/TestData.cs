/*
 * Gives the tests shared data and helpers: sample invoice text and matching JSON, fresh settings
 * in their own temporary folder, PDFs with a text layer, with only a page image or with embedded
 * XML, the local endpoint, access to private fields, and a message pump for waiting. Settings, the
 * font resolver and the endpoint are static and shared, so tests run one at a time.
 */
using InvoiceFormatter.Helpers;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using InvoiceFormatter.Settings;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InvoiceFormatter.Tests
{
    /// <summary>Invoice data, settings and a message pump shared by the tests.</summary>
    internal static class TestData
    {
        /// <summary>
        /// Section headings, then "key: value" lines, then positions as semicolon-separated fields.
        /// Amounts are in German format, and WritePdf draws one line of text per line.
        /// </summary>
        public const string InvoiceText = @"Rechnungssteller
Firmenname: Muster GmbH
Strasse: Hauptstrasse
Hausnummer: 1
Postleitzahl: 50667
Ort: Koeln
Email: info@muster.de
Steuernummer: 21/815/08150
IBAN: DE02120300000000202051
BIC: BYLADEM1001
Rechnungsempfaenger
Firmenname: Kunde AG
Strasse: Marktplatz
Hausnummer: 5
Postleitzahl: 10115
Ort: Berlin
Rechnungsinformationen
Rechnungsnummer: RE-2026-17
Rechnungsdatum: 2026-12-15
GesamtBetragNetto: 1.117,13
GesamtBetragUmsatzsteuerStandard: 212,26
GesamtBetragBrutto: 1.329,39
Rechnungspositionen
A-1; Beratung; 10; 100,00; 1.000,00
A-2; Material; 2,5; 46,85; 117,13";

        /// <summary>
        /// Holds the same invoice as InvoiceText in JSON form; one test takes the seller part from
        /// here.
        /// </summary>
        public const string InvoiceJson = @"{
""Rechnungssteller"": {""Firmenname"": ""Muster GmbH"", ""Strasse"": ""Hauptstrasse"", ""Hausnummer"": ""1"", ""Postleitzahl"": ""50667"", ""Ort"": ""Koeln"",
  ""Email"": ""info@muster.de"", ""Steuernummer"": ""21/815/08150"", ""Umsatzsteuernummer"": null, ""Bankverbindungen"": [{""IBAN"": ""DE02120300000000202051"", ""BIC"": ""BYLADEM1001""}]},
""Rechnungsempfaenger"": {""Firmenname"": ""Kunde AG"", ""Kontaktperson"": ""Eva Kunde"", ""Strasse"": ""Marktplatz"", ""Hausnummer"": ""5"", ""Postleitzahl"": ""10115"", ""Ort"": ""Berlin"", ""Kundennummer"": ""K-7""},
""Rechnungsinformationen"": {""Rechnungsnummer"": ""RE-2026-17"", ""Rechnungsdatum"": ""2026-12-15"", ""GesamtBetragNetto"": ""1.117,13"", ""GesamtBetragUmsatzsteuerStandard"": ""212,26"", ""GesamtBetragBrutto"": ""1.329,39""},
""Rechnungspositionen"": [{""Artikelnummer"": ""A-1"", ""Positionstext"": ""Beratung"", ""Anzahl"": ""10"", ""Einzelpreis"": ""100,00"", ""Gesamtpreis"": ""1.000,00""},
  {""Artikelnummer"": ""A-2"", ""Positionstext"": ""Material"", ""Anzahl"": ""2,5"", ""Einzelpreis"": ""46,85"", ""Gesamtpreis"": ""117,13""}]
}";

        /// <summary>Writes fresh settings with a new temporary input folder and returns that folder.</summary>
        public static string SaveSettings(Action<ApplicationSettings> configure = null)
        {
            // A new folder for each call, named by a GUID in its 32-digit "N" form, so no test
            // finds files left by another.
            string directory = Path.Combine(Path.GetTempPath(), "InvoiceFormatterTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            // The tests keep their settings file apart from the program's.
            typeof(SettingsManager).GetField("fullFileName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, directory + ".json");
            SettingsManager.ApplicationSettings = new ApplicationSettings { InvoiceDirectoryInput = directory };
            // configure runs before Save, so its changes are written to the file as well.
            configure?.Invoke(SettingsManager.ApplicationSettings);
            SettingsManager.Save();
            return directory;
        }

        private class DejaVuFonts : IFontResolver
        {
            /// <summary>
            /// Every family, bold or not, italic or not, maps to the one face, and GetFont reads
            /// the same file whatever face name it is given.
            /// </summary>
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new FontResolverInfo("DejaVuSans");
            public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
        }

        /// <summary>Writes a one-page PDF with the lines of the text as its text layer.</summary>
        public static string WritePdf(string path, string text = "")
        {
            // The resolver is global to PDFsharp, so it is set only once.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new DejaVuFonts();
            var document = new PdfSharp.Pdf.PdfDocument();
            XGraphics graphics = XGraphics.FromPdfPage(document.AddPage());
            // Trailing carriage returns are trimmed and empty lines dropped. The default empty
            // text therefore gives a blank page.
            string[] lines = text.Split('\n').Select(line => line.TrimEnd('\r')).Where(line => line.Length > 0).ToArray();
            for (int i = 0; i < lines.Length; i++)
                graphics.DrawString(lines[i], new XFont("DejaVu Sans", 10), XBrushes.Black, 40, 40 + i * 14);
            document.Save(path);
            return path;
        }

        /// <summary>Writes a one-page PDF whose page is only an image of the text, like a scan: a JPEG, or
        /// with ImageFormat.Png an RGB image without alpha that PDFsharp stores as Flate pixel data.</summary>
        public static string WriteScanPdf(string path, string text, ImageFormat format = null)
        {
            var stream = new MemoryStream();
            using (var bitmap = new Bitmap(1240, 1754, PixelFormat.Format24bppRgb))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawString(text, new Font("DejaVu Sans", 24), Brushes.Black, 60, 60);
                // The image is written into the stream in JPEG by default, or in the format given.
                bitmap.Save(stream, format ?? ImageFormat.Jpeg);
            }
            var document = new PdfSharp.Pdf.PdfDocument();
            // Drawn at 595 × 842 points. That has the same aspect ratio as the 1240 × 1754 pixel
            // bitmap (about 0.707), so the text is not stretched.
            XGraphics.FromPdfPage(document.AddPage()).DrawImage(XImage.FromStream(stream), 0, 0, 595, 842);
            document.Save(path);
            return path;
        }

        /// <summary>Writes a PDF that carries an embedded invoice XML.</summary>
        public static string WriteEInvoicePdf(string path)
        {
            // The ".plain" and ".xml" helper files sit next to the target and are deleted
            // afterwards, so only the target stays in its folder.
            string plain = WritePdf(path + ".plain");
            File.WriteAllText(path + ".xml", "<rsm:CrossIndustryInvoice xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\" />");
            PdfHelper.AddXmlToPdf(plain, path, path + ".xml");
            File.Delete(plain);
            File.Delete(path + ".xml");
            return path;
        }

        /// <summary>
        /// Null until the first read of OpenAiEndpoint, and then kept for all later tests.
        /// </summary>
        private static string openAiEndpoint;

        /// <summary>Starts the OpenAI stand-in once, on a free port, and returns its endpoint.</summary>
        public static string OpenAiEndpoint
        {
            get
            {
                if (openAiEndpoint == null)
                {
                    // Port 0 lets the system pick a free port. The listener is stopped so that
                    // Server.Start can use that port.
                    var tcpListener = new TcpListener(IPAddress.Loopback, 0);
                    tcpListener.Start();
                    int port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
                    tcpListener.Stop();
                    Server.Start(port);
                    openAiEndpoint = "http://127.0.0.1:" + port + "/v1";
                }
                return openAiEndpoint;
            }
        }

        /// <summary>Reads a private field, such as a control of a form.</summary>
        public static T Get<T>(object owner, string name)
        {
            // GetField looks only at the runtime type's own non-public instance fields. For a name
            // it does not find it returns null, and GetValue then throws a NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Pumps the message loop until the condition holds or the time is up.</summary>
        public static bool PumpUntil(Func<bool> condition, int seconds = 30)
        {
            // With the 50 ms sleep, the default 30 seconds allow about 600 checks.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                // DoEvents lets the UI thread handle watcher callbacks, timers and invoked calls
                // while the test waits on that same thread.
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
