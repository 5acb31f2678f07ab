/*
 * Tests the KiInvoice entity: FromText reading the assistant's JSON answer, the three
 * well-configured checks, and the filling of blank fields from
 * SettingsManager.ApplicationSettings. Most tests parse TestData.InvoiceJson, change one field,
 * and check whether the rule's verdict flips. Each part is parsed again before a new case because
 * the earlier steps changed the shared instance. The last test replaces the static application
 * settings, and that value stays set after the test ends.
 */
using InvoiceFormatter.Entities;
using InvoiceFormatter.Enums;
using InvoiceFormatter.Settings;
using s2industries.ZUGFeRD;
using System.Collections.Generic;
using Xunit;

namespace InvoiceFormatter.Tests
{
    public class EntitiesTests
    {
        [Fact]
        public void FromTextReadsTheAssistantsAnswer()
        {
            // Anzahl is checked as the German string "2,5", so FromText keeps line values as text
            // rather than turning them into numbers.
            KiInvoice invoice = KiInvoice.FromText(TestData.InvoiceJson);

            Assert.Equal("Muster GmbH", invoice.Rechnungssteller.Firmenname);
            Assert.Equal("DE02120300000000202051", invoice.Rechnungssteller.Bankverbindungen[0].IBAN);
            Assert.Equal("Kunde AG", invoice.Rechnungsempfaenger.Firmenname);
            Assert.Equal("RE-2026-17", invoice.Rechnungsinformationen.Rechnungsnummer);
            Assert.Equal("2,5", invoice.Rechnungspositionen[1].Anzahl);
        }

        [Fact]
        public void FromTextLeavesNullListsEmptyAndRejectsWhatIsNoInvoice()
        {
            // Explicit nulls for every list and section must come back as empty lists, so callers
            // can index or loop over positions and bank accounts without null checks.
            KiInvoice invoice = KiInvoice.FromText("{\"Rechnungssteller\":{\"Firmenname\":null,\"Bankverbindungen\":null},\"Rechnungsempfaenger\":null,\"Rechnungsinformationen\":null,\"Rechnungspositionen\":null}");
            Assert.Empty(invoice.Rechnungspositionen);
            Assert.Empty(invoice.Rechnungssteller.Bankverbindungen);

            // Plain prose, an empty string, a JSON array and an object with no invoice keys must
            // all give null rather than throw.
            Assert.Null(KiInvoice.FromText("Die Rechnung konnte nicht gelesen werden."));
            Assert.Null(KiInvoice.FromText(""));
            Assert.Null(KiInvoice.FromText("[1, 2]"));
            Assert.Null(KiInvoice.FromText("{\"Antwort\": 42}"));
        }

        [Fact]
        public void SellerRuleNeedsNameAddressAndATaxNumber()
        {
            KiInvoice invoice = KiInvoice.FromText(TestData.InvoiceJson);
            Assert.True(invoice.IsRechnungsstellerWellConfigured());

            // Either tax number is enough, and an empty Umsatzsteuernummer counts as missing just
            // like the null Steuernummer.
            invoice.Rechnungssteller.Steuernummer = null;
            invoice.Rechnungssteller.Umsatzsteuernummer = "DE123456789";
            Assert.True(invoice.IsRechnungsstellerWellConfigured());
            invoice.Rechnungssteller.Umsatzsteuernummer = "";
            Assert.False(invoice.IsRechnungsstellerWellConfigured());

            // The invoice is parsed again so the cleared tax numbers from the previous step don't
            // decide the result.
            invoice = KiInvoice.FromText(TestData.InvoiceJson);
            invoice.Rechnungssteller.Postleitzahl = null;
            Assert.False(invoice.IsRechnungsstellerWellConfigured());

            // A missing seller section must give false, not a NullReferenceException.
            invoice.Rechnungssteller = null;
            Assert.False(invoice.IsRechnungsstellerWellConfigured());
        }

