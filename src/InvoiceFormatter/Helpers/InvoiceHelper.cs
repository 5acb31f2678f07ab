/*
 * Builds a ZUGFeRD InvoiceDescriptor from a KiInvoice object, and reads one back from XML to make
 * a SEPA payment QR code. FromGptJson fills EInvoice in a fixed order: header and routing data,
 * then the seller with contact, tax registrations and bank accounts, then the buyer, the line
 * items, and finally the document totals and per-rate tax lines. Amounts are German-formatted
 * strings that it parses itself. GetQrCodeFromXml replaces EInvoice with a descriptor loaded from
 * a file, then passes the seller name, first creditor account, grand total, invoice number and
 * buyer name to SepaQrCodeHelper. Dispose only clears the EInvoice reference.
 */
using System;
using s2industries.ZUGFeRD;
using InvoiceFormatter.Enums;
using InvoiceFormatter.Entities;
using System.Drawing;
using System.IO;

namespace InvoiceFormatter.Helpers
{
    /// <summary>
    /// Holds one invoice at a time in EInvoice. FromGptJson and GetQrCodeFromXml both overwrite it,
    /// so a caller reading EInvoice sees the result of whichever ran last.
    /// </summary>
    public class InvoiceHelper : IDisposable
    {
        /// <summary>
        /// Null until FromGptJson or a successful load in GetQrCodeFromXml assigns it, and null
        /// again after Dispose.
        /// </summary>
        public InvoiceDescriptor EInvoice { get; set; }

