using InvoiceFormatter.Helpers;
using InvoiceFormatter.Settings;
using System;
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
            string directory = Path.Combine(Path.GetTempPath(), "InvoiceFormatterTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            // The tests keep their settings file apart from the program's.
            typeof(SettingsManager).GetField("fullFileName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, directory + ".json");
            SettingsManager.ApplicationSettings = new ApplicationSettings { InvoiceDirectoryInput = directory };
            configure?.Invoke(SettingsManager.ApplicationSettings);
            SettingsManager.Save();
            return directory;
        }

        /// <summary>Writes a one-page PDF without text.</summary>
        public static string WritePdf(string path)
        {
            var document = new PdfSharp.Pdf.PdfDocument();
            document.AddPage();
            document.Save(path);
            return path;
        }

        /// <summary>Writes a PDF that carries an embedded invoice XML.</summary>
        public static string WriteEInvoicePdf(string path)
        {
            string plain = WritePdf(path + ".plain");
            File.WriteAllText(path + ".xml", "<rsm:CrossIndustryInvoice xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\" />");
            PdfHelper.AddXmlToPdf(plain, path, path + ".xml");
            File.Delete(plain);
            File.Delete(path + ".xml");
            return path;
        }

        /// <summary>Reads a private field, such as a control of a form.</summary>
        public static T Get<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Pumps the message loop until the condition holds or the time is up.</summary>
        public static bool PumpUntil(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
