using System.ComponentModel;

namespace InvoiceFormatter.Entities
{
    /// <summary>
    /// Beträge bleiben Texte, wie der Assistent sie im deutschen Format schreibt, z. B. "1.329,39".
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter)), Newtonsoft.Json.JsonObject]
    public class Rechnungsinformationen
    {
        public string Rechnungsnummer { get; set; }
        public string Rechnungsdatum { get; set; }
        public string Leistungsdatum { get; set; }
        public string GesamtBetragNetto { get; set; }
        public string GesamtBetragUmsatzsteuerOhne { get; set; }
        public string GesamtBetragUmsatzsteuerGemindert { get; set; }
        public string GesamtBetragUmsatzsteuerStandard { get; set; }
        public string GesamtBetragBrutto { get; set; }
    }
}
