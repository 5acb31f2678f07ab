/*
 * Holds a recipient's address, contact data, customer and tax numbers and its delivery choices as
 * plain settable properties with no checks. Unlike Rechnungseinstellung, no property has an
 * initializer: strings start null, and the three enum properties start at their enums' zero value,
 * so this class never copies the defaults in itself. It unfolds in a PropertyGrid and serializes
 * as one JSON object.
 */
using InvoiceFormatter.Enums;
using s2industries.ZUGFeRD;
using System.ComponentModel;

namespace InvoiceFormatter.Entities
{
    /// <summary>
    /// Der Rechnungsempfänger. Gespeicherte Empfänger behalten Rechnungsart, Übertragungsart und
    /// Profil, bei XRechnung mit Peppol-ID oder Leitweg-ID.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter)), Newtonsoft.Json.JsonObject]
    public class Rechnungsempfaenger
    {
        public string Firmenname { get; set; }
        public string Kontaktperson { get; set; }
        public string Strasse { get; set; }
        public string Hausnummer { get; set; }
        public string Postleitzahl { get; set; }
        public string Ort { get; set; }
        public string Telefon { get; set; }
        public string Email { get; set; }
        public string Kundennummer { get; set; }
        public string Steuernummer { get; set; }
        public string Umsatzsteuernummer { get; set; }
        public RechnungsartEnum Rechnungsart { get; set; }
        public UebertragungsartEnum Uebertragungsart { get; set; }
        public string PeppolId { get; set; }
        public string LeitwegId { get; set; }
        public Profile SaveAsProfile { get; set; }
    }
}
