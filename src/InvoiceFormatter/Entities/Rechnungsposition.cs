/*
 * One invoice line whose five fields, quantity and prices included, are kept as unparsed strings.
 */
namespace InvoiceFormatter.Entities
{
    public class Rechnungsposition
    {
        public string Artikelnummer { get; set; }
        public string Positionstext { get; set; }
        public string Anzahl { get; set; }
        public string Einzelpreis { get; set; }
        public string Gesamtpreis { get; set; }
    }
}