        /// <summary>
        /// Most amounts are strings such as "1.234,56 EUR", parsed with the de-DE culture, and most
        /// parse failures become 0 instead of throwing. Rechnungsinformationen, Rechnungssteller,
        /// Rechnungsempfaenger and Rechnungspositionen are dereferenced without null checks.
        /// </summary>
        public void FromGptJson(KiInvoice kiInvoice)
        {
            if (kiInvoice == null)
                throw new ArgumentNullException("Keine Rechnungsdatei gefunden!");
            // Read as a German date, e.g. "15.12.2026"; an unparsable date throws.
            DateTime rechnungsdatum = DateTime.Parse(kiInvoice.Rechnungsinformationen.Rechnungsdatum, System.Globalization.CultureInfo.CreateSpecificCulture("de-DE"));
            // Spaces are removed from the invoice number, so "RE 12 34" becomes "RE1234"; the same
            // stripping is repeated for Name below.
            EInvoice = InvoiceDescriptor.CreateInvoice(kiInvoice.Rechnungsinformationen.Rechnungsnummer?.Replace(" ", ""), rechnungsdatum, CurrencyCodes.EUR, "");

            // Only XRechnung adds routing data; PDF, and any value with no case here, leaves the
            // descriptor without it.
            switch (kiInvoice.Rechnungsempfaenger.Rechnungsart)
            {
                case RechnungsartEnum.PDF:
                    break;
                case RechnungsartEnum.XRechnung:
                    switch (kiInvoice.Rechnungsempfaenger.Uebertragungsart)
                    {
                        // B2B stores the PeppolId in BusinessProcess and sets no buyer electronic
                        // address here.
                        case UebertragungsartEnum.B2B:
                            // Peppol-ID
                            EInvoice.BusinessProcess = kiInvoice.Rechnungsempfaenger.PeppolId;
                            break;
                        // Both Leitweg-ID variants put the Leitweg-ID into ReferenceOrderNo and
                        // into the buyer electronic address with scheme DeLWID. The variant
                        // without prefix also sets BusinessProcess from PeppolId.
                        case UebertragungsartEnum.B2G_LeitwegID_mit_Praefix:
                            EInvoice.ReferenceOrderNo = kiInvoice.Rechnungsempfaenger.LeitwegId;
                            EInvoice.SetBuyerElectronicAddress(kiInvoice.Rechnungsempfaenger.LeitwegId, ElectronicAddressSchemeIdentifiers.DeLWID);
                            break;
                        case UebertragungsartEnum.B2G_LeitwegID_ohne_Praefix:
                            EInvoice.ReferenceOrderNo = kiInvoice.Rechnungsempfaenger.LeitwegId;
                            EInvoice.BusinessProcess = kiInvoice.Rechnungsempfaenger.PeppolId;
                            EInvoice.SetBuyerElectronicAddress(kiInvoice.Rechnungsempfaenger.LeitwegId, ElectronicAddressSchemeIdentifiers.DeLWID);
                            break;
                        default:
                            break;
                    }
                    break;
            }

            // must be type code 380
            EInvoice.Type = InvoiceType.Invoice;
            // With the example above, the name is "Rechnung_RE1234"; a null number gives just
            // "Rechnung_".
            EInvoice.Name = "Rechnung_" + kiInvoice.Rechnungsinformationen.Rechnungsnummer?.Replace(" ", "");

            // Hinweis: In einigen Dokumententypen erfolgt die Pflichtangabe des Rechnungslegungszeitraum bzw. des Leistungszeitraums.
            //          Die falsche Angabe oder das Fehlen der jeweiligen Angabe führt in diesem Fall zur Rückweisung der Rechnung."
            // Quelle: https://de.wikipedia.org/wiki/Rechnungslegungszeitraum,_Leistungszeitraum
            if (DateTime.TryParse(kiInvoice.Rechnungsinformationen.Leistungsdatum, System.Globalization.CultureInfo.CreateSpecificCulture("de-DE"), System.Globalization.DateTimeStyles.None, out DateTime leistungsdatum))
            {
                // Leistungsdatum is optional. Unlike Rechnungsdatum, a value that does not parse
                // leaves ActualDeliveryDate unset instead of throwing.
                EInvoice.ActualDeliveryDate = leistungsdatum;
            }

            // Street joins Strasse and Hausnummer with a space, so a missing Hausnummer leaves a
            // trailing space. Country is fixed to DE for both parties, and Betriebsnummer becomes
            // the ID under scheme Sonstige.
            Party seller = new Party
            {
                Name = kiInvoice.Rechnungssteller.Firmenname,
                Street = kiInvoice.Rechnungssteller.Strasse + " " + kiInvoice.Rechnungssteller.Hausnummer,
                Postcode = kiInvoice.Rechnungssteller.Postleitzahl,
                City = kiInvoice.Rechnungssteller.Ort,
                Country = CountryCodes.DE,
                ID = new GlobalID(GlobalIDSchemeIdentifiers.Sonstige, kiInvoice.Rechnungssteller.Betriebsnummer),
            };

            EInvoice.Seller = seller;

            // Empty strings fill the second and last contact fields.
            EInvoice.SetSellerContact(kiInvoice.Rechnungssteller.Kontaktperson, "", kiInvoice.Rechnungssteller.Email, kiInvoice.Rechnungssteller.Telefon, "");

            if (kiInvoice.Rechnungssteller.Steuernummer != null)
            {
                // The Steuernummer, with spaces removed, is used twice: as an FC tax registration
                // and as the seller electronic address under scheme DeWirtschaftsIdNr.
                EInvoice.AddSellerTaxRegistration(kiInvoice.Rechnungssteller.Steuernummer.Replace(" ", ""), TaxRegistrationSchemeID.FC);
                EInvoice.SetSellerElectronicAddress(kiInvoice.Rechnungssteller.Steuernummer.Replace(" ", ""), ElectronicAddressSchemeIdentifiers.DeWirtschaftsIdNr); // Wirtschafts-ID;
            }
            if (kiInvoice.Rechnungssteller.Email != null)
            {
                // This runs after the Steuernummer branch, so when both are present the email is
                // the last value passed to SetSellerElectronicAddress.
                EInvoice.SetSellerElectronicAddress(kiInvoice.Rechnungssteller.Email, ElectronicAddressSchemeIdentifiers.EM);
            }
            if (kiInvoice.Rechnungssteller.Umsatzsteuernummer != null)
            {
                EInvoice.AddSellerTaxRegistration(kiInvoice.Rechnungssteller.Umsatzsteuernummer.Replace(" ", ""), TaxRegistrationSchemeID.VA);
            }
            // Each Bankverbindung becomes a creditor account named after the seller, with spaces
            // stripped from BIC and IBAN. One receivable accounting account "0" of type Financial
            // is added after the loop, and only when at least one account exists.
            if (kiInvoice.Rechnungssteller.Bankverbindungen != null && kiInvoice.Rechnungssteller.Bankverbindungen.Count > 0)
            {
                foreach (var bankverbindung in kiInvoice.Rechnungssteller.Bankverbindungen)
                {
                    BankAccount seller_account = new BankAccount
                    {
                        BIC = bankverbindung.BIC?.Replace(" ", ""),
                        IBAN = bankverbindung.IBAN?.Replace(" ", ""),
                        Name = kiInvoice.Rechnungssteller.Firmenname
                    };
                    EInvoice.CreditorBankAccounts.Add(seller_account);
                }
                EInvoice.AddReceivableSpecifiedTradeAccountingAccount("0", AccountingAccountTypeCodes.Financial);
            }

            // Payment means is set to bank transfer whether or not any bank account was added.
            PaymentMeans paymentmeans = new PaymentMeans
            {
                TypeCode = PaymentMeansTypeCodes.PaymentToBankAccount
            };
            EInvoice.PaymentMeans = paymentmeans;

            // The buyer name falls back to Kontaktperson only when Firmenname is null, not when it
            // is empty. Kundennummer becomes the ID under scheme Unknown.
            Party buyer = new Party
            {
                Name = kiInvoice.Rechnungsempfaenger.Firmenname ?? kiInvoice.Rechnungsempfaenger.Kontaktperson,
                Street = kiInvoice.Rechnungsempfaenger.Strasse + " " + kiInvoice.Rechnungsempfaenger.Hausnummer,
                Postcode = kiInvoice.Rechnungsempfaenger.Postleitzahl,
                City = kiInvoice.Rechnungsempfaenger.Ort,
                Country = CountryCodes.DE,
                ID = new GlobalID(GlobalIDSchemeIdentifiers.Unknown, kiInvoice.Rechnungsempfaenger.Kundennummer)
            };

            EInvoice.Buyer = buyer;

            EInvoice.SetBuyerContact(kiInvoice.Rechnungsempfaenger.Kontaktperson, "", kiInvoice.Rechnungsempfaenger.Email, kiInvoice.Rechnungsempfaenger.Telefon, "");
            if (kiInvoice.Rechnungsempfaenger.Steuernummer != null)
            {
                // Unlike the seller's numbers, the buyer's tax numbers keep their spaces.
                EInvoice.AddBuyerTaxRegistration(kiInvoice.Rechnungsempfaenger.Steuernummer, TaxRegistrationSchemeID.FC);
                // A Leitweg-ID set above stays the buyer's electronic address.
                if (EInvoice.BuyerElectronicAddress == null)
                    EInvoice.SetBuyerElectronicAddress(kiInvoice.Rechnungsempfaenger.Steuernummer, ElectronicAddressSchemeIdentifiers.DeWirtschaftsIdNr);
            }
            if (kiInvoice.Rechnungsempfaenger.Umsatzsteuernummer != null)
            {
                EInvoice.AddBuyerTaxRegistration(kiInvoice.Rechnungsempfaenger.Umsatzsteuernummer, TaxRegistrationSchemeID.VA);
            }
            // n counts every position, skipped ones included, so line IDs can have gaps. With
            // three positions where the second has no text, the items get IDs "1" and "3".
            int n = 0;
            var provider = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");
            foreach (var pos in kiInvoice.Rechnungspositionen)
            {
                n++;
                // Every "null" substring is removed before the check, so a field holding only
                // "null" counts as empty and the position is skipped.
                if (String.IsNullOrEmpty(pos.Positionstext?.Replace("null", "").Trim()) ||
                    String.IsNullOrEmpty(pos.Gesamtpreis?.Replace("null", "").Trim()))
                    continue;
                // A leading minus sign is allowed, so a discount "-5,00 EUR" gives -5. Any
                // unparsable price is 0.
                decimal.TryParse(pos.Einzelpreis?.Replace("EUR", "").Trim(), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, provider, out decimal singlePrice);
                decimal.TryParse(pos.Gesamtpreis?.Replace("EUR", "").Trim(), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, provider, out decimal linetotalAmount);
                // Uses the default number style in German format, so "2,5" is 2.5. Failure gives 0.
                decimal.TryParse(pos.Anzahl, System.Globalization.NumberStyles.Number, provider, out decimal anzahl);
                // Every item gets unit C62, category S and 19 percent, whatever rate buckets the
                // totals below carry. Item number and GlobalID both come from the running counter
                // n.
                TradeLineItem li = new TradeLineItem(n.ToString())
                {
                    Name = pos.Positionstext ?? "NAME FEHLT",
                    Description = pos.Positionstext,
                    GlobalID = new GlobalID(GlobalIDSchemeIdentifiers.Unknown, n.ToString()),
                    BilledQuantity = anzahl,
                    UnitQuantity = anzahl,
                    UnitCode = QuantityCodes.C62,
                    NetUnitPrice = singlePrice,
                    LineTotalAmount = linetotalAmount,
                    TaxCategoryCode = TaxCategoryCodes.S,
                    TaxType = TaxTypes.VAT, // eg. TaxTypes.VAT for... Value Added Tax
                    TaxPercent = 19,
                    SellerAssignedID = pos.Artikelnummer
                };

                EInvoice.TradeLineItems.Add(li);
            }

            // Totals are parsed without AllowLeadingSign, unlike line prices. "1.234,56 EUR" gives
            // 1234.56, while a negative total such as "-10,00 EUR" fails and becomes 0.
            decimal.TryParse(kiInvoice.Rechnungsinformationen.GesamtBetragNetto?.Replace("EUR", "").Trim(), System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, provider, out decimal summeNettoBetrag);
            // Each has-flag records whether its bucket parsed and controls whether a tax line is
            // added below.
            bool hasTaxAmountAZero = decimal.TryParse(kiInvoice.Rechnungsinformationen.GesamtBetragUmsatzsteuerOhne?.Replace("EUR", "").Trim(), System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, provider, out decimal taxAmountAZero);
            bool hasTaxAmountAReduced = decimal.TryParse(kiInvoice.Rechnungsinformationen.GesamtBetragUmsatzsteuerGemindert?.Replace("EUR", "").Trim(), System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, provider, out decimal taxAmountAReduced);
            bool hasTaxAmountAStandard = decimal.TryParse(kiInvoice.Rechnungsinformationen.GesamtBetragUmsatzsteuerStandard?.Replace("EUR", "").Trim(), System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, provider, out decimal taxAmountAStandard);
            // taxAmountA sums the three buckets; a bucket that failed to parse counts as 0.
            decimal taxAmountA = taxAmountAZero + taxAmountAReduced + taxAmountAStandard;
            decimal.TryParse(kiInvoice.Rechnungsinformationen.GesamtBetragBrutto?.Replace("EUR", "").Trim(), System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, provider, out decimal grandTotalAmount);

            // The net sum is passed in two positions and the gross sum in two others; the
            // remaining arguments are null.
            EInvoice.SetTotals(summeNettoBetrag, null, null, summeNettoBetrag, taxAmountA, grandTotalAmount, null, grandTotalAmount, null);

            // Each bucket parsed above adds a tax line, so "19,00 EUR" does too. The basis of the
            // reduced and the standard rate is their tax amount divided by the rate.
            if (hasTaxAmountAZero)
            {
                // The 0 % line takes the parsed zero-rate amount as both its basis and its tax
                // amount.
                EInvoice.AddApplicableTradeTax(taxAmountAZero, 0, taxAmountAZero, TaxTypes.VAT);
            }

            if (hasTaxAmountAReduced)
            {
                // A reduced tax of "7,00 EUR" gives a basis of 7 × 100 / 7 = 100.00.
                EInvoice.AddApplicableTradeTax(Math.Round(taxAmountAReduced * 100 / 7, 2), 7, taxAmountAReduced, TaxTypes.VAT);
            }

            if (hasTaxAmountAStandard)
            {
                // A standard tax of "3,99 EUR" gives a basis of 3.99 × 100 / 19 = 21.00.
                EInvoice.AddApplicableTradeTax(Math.Round(taxAmountAStandard * 100 / 19, 2), 19, taxAmountAStandard, TaxTypes.VAT);
            }
        }

