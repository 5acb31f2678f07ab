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
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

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
        static XElement A(string name, object value, params object[] attrs)
            => value == null || value is string s && string.IsNullOrWhiteSpace(s) ? null : new XElement(Ram + name, attrs, value);

        // Wrapper element, left out when it ends up without children.
        static XElement W(string name, params object[] content)
        {
            var e = new XElement(Ram + name, content);
            return e.HasElements ? e : null;
        }

        static string Amt(decimal? d) => d?.ToString("0.00", Inv);
        static string Num(decimal? d) => d?.ToString("0.00##", Inv);

        static XElement Date(string name, DateTime? d)
            => d == null ? null : new XElement(Ram + name, new XElement(Udt + "DateTimeString", new XAttribute("format", "102"), d.Value.ToString("yyyyMMdd", Inv)));

        static XElement PartyX(string name, Party p, Contact c, ElectronicAddress e, List<TaxRegistration> regs) => p == null ? null : new XElement(Ram + name,
            A("ID", p.ID?.ID),
            A("Name", p.Name),
            c == null ? null : W("DefinedTradeContact", A("PersonName", c.Name), A("DepartmentName", c.OrgUnit),
                W("TelephoneUniversalCommunication", A("CompleteNumber", c.PhoneNo)),
                W("FaxUniversalCommunication", A("CompleteNumber", c.FaxNo)),
                W("EmailURIUniversalCommunication", A("URIID", c.EmailAddress))),
            new XElement(Ram + "PostalTradeAddress", A("PostcodeCode", p.Postcode), A("LineOne", p.Street), A("CityName", p.City),
                p.Country == CountryCodes.Unknown ? null : A("CountryID", p.Country)),
            e == null ? null : W("URIUniversalCommunication", A("URIID", e.Address, new XAttribute("schemeID", Eas(e.SchemeID)))),
            regs.Select(r => W("SpecifiedTaxRegistration", A("ID", r.No, new XAttribute("schemeID", r.SchemeID)))));

        public void Save(string path, ZUGFeRDVersion version, Profile profile)
        {
            var accounts = CreditorBankAccounts.Count > 0 ? CreditorBankAccounts : new List<BankAccount> { null };
            var doc = new XDocument(new XElement(Rsm + "CrossIndustryInvoice",
                new XAttribute(XNamespace.Xmlns + "rsm", Rsm), new XAttribute(XNamespace.Xmlns + "ram", Ram),
                new XAttribute(XNamespace.Xmlns + "udt", Udt), new XAttribute(XNamespace.Xmlns + "qdt", Qdt),
                new XElement(Rsm + "ExchangedDocumentContext",
                    W("BusinessProcessSpecifiedDocumentContextParameter", A("ID", BusinessProcess)),
                    new XElement(Ram + "GuidelineSpecifiedDocumentContextParameter", A("ID", Guideline(profile)))),
                new XElement(Rsm + "ExchangedDocument", A("ID", InvoiceNo), A("Name", Name), A("TypeCode", (int)Type), Date("IssueDateTime", InvoiceDate)),
                new XElement(Rsm + "SupplyChainTradeTransaction",
                    TradeLineItems.Select(li => new XElement(Ram + "IncludedSupplyChainTradeLineItem",
                        new XElement(Ram + "AssociatedDocumentLineDocument", A("LineID", li.LineID)),
                        new XElement(Ram + "SpecifiedTradeProduct", A("GlobalID", li.GlobalID?.ID), A("SellerAssignedID", li.SellerAssignedID),
                            A("Name", li.Name), A("Description", li.Description)),
                        new XElement(Ram + "SpecifiedLineTradeAgreement", W("NetPriceProductTradePrice", A("ChargeAmount", Num(li.NetUnitPrice)))),
                        new XElement(Ram + "SpecifiedLineTradeDelivery", A("BilledQuantity", Num(li.BilledQuantity), new XAttribute("unitCode", li.UnitCode))),
                        new XElement(Ram + "SpecifiedLineTradeSettlement",
                            new XElement(Ram + "ApplicableTradeTax", A("TypeCode", li.TaxType), A("CategoryCode", li.TaxCategoryCode), A("RateApplicablePercent", Num(li.TaxPercent))),
                            W("SpecifiedTradeSettlementLineMonetarySummation", A("LineTotalAmount", Amt(li.LineTotalAmount)))))),
                    new XElement(Ram + "ApplicableHeaderTradeAgreement", A("BuyerReference", ReferenceOrderNo),
                        PartyX("SellerTradeParty", Seller, SellerContact, SellerElectronicAddress, SellerTaxRegistration),
                        PartyX("BuyerTradeParty", Buyer, BuyerContact, BuyerElectronicAddress, BuyerTaxRegistration)),
                    new XElement(Ram + "ApplicableHeaderTradeDelivery", Date("OccurrenceDateTime", ActualDeliveryDate) is XElement occ ? new XElement(Ram + "ActualDeliverySupplyChainEvent", occ) : null),
                    new XElement(Ram + "ApplicableHeaderTradeSettlement",
                        A("PaymentReference", PaymentReference),
                        A("InvoiceCurrencyCode", Currency),
                        accounts.Select(b => W("SpecifiedTradeSettlementPaymentMeans", A("TypeCode", (int?)PaymentMeans?.TypeCode),
                            W("PayeePartyCreditorFinancialAccount", A("IBANID", b?.IBAN), A("AccountName", b?.Name)),
                            W("PayeeSpecifiedCreditorFinancialInstitution", A("BICID", b?.BIC)))),
                        Taxes.Select(t => new XElement(Ram + "ApplicableTradeTax", A("CalculatedAmount", Amt(t.TaxAmount)), A("TypeCode", t.TypeCode),
                            A("BasisAmount", Amt(t.BasisAmount)), A("CategoryCode", t.CategoryCode), A("RateApplicablePercent", Num(t.Percent)))),
                        new XElement(Ram + "SpecifiedTradeSettlementHeaderMonetarySummation",
                            A("LineTotalAmount", Amt(LineTotalAmount)), A("ChargeTotalAmount", Amt(ChargeTotalAmount)),
                            A("AllowanceTotalAmount", Amt(AllowanceTotalAmount)), A("TaxBasisTotalAmount", Amt(TaxBasisAmount)),
                            A("TaxTotalAmount", Amt(TaxTotalAmount), new XAttribute("currencyID", Currency)), A("RoundingAmount", Amt(RoundingAmount)),
                            A("GrandTotalAmount", Amt(GrandTotalAmount)), A("TotalPrepaidAmount", Amt(TotalPrepaidAmount)),
                            A("DuePayableAmount", Amt(DuePayableAmount))),
                        ReceivableSpecifiedTradeAccountingAccounts.Select(a => new XElement(Ram + "ReceivableSpecifiedTradeAccountingAccount",
                            A("ID", a.ID), A("TypeCode", (int)a.TypeCode)))))));
            doc.Save(path);
        }

        public static InvoiceDescriptor Load(string path)
        {
            using (var s = File.OpenRead(path)) return Load(s);
        }

        // Follows a path of local names ("A/B/C"), taking the first match at each step.
        static XElement E(XElement e, string path)
            => path.Split('/').Aggregate(e, (c, n) => c?.Elements().FirstOrDefault(k => k.Name.LocalName == n));

        static string S(XElement e, string path) => E(e, path)?.Value;
        static decimal? D(XElement e, string path) => S(e, path) is string s ? decimal.Parse(s, Inv) : (decimal?)null;
        static DateTime? Dt(XElement e, string path)
            => S(e, path + "/DateTimeString") is string s ? DateTime.ParseExact(s, "yyyyMMdd", Inv) : (DateTime?)null;

        static Party ReadParty(XElement p) => p == null ? null : new Party
        {
            ID = S(p, "ID") is string id ? new GlobalID(GlobalIDSchemeIdentifiers.Unknown, id) : null,
            Name = S(p, "Name"),
            Street = S(p, "PostalTradeAddress/LineOne"),
            Postcode = S(p, "PostalTradeAddress/PostcodeCode"),
            City = S(p, "PostalTradeAddress/CityName"),
            Country = Enum.TryParse(S(p, "PostalTradeAddress/CountryID"), out CountryCodes c) ? c : CountryCodes.Unknown,
        };

        public static InvoiceDescriptor Load(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            var tx = E(root, "SupplyChainTradeTransaction");
            var agreement = E(tx, "ApplicableHeaderTradeAgreement");
            var settlement = E(tx, "ApplicableHeaderTradeSettlement");
            var d = new InvoiceDescriptor
            {
                InvoiceNo = S(root, "ExchangedDocument/ID"),
                Name = S(root, "ExchangedDocument/Name"),
                Type = (InvoiceType)int.Parse(S(root, "ExchangedDocument/TypeCode") ?? "380"),
                InvoiceDate = Dt(root, "ExchangedDocument/IssueDateTime"),
                BusinessProcess = S(root, "ExchangedDocumentContext/BusinessProcessSpecifiedDocumentContextParameter/ID"),
                ReferenceOrderNo = S(agreement, "BuyerReference"),
                Seller = ReadParty(E(agreement, "SellerTradeParty")),
                Buyer = ReadParty(E(agreement, "BuyerTradeParty")),
                ActualDeliveryDate = Dt(tx, "ApplicableHeaderTradeDelivery/ActualDeliverySupplyChainEvent/OccurrenceDateTime"),
                GrandTotalAmount = D(settlement, "SpecifiedTradeSettlementHeaderMonetarySummation/GrandTotalAmount"),
            };
            foreach (var m in settlement?.Elements(Ram + "SpecifiedTradeSettlementPaymentMeans") ?? Enumerable.Empty<XElement>())
            {
                if (S(m, "TypeCode") is string tc) d.PaymentMeans = new PaymentMeans { TypeCode = (PaymentMeansTypeCodes)int.Parse(tc) };
                if (E(m, "PayeePartyCreditorFinancialAccount") != null || E(m, "PayeeSpecifiedCreditorFinancialInstitution") != null)
                    d.CreditorBankAccounts.Add(new BankAccount { IBAN = S(m, "PayeePartyCreditorFinancialAccount/IBANID"),
                        Name = S(m, "PayeePartyCreditorFinancialAccount/AccountName"), BIC = S(m, "PayeeSpecifiedCreditorFinancialInstitution/BICID") });
            }
            foreach (var li in tx?.Elements(Ram + "IncludedSupplyChainTradeLineItem") ?? Enumerable.Empty<XElement>())
                d.TradeLineItems.Add(new TradeLineItem(S(li, "AssociatedDocumentLineDocument/LineID"))
                {
                    Name = S(li, "SpecifiedTradeProduct/Name"),
                    BilledQuantity = D(li, "SpecifiedLineTradeDelivery/BilledQuantity") ?? 0,
                    NetUnitPrice = D(li, "SpecifiedLineTradeAgreement/NetPriceProductTradePrice/ChargeAmount"),
                    LineTotalAmount = D(li, "SpecifiedLineTradeSettlement/SpecifiedTradeSettlementLineMonetarySummation/LineTotalAmount"),
                });
            return d;
        }
    }
}
