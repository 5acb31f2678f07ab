// Stand-in data classes for the ZUGFeRD library: the members InvoiceFormatter uses.
namespace s2industries.ZUGFeRD
{
    public class Party
    {
        public string Name { get; set; }
        public string Street { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public CountryCodes Country { get; set; }
        public GlobalID ID { get; set; }
    }

    public class GlobalID
    {
        public GlobalID(GlobalIDSchemeIdentifiers schemeID, string id) { SchemeID = schemeID; ID = id; }
        public GlobalIDSchemeIdentifiers SchemeID { get; set; }
        public string ID { get; set; }
    }

    public class Contact
    {
        public string Name { get; set; }
        public string OrgUnit { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNo { get; set; }
        public string FaxNo { get; set; }
    }

    public class ElectronicAddress
    {
        public string Address { get; set; }
        public ElectronicAddressSchemeIdentifiers SchemeID { get; set; }
    }

    public class TaxRegistration
    {
        public string No { get; set; }
        public TaxRegistrationSchemeID SchemeID { get; set; }
    }

    public class BankAccount
    {
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public string Name { get; set; }
    }

    public class PaymentMeans
    {
        public PaymentMeansTypeCodes TypeCode { get; set; }
    }

    public class AccountingAccount
    {
        public string ID { get; set; }
        public AccountingAccountTypeCodes TypeCode { get; set; }
    }

    public class Tax
    {
        public decimal BasisAmount { get; set; }
        public decimal Percent { get; set; }
        public decimal TaxAmount { get; set; }
        public TaxTypes TypeCode { get; set; }
        public TaxCategoryCodes CategoryCode { get; set; }
    }

    public class TradeLineItem
    {
        public TradeLineItem(string lineID) { LineID = lineID; }
        public string LineID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public GlobalID GlobalID { get; set; }
        public string SellerAssignedID { get; set; }
        public decimal BilledQuantity { get; set; }
        public decimal? UnitQuantity { get; set; }
        public QuantityCodes UnitCode { get; set; }
        public decimal? NetUnitPrice { get; set; }
        public decimal? LineTotalAmount { get; set; }
        public TaxCategoryCodes TaxCategoryCode { get; set; }
        public TaxTypes TaxType { get; set; }
        public decimal TaxPercent { get; set; }
    }
}
