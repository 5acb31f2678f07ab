/*
 * Tests the path from a parsed KiInvoice through InvoiceHelper.FromGptJson to a ZUGFeRD 2.3 XML
 * file. Each result is read back either with InvoiceDescriptor.Load or as raw text, and the last
 * test decodes the SEPA QR code that GetQrCodeFromXml builds from a saved file. SaveXml is the
 * shared step: every call produces a fresh file, so one test can save several profiles and compare
 * the outputs.
 */
using InvoiceFormatter.Entities;
using InvoiceFormatter.Enums;
using InvoiceFormatter.Helpers;
using s2industries.ZUGFeRD;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using ZXing;

namespace InvoiceFormatter.Tests
{
    public class InvoiceHelperTests
    {
        /// <summary>
        /// Writes to a new random .xml file in the temp folder, which is never deleted. The helper
        /// is disposed before the path is returned.
        /// </summary>
        private static string SaveXml(KiInvoice kiInvoice, Profile profile)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            using (var invoiceHelper = new InvoiceHelper())
            {
                invoiceHelper.FromGptJson(kiInvoice);
                invoiceHelper.EInvoice.Save(path, ZUGFeRDVersion.Version23, profile);
            }
            return path;
        }

        [Fact]
        public void SavedInvoiceLoadsBackWithNumberPartiesLinesAndTotals()
        {
            KiInvoice kiInvoice = KiInvoice.FromText(TestData.InvoiceJson);
            // The inserted line has the text "null" and no quantity. The expected IDs "1", "3",
            // "4" show that it is dropped while the other lines keep their list positions as IDs.
            kiInvoice.Rechnungspositionen.Insert(1, new Rechnungsposition { Positionstext = "null", Gesamtpreis = "5,00" });
            // The sign and the " EUR" suffix must be stripped, giving a line total of -5.
            kiInvoice.Rechnungspositionen.Add(new Rechnungsposition { Positionstext = "Rabatt", Anzahl = "1", Einzelpreis = "-5,00 EUR", Gesamtpreis = "-5,00 EUR" });
            kiInvoice.Rechnungsinformationen.Rechnungsdatum = "15.12.2026";
            kiInvoice.Rechnungsinformationen.GesamtBetragUmsatzsteuerStandard = "190,00 EUR";

            // German numbers and dates are read the same on a machine of another culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // en-US reads the comma as a thousands separator, so "2,5" parsed with the current
            // culture would become 25 and not 2.5. The finally block restores the culture for
            // later tests.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            string path;
            try
            {
                path = SaveXml(kiInvoice, Profile.Comfort);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            InvoiceDescriptor loaded = InvoiceDescriptor.Load(path);

            Assert.Equal("RE-2026-17", loaded.InvoiceNo);
            // The descriptor name is "Rechnung_" followed by the invoice number.
            Assert.Equal("Rechnung_RE-2026-17", loaded.Name);
            Assert.Equal("Muster GmbH", loaded.Seller.Name);
            Assert.Equal("Hauptstrasse 1", loaded.Seller.Street);
            Assert.Equal("Kunde AG", loaded.Buyer.Name);
            Assert.Equal("DE02120300000000202051", loaded.CreditorBankAccounts.Single().IBAN);
            // "15.12.2026" is read day first, as 15 December 2026.
            Assert.Equal(new DateTime(2026, 12, 15), loaded.InvoiceDate);
            Assert.Equal(new[] { "1", "3", "4" }, loaded.TradeLineItems.Select(line => line.LineID));
            Assert.Equal(1000m, loaded.TradeLineItems[0].LineTotalAmount);
            Assert.Equal(46.85m, loaded.TradeLineItems[1].NetUnitPrice);
            Assert.Equal(2.5m, loaded.TradeLineItems[1].BilledQuantity);
            Assert.Equal(-5m, loaded.TradeLineItems[2].LineTotalAmount);
            Assert.Equal(1329.39m, loaded.GrandTotalAmount);
            string xml = File.ReadAllText(path);
            // The German "190,00 EUR" must be written to XML with a dot and two decimals.
            Assert.Contains("<ram:CalculatedAmount>190.00</ram:CalculatedAmount>", xml);
            Assert.Contains("<ram:BasisAmount>1000.00</ram:BasisAmount>", xml);
        }

        [Fact]
        public void OnlyXRechnungRecipientsGetTheirRoutingData()
        {
            KiInvoice kiInvoice = KiInvoice.FromText(TestData.InvoiceJson);
            kiInvoice.Rechnungsempfaenger.LeitwegId = "991-12345-67";
            kiInvoice.Rechnungsempfaenger.PeppolId = "0204:peppol-4711";
            // With the Comfort profile and the fixture's recipient settings, neither routing ID
            // may appear, and the guideline ID is the EN 16931 URN.
            string pdfXml = File.ReadAllText(SaveXml(kiInvoice, Profile.Comfort));

            kiInvoice.Rechnungsempfaenger.Steuernummer = "30/123/45678";
            kiInvoice.Rechnungsempfaenger.Rechnungsart = RechnungsartEnum.XRechnung;
            kiInvoice.Rechnungsempfaenger.Uebertragungsart = UebertragungsartEnum.B2G_LeitwegID_mit_Praefix;
            // B2G with prefix puts the LeitwegId both in BuyerReference and in a URIID with scheme
            // 0204, and the XRechnung 3.0 guideline ID is written.
            string leitwegXml = File.ReadAllText(SaveXml(kiInvoice, Profile.XRechnung));

            kiInvoice.Rechnungsempfaenger.Uebertragungsart = UebertragungsartEnum.B2B;
            // Under B2B, only the Peppol ID is written, as the buyer's ram:ID, and the LeitwegId
            // is left out.
            string peppolXml = File.ReadAllText(SaveXml(kiInvoice, Profile.XRechnung));

            Assert.DoesNotContain("991-12345-67", pdfXml);
            Assert.DoesNotContain("peppol-4711", pdfXml);
            Assert.Contains("<ram:ID>urn:cen.eu:en16931:2017</ram:ID>", pdfXml);
            Assert.Contains("<ram:BuyerReference>991-12345-67</ram:BuyerReference>", leitwegXml);
            Assert.Contains("<ram:URIID schemeID=\"0204\">991-12345-67</ram:URIID>", leitwegXml);
            Assert.Contains("xrechnung_3.0", leitwegXml);
            Assert.Contains("<ram:ID>0204:peppol-4711</ram:ID>", peppolXml);
            Assert.DoesNotContain("991-12345-67", peppolXml);
        }

        [Fact]
        public void SepaQrCodeComesFromASavedInvoiceAndNotFromAMissingFileOrOneWithoutAccount()
        {
            KiInvoice kiInvoice = KiInvoice.FromText(TestData.InvoiceJson);
            string path = SaveXml(kiInvoice, Profile.Comfort);

            Bitmap qrCode = new InvoiceHelper().GetQrCodeFromXml(path);
            // The decoded EPC payload holds, in order: service tag, version, character set, SCT,
            // BIC, seller name, IBAN, amount with currency, empty purpose, empty structured
            // reference, and then the invoice number and buyer name as remittance text.
            string[] epc = new BarcodeReader().Decode(qrCode).Text.Split('\n');
            Assert.Equal(new[] { "BCD", "001", "1", "SCT", "BYLADEM1001", "Muster GmbH", "DE02120300000000202051", "EUR1329.39", "", "", "RE-2026-17 Kunde AG" }, epc);
            // A path that does not exist gives null rather than an exception.
            Assert.Null(new InvoiceHelper().GetQrCodeFromXml(path + ".fehlt"));

            kiInvoice.Rechnungssteller.Bankverbindungen.Clear();
            // Once the seller has no bank account, no QR code can be built and the result is null.
            Assert.Null(new InvoiceHelper().GetQrCodeFromXml(SaveXml(kiInvoice, Profile.Comfort)));
        }
    }
}