        /// <summary>
        /// Returns null when the file is missing. Otherwise it replaces EInvoice and uses the first
        /// creditor account, or returns null when there is none.
        /// </summary>
        public Bitmap GetQrCodeFromXml(string xmlFilePathAndName)
        {
            // Pruefen, falls es sich nicht um eine gueltige ZUGFeRD-XML-Datei handeln koennte...
            if (!File.Exists(xmlFilePathAndName))
                return null;
            // From here on EInvoice holds the loaded file, even when the method then returns null
            // for lack of a bank account.
            EInvoice = InvoiceDescriptor.Load(xmlFilePathAndName);
            if (EInvoice.CreditorBankAccounts.Count == 0)
                return null;
            // Only the first creditor account is used. The last argument joins the invoice number
            // and the buyer name with a space.
            return SepaQrCodeHelper.CreateQrCode(EInvoice.Seller.Name, EInvoice.CreditorBankAccounts[0].IBAN, EInvoice.CreditorBankAccounts[0].BIC, EInvoice.GrandTotalAmount.ToString(), EInvoice.InvoiceNo + " " + EInvoice.Buyer.Name);
        }

        /// <summary>
        /// Releases nothing else; after this call EInvoice must be set again before use.
        /// </summary>
        public void Dispose()
        {
            this.EInvoice = null;
        }
    }
}
