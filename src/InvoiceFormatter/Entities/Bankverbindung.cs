/*
 * A bank account as IBAN and BIC text, with no format checks.
 */
namespace InvoiceFormatter.Entities
{
    public class Bankverbindung
    {
        public string IBAN { get; set; }
        public string BIC { get; set; }
    }
}
