// Stand-in enums for the ZUGFeRD library; numeric values are the EN 16931 code list codes.
namespace s2industries.ZUGFeRD
{
    /// <summary>
    /// Only Version23 exists here; the library also has Version1 and Version20.
    /// </summary>
    public enum ZUGFeRDVersion { Version23 }
    public enum Profile { Basic, Comfort, Extended, XRechnung }
    public enum CurrencyCodes { EUR }
    public enum CountryCodes { Unknown, DE }
    public enum InvoiceType { Invoice = 380 }
    public enum ElectronicAddressSchemeIdentifiers { EM, DeLWID = 204, DeWirtschaftsIdNr = 9930 }
    public enum GlobalIDSchemeIdentifiers { Unknown, Sonstige }
    public enum TaxRegistrationSchemeID { FC, VA }
    public enum AccountingAccountTypeCodes { Financial = 1 }
    public enum PaymentMeansTypeCodes { PaymentToBankAccount = 58 }
    public enum QuantityCodes { C62 }
    public enum TaxCategoryCodes { S }
    public enum TaxTypes { VAT }
}
