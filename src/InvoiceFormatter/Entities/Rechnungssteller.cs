/*
 * Holds the issuer's address, contact, tax numbers, Betriebsnummer and bank accounts.
 * Bankverbindungen starts as an empty list, so a new instance can take accounts without a null
 * check. Like the other entities, it unfolds in a PropertyGrid and serializes as one JSON object.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace InvoiceFormatter.Entities
{
    /// <summary>Der Rechnungssteller, in den Einstellungen der Standard-Rechnungssteller.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter)), Newtonsoft.Json.JsonObject]
    public class Rechnungssteller
    {
        public string Firmenname { get; set; }
        public string Kontaktperson { get; set; }
        public string Strasse { get; set; }
        public string Hausnummer { get; set; }
        public string Postleitzahl { get; set; }
        public string Ort { get; set; }
        public string Telefon { get; set; }
        public string Email { get; set; }
        public string Steuernummer { get; set; }
        public string Umsatzsteuernummer { get; set; }
        public string Betriebsnummer { get; set; }
        public List<Bankverbindung> Bankverbindungen { get; set; } = new List<Bankverbindung>();
    }
}
