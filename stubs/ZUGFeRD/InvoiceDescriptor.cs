// Stand-in for the ZUGFeRD library's invoice descriptor: writes and reads UN/CEFACT CII (D16B) XML with System.Xml.Linq.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace s2industries.ZUGFeRD
{
    public class InvoiceDescriptor
    {
        static readonly XNamespace Rsm = "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100",
            Ram = "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100",
            Udt = "urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100",
            Qdt = "urn:un:unece:uncefact:data:standard:QualifiedDataType:100";
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public string InvoiceNo { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public CurrencyCodes Currency { get; set; }
        public string PaymentReference { get; set; }
        public string Name { get; set; }
        public InvoiceType Type { get; set; } = InvoiceType.Invoice;
        public string BusinessProcess { get; set; }
        public string ReferenceOrderNo { get; set; }
        public DateTime? ActualDeliveryDate { get; set; }
        public Party Seller { get; set; }
        public Party Buyer { get; set; }
        public Contact SellerContact { get; set; }
        public Contact BuyerContact { get; set; }
        public ElectronicAddress SellerElectronicAddress { get; set; }
        public ElectronicAddress BuyerElectronicAddress { get; set; }
        public List<TaxRegistration> SellerTaxRegistration { get; } = new List<TaxRegistration>();
        public List<TaxRegistration> BuyerTaxRegistration { get; } = new List<TaxRegistration>();
        public List<BankAccount> CreditorBankAccounts { get; } = new List<BankAccount>();
        public PaymentMeans PaymentMeans { get; set; }
        public List<TradeLineItem> TradeLineItems { get; } = new List<TradeLineItem>();
        public List<Tax> Taxes { get; } = new List<Tax>();
        public List<AccountingAccount> ReceivableSpecifiedTradeAccountingAccounts { get; } = new List<AccountingAccount>();
        public decimal? LineTotalAmount { get; set; }
        public decimal? ChargeTotalAmount { get; set; }
        public decimal? AllowanceTotalAmount { get; set; }
        public decimal? TaxBasisAmount { get; set; }
        public decimal? TaxTotalAmount { get; set; }
        public decimal? GrandTotalAmount { get; set; }
        public decimal? TotalPrepaidAmount { get; set; }
        public decimal? DuePayableAmount { get; set; }
        public decimal? RoundingAmount { get; set; }

        public static InvoiceDescriptor CreateInvoice(string invoiceNo, DateTime invoiceDate, CurrencyCodes currency, string invoiceNoAsReference = "")
            => new InvoiceDescriptor { InvoiceNo = invoiceNo, InvoiceDate = invoiceDate, Currency = currency, PaymentReference = invoiceNoAsReference };

        public void SetSellerContact(string name = "", string orgunit = "", string emailAddress = "", string phoneno = "", string faxno = "")
            => SellerContact = new Contact { Name = name, OrgUnit = orgunit, EmailAddress = emailAddress, PhoneNo = phoneno, FaxNo = faxno };

        public void SetBuyerContact(string name = "", string orgunit = "", string emailAddress = "", string phoneno = "", string faxno = "")
            => BuyerContact = new Contact { Name = name, OrgUnit = orgunit, EmailAddress = emailAddress, PhoneNo = phoneno, FaxNo = faxno };

        public void SetSellerElectronicAddress(string address, ElectronicAddressSchemeIdentifiers scheme)
            => SellerElectronicAddress = new ElectronicAddress { Address = address, SchemeID = scheme };

        public void SetBuyerElectronicAddress(string address, ElectronicAddressSchemeIdentifiers scheme)
            => BuyerElectronicAddress = new ElectronicAddress { Address = address, SchemeID = scheme };

        public void AddSellerTaxRegistration(string no, TaxRegistrationSchemeID scheme)
            => SellerTaxRegistration.Add(new TaxRegistration { No = no, SchemeID = scheme });

        public void AddBuyerTaxRegistration(string no, TaxRegistrationSchemeID scheme)
            => BuyerTaxRegistration.Add(new TaxRegistration { No = no, SchemeID = scheme });

        public void AddReceivableSpecifiedTradeAccountingAccount(string id, AccountingAccountTypeCodes typeCode)
            => ReceivableSpecifiedTradeAccountingAccounts.Add(new AccountingAccount { ID = id, TypeCode = typeCode });

        public void SetTotals(decimal? lineTotalAmount, decimal? chargeTotalAmount, decimal? allowanceTotalAmount, decimal? taxBasisAmount,
            decimal? taxTotalAmount, decimal? grandTotalAmount, decimal? totalPrepaidAmount, decimal? duePayableAmount, decimal? roundingAmount)
        {
            LineTotalAmount = lineTotalAmount; ChargeTotalAmount = chargeTotalAmount; AllowanceTotalAmount = allowanceTotalAmount;
            TaxBasisAmount = taxBasisAmount; TaxTotalAmount = taxTotalAmount; GrandTotalAmount = grandTotalAmount;
            TotalPrepaidAmount = totalPrepaidAmount; DuePayableAmount = duePayableAmount; RoundingAmount = roundingAmount;
        }

        public void AddApplicableTradeTax(decimal basisAmount, decimal percent, decimal taxAmount, TaxTypes typeCode, TaxCategoryCodes categoryCode = TaxCategoryCodes.S)
            => Taxes.Add(new Tax { BasisAmount = basisAmount, Percent = percent, TaxAmount = taxAmount, TypeCode = typeCode, CategoryCode = categoryCode });

        static string Guideline(Profile p) => p switch
        {
            Profile.Basic => "urn:cen.eu:en16931:2017#compliant#urn:factur-x.eu:1p0:basic",
            Profile.Extended => "urn:cen.eu:en16931:2017#conformant#urn:factur-x.eu:1p0:extended",
            Profile.XRechnung => "urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0",
            _ => "urn:cen.eu:en16931:2017",
        };

        static string Eas(ElectronicAddressSchemeIdentifiers s) => s == ElectronicAddressSchemeIdentifiers.EM ? "EM" : ((int)s).ToString("0000");

        // Element in the ram namespace, or null (left out) when the value is null or blank.
        static XElement Element(string name, object value, params object[] attrs)
            => value == null || value is string s && string.IsNullOrWhiteSpace(s) ? null : new XElement(Ram + name, attrs, value);

        // Wrapper element, left out when it ends up without children.
        static XElement Wrapper(string name, params object[] content)
        {
            var e = new XElement(Ram + name, content);
            return e.HasElements ? e : null;
        }

        static string Amt(decimal? d) => d?.ToString("0.00", Invariant);
        static string Num(decimal? d) => d?.ToString("0.00##", Invariant);

        static XElement Date(string name, DateTime? d)
            => d == null ? null : new XElement(Ram + name, new XElement(Udt + "DateTimeString", new XAttribute("format", "102"), d.Value.ToString("yyyyMMdd", Invariant)));

        static XElement PartyElement(string name, Party party, Contact contact, ElectronicAddress address, List<TaxRegistration> registrations) => party == null ? null : new XElement(Ram + name,
            Element("ID", party.ID?.ID),
            Element("Name", party.Name),
            contact == null ? null : Wrapper("DefinedTradeContact", Element("PersonName", contact.Name), Element("DepartmentName", contact.OrgUnit),
                Wrapper("TelephoneUniversalCommunication", Element("CompleteNumber", contact.PhoneNo)),
                Wrapper("FaxUniversalCommunication", Element("CompleteNumber", contact.FaxNo)),
                Wrapper("EmailURIUniversalCommunication", Element("URIID", contact.EmailAddress))),
            new XElement(Ram + "PostalTradeAddress", Element("PostcodeCode", party.Postcode), Element("LineOne", party.Street), Element("CityName", party.City),
                party.Country == CountryCodes.Unknown ? null : Element("CountryID", party.Country)),
            address == null ? null : Wrapper("URIUniversalCommunication", Element("URIID", address.Address, new XAttribute("schemeID", Eas(address.SchemeID)))),
            registrations.Select(r => Wrapper("SpecifiedTaxRegistration", Element("ID", r.No, new XAttribute("schemeID", r.SchemeID)))));

        /// <summary>
        /// version is ignored in this stub: every file gets the same CII layout, and only the
        /// profile changes the guideline ID. The library picks its writer by version.
        /// </summary>
        public void Save(string path, ZUGFeRDVersion version, Profile profile)
        {
            var accounts = CreditorBankAccounts.Count > 0 ? CreditorBankAccounts : new List<BankAccount> { null };
            var doc = new XDocument(new XElement(Rsm + "CrossIndustryInvoice",
                new XAttribute(XNamespace.Xmlns + "rsm", Rsm), new XAttribute(XNamespace.Xmlns + "ram", Ram),
                new XAttribute(XNamespace.Xmlns + "udt", Udt), new XAttribute(XNamespace.Xmlns + "qdt", Qdt),
                new XElement(Rsm + "ExchangedDocumentContext",
                    Wrapper("BusinessProcessSpecifiedDocumentContextParameter", Element("ID", BusinessProcess)),
                    new XElement(Ram + "GuidelineSpecifiedDocumentContextParameter", Element("ID", Guideline(profile)))),
                new XElement(Rsm + "ExchangedDocument", Element("ID", InvoiceNo), Element("Name", Name), Element("TypeCode", (int)Type), Date("IssueDateTime", InvoiceDate)),
                new XElement(Rsm + "SupplyChainTradeTransaction",
                    TradeLineItems.Select(li => new XElement(Ram + "IncludedSupplyChainTradeLineItem",
                        new XElement(Ram + "AssociatedDocumentLineDocument", Element("LineID", li.LineID)),
                        new XElement(Ram + "SpecifiedTradeProduct", Element("GlobalID", li.GlobalID?.ID), Element("SellerAssignedID", li.SellerAssignedID),
                            Element("Name", li.Name), Element("Description", li.Description)),
                        new XElement(Ram + "SpecifiedLineTradeAgreement", Wrapper("NetPriceProductTradePrice", Element("ChargeAmount", Num(li.NetUnitPrice)))),
                        new XElement(Ram + "SpecifiedLineTradeDelivery", Element("BilledQuantity", Num(li.BilledQuantity), new XAttribute("unitCode", li.UnitCode))),
                        new XElement(Ram + "SpecifiedLineTradeSettlement",
                            new XElement(Ram + "ApplicableTradeTax", Element("TypeCode", li.TaxType), Element("CategoryCode", li.TaxCategoryCode), Element("RateApplicablePercent", Num(li.TaxPercent))),
                            Wrapper("SpecifiedTradeSettlementLineMonetarySummation", Element("LineTotalAmount", Amt(li.LineTotalAmount)))))),
                    new XElement(Ram + "ApplicableHeaderTradeAgreement", Element("BuyerReference", ReferenceOrderNo),
                        PartyElement("SellerTradeParty", Seller, SellerContact, SellerElectronicAddress, SellerTaxRegistration),
                        PartyElement("BuyerTradeParty", Buyer, BuyerContact, BuyerElectronicAddress, BuyerTaxRegistration)),
                    new XElement(Ram + "ApplicableHeaderTradeDelivery", Date("OccurrenceDateTime", ActualDeliveryDate) is XElement occ ? new XElement(Ram + "ActualDeliverySupplyChainEvent", occ) : null),
                    new XElement(Ram + "ApplicableHeaderTradeSettlement",
                        Element("PaymentReference", PaymentReference),
                        Element("InvoiceCurrencyCode", Currency),
                        accounts.Select(b => Wrapper("SpecifiedTradeSettlementPaymentMeans", Element("TypeCode", (int?)PaymentMeans?.TypeCode),
                            Wrapper("PayeePartyCreditorFinancialAccount", Element("IBANID", b?.IBAN), Element("AccountName", b?.Name)),
                            Wrapper("PayeeSpecifiedCreditorFinancialInstitution", Element("BICID", b?.BIC)))),
                        Taxes.Select(t => new XElement(Ram + "ApplicableTradeTax", Element("CalculatedAmount", Amt(t.TaxAmount)), Element("TypeCode", t.TypeCode),
                            Element("BasisAmount", Amt(t.BasisAmount)), Element("CategoryCode", t.CategoryCode), Element("RateApplicablePercent", Num(t.Percent)))),
                        new XElement(Ram + "SpecifiedTradeSettlementHeaderMonetarySummation",
                            Element("LineTotalAmount", Amt(LineTotalAmount)), Element("ChargeTotalAmount", Amt(ChargeTotalAmount)),
                            Element("AllowanceTotalAmount", Amt(AllowanceTotalAmount)), Element("TaxBasisTotalAmount", Amt(TaxBasisAmount)),
                            Element("TaxTotalAmount", Amt(TaxTotalAmount), new XAttribute("currencyID", Currency)), Element("RoundingAmount", Amt(RoundingAmount)),
                            Element("GrandTotalAmount", Amt(GrandTotalAmount)), Element("TotalPrepaidAmount", Amt(TotalPrepaidAmount)),
                            Element("DuePayableAmount", Amt(DuePayableAmount))),
                        ReceivableSpecifiedTradeAccountingAccounts.Select(a => new XElement(Ram + "ReceivableSpecifiedTradeAccountingAccount",
                            Element("ID", a.ID), Element("TypeCode", (int)a.TypeCode)))))));
            doc.Save(path);
        }

        public static InvoiceDescriptor Load(string path)
        {
            using (var s = File.OpenRead(path)) return Load(s);
        }

        // Follows a path of local names ("A/B/C"), taking the first match at each step.
        static XElement FindElement(XElement e, string path)
            => path.Split('/').Aggregate(e, (current, name) => current?.Elements().FirstOrDefault(child => child.Name.LocalName == name));

        static string ReadText(XElement e, string path) => FindElement(e, path)?.Value;
        static decimal? ReadDecimal(XElement e, string path) => ReadText(e, path) is string s ? decimal.Parse(s, Invariant) : (decimal?)null;
        static DateTime? ReadDate(XElement e, string path)
            => ReadText(e, path + "/DateTimeString") is string s ? DateTime.ParseExact(s, "yyyyMMdd", Invariant) : (DateTime?)null;

        /// <summary>
        /// CountryCodes here has only DE, so any other country code loads as Unknown; the library's
        /// enum covers the full ISO list.
        /// </summary>
        static Party ReadParty(XElement p) => p == null ? null : new Party
        {
            ID = ReadText(p, "ID") is string id ? new GlobalID(GlobalIDSchemeIdentifiers.Unknown, id) : null,
            Name = ReadText(p, "Name"),
            Street = ReadText(p, "PostalTradeAddress/LineOne"),
            Postcode = ReadText(p, "PostalTradeAddress/PostcodeCode"),
            City = ReadText(p, "PostalTradeAddress/CityName"),
            Country = Enum.TryParse(ReadText(p, "PostalTradeAddress/CountryID"), out CountryCodes c) ? c : CountryCodes.Unknown,
        };

        /// <summary>
        /// Reads only the invoice number, name, type, dates, business process, buyer reference,
        /// parties, grand total, payment means, bank accounts and line items. Contacts, electronic
        /// addresses, tax registrations, taxes, the other totals and the currency are never read
        /// and keep their defaults, whereas the library's Load fills them.
        /// </summary>
        public static InvoiceDescriptor Load(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            var tx = FindElement(root, "SupplyChainTradeTransaction");
            var agreement = FindElement(tx, "ApplicableHeaderTradeAgreement");
            var settlement = FindElement(tx, "ApplicableHeaderTradeSettlement");
            var descriptor = new InvoiceDescriptor
            {
                InvoiceNo = ReadText(root, "ExchangedDocument/ID"),
                Name = ReadText(root, "ExchangedDocument/Name"),
                Type = ReadText(root, "ExchangedDocument/TypeCode") is string typeCode ? (InvoiceType)int.Parse(typeCode) : InvoiceType.Invoice,
                InvoiceDate = ReadDate(root, "ExchangedDocument/IssueDateTime"),
                BusinessProcess = ReadText(root, "ExchangedDocumentContext/BusinessProcessSpecifiedDocumentContextParameter/ID"),
                ReferenceOrderNo = ReadText(agreement, "BuyerReference"),
                Seller = ReadParty(FindElement(agreement, "SellerTradeParty")),
                Buyer = ReadParty(FindElement(agreement, "BuyerTradeParty")),
                ActualDeliveryDate = ReadDate(tx, "ApplicableHeaderTradeDelivery/ActualDeliverySupplyChainEvent/OccurrenceDateTime"),
                GrandTotalAmount = ReadDecimal(settlement, "SpecifiedTradeSettlementHeaderMonetarySummation/GrandTotalAmount"),
            };
            foreach (var paymentMeans in settlement?.Elements(Ram + "SpecifiedTradeSettlementPaymentMeans") ?? Enumerable.Empty<XElement>())
            {
                if (ReadText(paymentMeans, "TypeCode") is string paymentMeansTypeCode) descriptor.PaymentMeans = new PaymentMeans { TypeCode = (PaymentMeansTypeCodes)int.Parse(paymentMeansTypeCode) };
                if (FindElement(paymentMeans, "PayeePartyCreditorFinancialAccount") != null || FindElement(paymentMeans, "PayeeSpecifiedCreditorFinancialInstitution") != null)
                    descriptor.CreditorBankAccounts.Add(new BankAccount { IBAN = ReadText(paymentMeans, "PayeePartyCreditorFinancialAccount/IBANID"),
                        Name = ReadText(paymentMeans, "PayeePartyCreditorFinancialAccount/AccountName"), BIC = ReadText(paymentMeans, "PayeeSpecifiedCreditorFinancialInstitution/BICID") });
            }
            // Only the line ID, name, quantity, net price and line total are read back. Unit code,
            // tax data, product IDs and description are dropped, which the library's reader keeps.
            foreach (var li in tx?.Elements(Ram + "IncludedSupplyChainTradeLineItem") ?? Enumerable.Empty<XElement>())
                descriptor.TradeLineItems.Add(new TradeLineItem(ReadText(li, "AssociatedDocumentLineDocument/LineID"))
                {
                    Name = ReadText(li, "SpecifiedTradeProduct/Name"),
                    BilledQuantity = ReadDecimal(li, "SpecifiedLineTradeDelivery/BilledQuantity") ?? 0,
                    NetUnitPrice = ReadDecimal(li, "SpecifiedLineTradeAgreement/NetPriceProductTradePrice/ChargeAmount"),
                    LineTotalAmount = ReadDecimal(li, "SpecifiedLineTradeSettlement/SpecifiedTradeSettlementLineMonetarySummation/LineTotalAmount"),
                });
            return descriptor;
        }
    }
}
