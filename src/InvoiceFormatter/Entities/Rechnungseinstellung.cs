/*
 * Initializers set Rechnungsart to PDF, Uebertragungsart to Email and the ZUGFeRD profile to
 * Comfort, so a fresh instance already holds usable values. ExpandableObjectConverter lets a
 * PropertyGrid unfold it as a nested entry, and JsonObject makes Newtonsoft write it as one JSON
 * object.
 */
using InvoiceFormatter.Enums;
using s2industries.ZUGFeRD;
using System.ComponentModel;

namespace InvoiceFormatter.Entities
{
    /// <summary>Die Standard-Rechnungseinstellung, die jeder neue Rechnungsempfänger erhält.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter)), Newtonsoft.Json.JsonObject]
    public class Rechnungseinstellung
    {
        public RechnungsartEnum Rechnungsart { get; set; } = RechnungsartEnum.PDF;
        public UebertragungsartEnum Uebertragungsart { get; set; } = UebertragungsartEnum.Email;
        public Profile SaveAsProfile { get; set; } = Profile.Comfort;
    }
}