        [Fact]
        public void RecipientRuleNeedsNameAddressAndTheXRechnungRouting()
        {
            KiInvoice invoice = KiInvoice.FromText(TestData.InvoiceJson);
            Assert.True(invoice.IsRechnungsempfaengerWellConfigured());

            // Kontaktperson stands in for a missing Firmenname, and the check fails only when both
            // are gone.
            invoice.Rechnungsempfaenger.Firmenname = null;
            Assert.True(invoice.IsRechnungsempfaengerWellConfigured());
            invoice.Rechnungsempfaenger.Kontaktperson = null;
            Assert.False(invoice.IsRechnungsempfaengerWellConfigured());

            invoice = KiInvoice.FromText(TestData.InvoiceJson);
            invoice.Rechnungsempfaenger.Ort = "";
            Assert.False(invoice.IsRechnungsempfaengerWellConfigured());

            invoice = KiInvoice.FromText(TestData.InvoiceJson);
            // XRechnung over B2B needs a PeppolId. After the switch to B2G_LeitwegID_ohne_Praefix,
            // that PeppolId is no longer enough and a LeitwegId is required.
            invoice.Rechnungsempfaenger.Rechnungsart = RechnungsartEnum.XRechnung;
            invoice.Rechnungsempfaenger.Uebertragungsart = UebertragungsartEnum.B2B;
            Assert.False(invoice.IsRechnungsempfaengerWellConfigured());
            invoice.Rechnungsempfaenger.PeppolId = "0204:991-12345-67";
            Assert.True(invoice.IsRechnungsempfaengerWellConfigured());

            invoice.Rechnungsempfaenger.Uebertragungsart = UebertragungsartEnum.B2G_LeitwegID_ohne_Praefix;
            Assert.False(invoice.IsRechnungsempfaengerWellConfigured());
            invoice.Rechnungsempfaenger.LeitwegId = "991-12345-67";
            Assert.True(invoice.IsRechnungsempfaengerWellConfigured());
        }

        [Fact]
        public void InvoiceInformationRuleNeedsNumberADateAndTheGrossTotal()
        {
            KiInvoice invoice = KiInvoice.FromText(TestData.InvoiceJson);
            Assert.True(invoice.IsRechnungsinformationenWellConfigured());

            // The date must be parseable, and free text such as "kein Datum" fails the check.
            invoice.Rechnungsinformationen.Rechnungsdatum = "kein Datum";
            Assert.False(invoice.IsRechnungsinformationenWellConfigured());

            invoice = KiInvoice.FromText(TestData.InvoiceJson);
            invoice.Rechnungsinformationen.GesamtBetragBrutto = null;
            Assert.False(invoice.IsRechnungsinformationenWellConfigured());

            invoice = KiInvoice.FromText(TestData.InvoiceJson);
            invoice.Rechnungsinformationen.Rechnungsnummer = "";
            Assert.False(invoice.IsRechnungsinformationenWellConfigured());
        }

        [Fact]
        public void EmptySellerFieldsAndRecipientSettingsComeFromTheDefaults()
        {
            // Assigning the static settings affects every later reader in the process, and they
            // are not reset afterwards.
            SettingsManager.ApplicationSettings = new ApplicationSettings
            {
                Seller = new Rechnungssteller { Firmenname = "Standard GmbH", Ort = "Köln", Steuernummer = "21/815/08150", Bankverbindungen = new List<Bankverbindung> { new Bankverbindung { IBAN = "DE89370400440532013000" } } },
                InvoiceSetting = new Rechnungseinstellung { Rechnungsart = RechnungsartEnum.XRechnung, Uebertragungsart = UebertragungsartEnum.B2B, SaveAsProfile = Profile.XRechnung },
            };
            // The seller has its own Firmenname and an empty Ort and gives no tax number or bank
            // account. The recipient gives no invoice settings.
            KiInvoice invoice = KiInvoice.FromText("{\"Rechnungssteller\":{\"Firmenname\":\"Muster GmbH\",\"Ort\":\"\"},\"Rechnungsempfaenger\":{\"Firmenname\":\"Kunde AG\"}}");

            invoice.CompareAndSetLocalSellerWithDefault();
            invoice.CompareAndSetLocalInvoiceSettingWithDefault();

            // A name that is set is kept. The empty Ort and the missing Steuernummer and
            // Bankverbindungen are taken from the default seller.
            Assert.Equal("Muster GmbH", invoice.Rechnungssteller.Firmenname);
            Assert.Equal("Köln", invoice.Rechnungssteller.Ort);
            Assert.Equal("21/815/08150", invoice.Rechnungssteller.Steuernummer);
            Assert.Equal("DE89370400440532013000", invoice.Rechnungssteller.Bankverbindungen[0].IBAN);
            // The recipient's Rechnungsart, Uebertragungsart and SaveAsProfile all come from the
            // default InvoiceSetting.
            Assert.Equal(RechnungsartEnum.XRechnung, invoice.Rechnungsempfaenger.Rechnungsart);
            Assert.Equal(UebertragungsartEnum.B2B, invoice.Rechnungsempfaenger.Uebertragungsart);
            Assert.Equal(Profile.XRechnung, invoice.Rechnungsempfaenger.SaveAsProfile);
        }
    }
}
