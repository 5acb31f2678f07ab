using InvoiceFormatter.Entities;
using InvoiceFormatter.Enums;
using InvoiceFormatter.Helpers;
using s2industries.ZUGFeRD;
using System.IO;
using System.Linq;
using Xunit;

namespace InvoiceFormatter.Tests
{
    public class InvoiceHelperTests
    {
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
            kiInvoice.Rechnungspositionen.Insert(1, new Rechnungsposition { Positionstext = "null", Gesamtpreis = "5,00" });

            InvoiceDescriptor loaded = InvoiceDescriptor.Load(SaveXml(kiInvoice, Profile.Comfort));

            Assert.Equal("RE-2026-17", loaded.InvoiceNo);
            Assert.Equal("Rechnung_RE-2026-17", loaded.Name);
            Assert.Equal("Muster GmbH", loaded.Seller.Name);
            Assert.Equal("Hauptstrasse 1", loaded.Seller.Street);
            Assert.Equal("Kunde AG", loaded.Buyer.Name);
            Assert.Equal("DE02120300000000202051", loaded.CreditorBankAccounts.Single().IBAN);
            Assert.Equal(new[] { "1", "3" }, loaded.TradeLineItems.Select(line => line.LineID));
            Assert.Equal(1000m, loaded.TradeLineItems[0].LineTotalAmount);
            Assert.Equal(46.85m, loaded.TradeLineItems[1].NetUnitPrice);
            Assert.Equal(1329.39m, loaded.GrandTotalAmount);
        }

        [Fact]
        public void OnlyXRechnungRecipientsGetTheirRoutingData()
        {
            KiInvoice kiInvoice = KiInvoice.FromText(TestData.InvoiceJson);
            kiInvoice.Rechnungsempfaenger.LeitwegId = "991-12345-67";
            kiInvoice.Rechnungsempfaenger.PeppolId = "0204:peppol-4711";
            string pdfXml = File.ReadAllText(SaveXml(kiInvoice, Profile.Comfort));

            kiInvoice.Rechnungsempfaenger.Rechnungsart = RechnungsartEnum.XRechnung;
            kiInvoice.Rechnungsempfaenger.Uebertragungsart = UebertragungsartEnum.B2G_LeitwegID_mit_Praefix;
            string leitwegXml = File.ReadAllText(SaveXml(kiInvoice, Profile.XRechnung));

            kiInvoice.Rechnungsempfaenger.Uebertragungsart = UebertragungsartEnum.B2B;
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
        public void QrCodeComesFromASavedInvoiceAndNotFromAMissingFile()
        {
            string path = SaveXml(KiInvoice.FromText(TestData.InvoiceJson), Profile.Comfort);

            Assert.NotNull(new InvoiceHelper().GetQrCodeFromXml(path));
            Assert.Null(new InvoiceHelper().GetQrCodeFromXml(path + ".fehlt"));
        }
    }
}
