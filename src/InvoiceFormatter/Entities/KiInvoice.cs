using InvoiceFormatter.Enums;
using InvoiceFormatter.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace InvoiceFormatter.Entities
{
    /// <summary>
    /// Die Rechnungsdaten, die der KI Assistent als JSON aus dem Text einer Rechnung liefert.
    /// </summary>
    public class KiInvoice
    {
        public Rechnungssteller Rechnungssteller { get; set; } = new Rechnungssteller();
        public Rechnungsempfaenger Rechnungsempfaenger { get; set; } = new Rechnungsempfaenger();
        public Rechnungsinformationen Rechnungsinformationen { get; set; } = new Rechnungsinformationen();
        public List<Rechnungsposition> Rechnungspositionen { get; set; } = new List<Rechnungsposition>();

        /// <summary>
        /// Returns null when the text is no JSON object or holds none of the four sections. A JSON
        /// null leaves the default of its property, so the lists stay empty instead of null.
        /// </summary>
        public static KiInvoice FromText(string json)
        {
            try
            {
                JObject jObject = JObject.Parse(json);
                string[] sections = { nameof(Rechnungssteller), nameof(Rechnungsempfaenger), nameof(Rechnungsinformationen), nameof(Rechnungspositionen) };
                if (!sections.Any(section => jObject[section] != null && jObject[section].Type != JTokenType.Null))
                    return null;

                return jObject.ToObject<KiInvoice>(JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Every empty field of the extracted seller, and an empty list of bank accounts, is taken
        /// from the default seller of the settings.
        /// </summary>
        public void CompareAndSetLocalSellerWithDefault()
        {
            Rechnungssteller defaultSeller = SettingsManager.ApplicationSettings.Seller;
            if (defaultSeller == null)
                return;
            if (Rechnungssteller == null)
                Rechnungssteller = new Rechnungssteller();

            foreach (PropertyInfo property in typeof(Rechnungssteller).GetProperties().Where(p => p.PropertyType == typeof(string)))
            {
                if (string.IsNullOrEmpty((string)property.GetValue(Rechnungssteller)))
                    property.SetValue(Rechnungssteller, property.GetValue(defaultSeller));
            }
            if ((Rechnungssteller.Bankverbindungen == null || Rechnungssteller.Bankverbindungen.Count == 0) && defaultSeller.Bankverbindungen != null)
                Rechnungssteller.Bankverbindungen = new List<Bankverbindung>(defaultSeller.Bankverbindungen);
        }

        /// <summary>
        /// The recipient takes the kind of invoice, the transfer and the profile of the default
        /// invoice setting.
        /// </summary>
        public void CompareAndSetLocalInvoiceSettingWithDefault()
        {
            Rechnungseinstellung invoiceSetting = SettingsManager.ApplicationSettings.InvoiceSetting;
            if (invoiceSetting == null || Rechnungsempfaenger == null)
                return;

            Rechnungsempfaenger.Rechnungsart = invoiceSetting.Rechnungsart;
            Rechnungsempfaenger.Uebertragungsart = invoiceSetting.Uebertragungsart;
            Rechnungsempfaenger.SaveAsProfile = invoiceSetting.SaveAsProfile;
        }

        public bool IsRechnungsstellerWellConfigured()
        {
            return Rechnungssteller != null &&
                !string.IsNullOrEmpty(Rechnungssteller.Firmenname) &&
                !string.IsNullOrEmpty(Rechnungssteller.Strasse) &&
                !string.IsNullOrEmpty(Rechnungssteller.Postleitzahl) &&
                !string.IsNullOrEmpty(Rechnungssteller.Ort) &&
                (!string.IsNullOrEmpty(Rechnungssteller.Steuernummer) || !string.IsNullOrEmpty(Rechnungssteller.Umsatzsteuernummer));
        }

        /// <summary>
        /// An XRechnung recipient also needs the routing that InvoiceHelper writes: a Peppol ID for
        /// B2B, a Leitweg-ID for both B2G kinds.
        /// </summary>
        public bool IsRechnungsempfaengerWellConfigured()
        {
            if (Rechnungsempfaenger == null ||
                (string.IsNullOrEmpty(Rechnungsempfaenger.Firmenname) && string.IsNullOrEmpty(Rechnungsempfaenger.Kontaktperson)) ||
                string.IsNullOrEmpty(Rechnungsempfaenger.Strasse) ||
                string.IsNullOrEmpty(Rechnungsempfaenger.Postleitzahl) ||
                string.IsNullOrEmpty(Rechnungsempfaenger.Ort))
                return false;

            if (Rechnungsempfaenger.Rechnungsart != RechnungsartEnum.XRechnung)
                return true;

            switch (Rechnungsempfaenger.Uebertragungsart)
            {
                case UebertragungsartEnum.B2B:
                    return !string.IsNullOrEmpty(Rechnungsempfaenger.PeppolId);
                case UebertragungsartEnum.B2G_LeitwegID_mit_Praefix:
                case UebertragungsartEnum.B2G_LeitwegID_ohne_Praefix:
                    return !string.IsNullOrEmpty(Rechnungsempfaenger.LeitwegId);
                default:
                    return true;
            }
        }

        public bool IsRechnungsinformationenWellConfigured()
        {
            return Rechnungsinformationen != null &&
                !string.IsNullOrEmpty(Rechnungsinformationen.Rechnungsnummer) &&
                DateTime.TryParse(Rechnungsinformationen.Rechnungsdatum, System.Globalization.CultureInfo.CreateSpecificCulture("de-DE"), System.Globalization.DateTimeStyles.None, out _) &&
                !string.IsNullOrEmpty(Rechnungsinformationen.GesamtBetragBrutto);
        }
    }
}
