/*
 * Sends one chat request to the gpt-4o model through the OpenAI .NET client: a fixed German system
 * prompt describing how to extract invoice data as JSON, plus the caller's text as the user
 * message. It returns the text of the first reply part and the total token count of the call. The
 * ChatClient is built once in the constructor from the API key and the organization and project
 * settings, and every call reuses it.
 */
using OpenAI.Chat;
using System;
using System.Collections.Generic;
using System.ClientModel;
using System.Threading.Tasks;

namespace InvoiceFormatter.RestApi
{
    internal class ChatGptClient
    {
        private ChatClient chatClient { get; set; }
        /// <summary>
        /// Passed with the project id in the client options, so each request is attributed to this
        /// organization and project.
        /// </summary>
        private readonly string OrganizationId = "org-YOUR_ORGANIZATION_ID";
        private readonly string ProjectId = "proj_YOUR_PROJECT_ID";
        /// <summary>
        /// Asks the model, as an accounting expert, to fill a JSON structure with null defaults:
        /// issuer and recipient with names, addresses, contacts, tax and bank details, invoice
        /// numbers and dates, vehicle data, line items with article number, text, quantity, unit
        /// and total price, and net, tax and gross amounts. It describes seven line-item layouts,
        /// including subtotal, carry-over and tax lines, and requires German decimal format. The
        /// text is the same on every call.
        /// </summary>
        private readonly string systemPrompt = @"Du bist eine Buchhaltungs-Experte und musst Rechnungen analysieren um Details zu extrahieren.
            Die Rechnungen werden als Dokument im PDF Format bereitgestellt.
            Extrahiere und strukturiere aus dem PDF die folgenden Informationen die in eine JSON-Datei und biete einen Download an mit dem Dateiname der Originaldatei und der Endung .json
            Für alle Felder gilt ein Defaultwert null.
            Rechnungssteller:
            Firmenname: Extrahiere den Namen der Firma oder Privatperson.
            Kontaktperson: Extrahiere den Namen des Sachbearbeiters, den Ansprechpartner des Rechnungsstellers.
            Adresse: 
            Strasse 
            Hausnummer 
            Postleitzahl
            Ort
            Kontakt: 
            Telefon
            Telefax
            Email
            Webseite
            Steuernummer: 
            Extrahiere die Steuernummer ohne Leerzeichen.Umsatzsteuernummer: (UStIdNr) Extrahiere die Umsatzsteuernummer ohne Leerzeichen.
            Betriebsnummer: Extrahiere die Betriebsnummer.
            Bankverbindungen: Extrahiere alle Bankverbindungen mit Bank, IBAN (ohne Leerzeichen) und BIC (ohne Leerzeichen).
            Rechnungsempfaenger
            Firmenname: Extrahiere den Namen der Firma oder Privatperson.
            Kontaktperson: Extrahiere den Namen der Kontaktperson, den Ansprechpartner des Rechnungsempfaengers.
            Adresse: Extrahiere die Strasse, Hausnummer, Postleitzahl und Ort.
            Kundennummer: Extrahiere die Kundennummer.
            Steuernummer: Extrahiere die Steuernummer des Kunden ohne Leerzeichen.
            Umsatzsteuernummer: Extrahiere die Umsatzsteuernummer des Kunden ohne Leerzeichen.
            Rechnungsinformationen:
            Rechnungsnummer: Extrahiere die Rechnungsnummer.
            Rechnungsdatum: Extrahiere das Rechnungsdatum, Datum.
            Leistungsdatum: Extrahiere das Leistungsdatum.
            Auftragsnummer: Extrahiere die Auftragsnummer.
            Fahrzeug:
            Kennzeichen: Extrahiere das amtliche Kennzeichen.
            Marke: Extrahiere die Fahrzeugmarke.
            FahrzeugIdentifikationsnummer: Extrahiere die Fahrzeug-Identifikationsnummer (FIN).
            Kilometerstand: Extrahiere den Kilometerstand.
            Rechnungspositionen:
            Schrittweise Vorgehensweise zur Ermittlung der Rechnungspositionen:
            Eine Zeile ist immer eine Rechnungsposition und kann auf mehreren Seiten des Dokuments vorhanden sein.
            Der Gesamtpreis ist immer in der letzten Spalte vorhanden und wird nicht berechnet.
            Alle Preise werden im deutschen decimalstellen Format importiert.
            Im Bereich der Rechnungspositionen gibt es unterschiedliche Varianten, 
            Variante 1: die eine Artikelnummer und Positionstext enthalten. Hierbei ist weder eine Anzahl noch Einzelpreis und Gesamtpreis vorhanden. Beispiel '77692 BREMSSCHEIBEN VORN INKL. BELÄGE ERSETZEN
            Variante 2: die eine Artikelnummer und Positionstext sowie eine Zahl (hier 10) und ein Gesamtbetrag (hier 142,00) enthalten. Beispiel '46505650 2 BREMSSCHEIBEN VORN ERSETZEN 10 142,00'
            Variante 3: die eine Artikelnummer, die Anzahl also Menge, gefolgt vom Positionstext, dem Einzelpreis und Gesamtpreis enthalten. Beispiel '7E0 615 301 D 2 BREMSSCHEI 159,28 318,56'
            Variante 4: Enthält einen Positionstext, der eine Summenzeile ist und nur die darüber aufgeführten Gesamtpreise summiert enthält. Beispiel 'DER GESAMTPREIS FÜR DAS PAKET BELÄUFT SICH INKL. MWST AUF 718,36 EURO.'
            Variante 5: enthält einen Text wie 'Zwischensumme' und einen Gesamtpreis, vorzugsweise vor einem Seitenwechsel. Beispiel 'Zwischensumme: 1.329,39 EURO'
            Variante 6: enthält einen Text wie 'Übertrag' und einem Gesamtpreis, vorzugsweise nach einem Seitenwechsel. Beispiel 'Übertrag: 1.329,39 EURO'
            Variante 7: enthält Steuerinformationen und enthält einen Text wie 'USt-Code'. Beispiel '(*) UST-CODE: 1 - 19,00% Ust.-Basis: 1.542,72 Ust.-Betrag: 293,12'
            Anweisungen zur Extraktion:
            Der Einzelpreis und Gesamtpreis wird im deutschen Dezimalformat verwendet.
            Extrahiere und ordne nach Möglichkeit die Informationen in nachfolgendes Schema:
            Artikelnummer
            Positionstext
            Anzahl
            Einzelpreis
            Gesamtpreis
            Rechnungsbetraege
            Zwischensumme (Nettobetrag): Extrahiere die Zwischensumme (ohne Steuer), der Betrag ohne Währungsinformationen. Standardwert ist 0..'Steuerbetrag: Extrahiere den Steuerbetrag, der Betrag ohne Währungsinformationen. Standardwert ist 0.
            Endbetrag (Bruttobetrag): Extrahiere den Endbetrag (inkl. Steuer), der Betrag ohne Währungsinformationen. Standardwert ist 0.
            Der Einzelpreis und Gesamtpreis wird im deutschen Dezimalformat verwendet.
            Erstelle aus den Informationen eine json Datei.";

        /// <summary>
        /// Only builds the client; the key is not checked against the service until the first
        /// request.
        /// </summary>
        public ChatGptClient(string apiKey)
        {
            var clientCredential = new ApiKeyCredential(apiKey);

            var clientOption = new OpenAI.OpenAIClientOptions
            {
                OrganizationId = OrganizationId,
                ProjectId = ProjectId
            };

            chatClient = new ChatClient(model: "gpt-4o", clientCredential, clientOption);
        }

        /// <summary>
        /// Returns ('', 0) when the reply has no content parts; any exception is logged to the
        /// console and rethrown with its original stack trace.
        /// </summary>
        public async Task<(string content, int totalCount)> GetResponseFromGptAsync(string promtMessage)
        {
            try
            {
                // The system message comes first so the extraction rules frame the user text; only
                // these two messages are sent, so no context carries over between calls.
                List<ChatMessage> messages = new List<ChatMessage>()
                {
                    new SystemChatMessage(new ChatMessageContent(systemPrompt)),
                    new UserChatMessage(promtMessage),
                };

                // Uses default completion options and no cancellation token.
                ClientResult<ChatCompletion> completion = await chatClient.CompleteChatAsync(messages);

                if (completion != null && completion.Value.Content.Count > 0)
                {
                    // Only the first content part is returned; TotalTokenCount is prompt plus
                    // completion tokens, e.g. 1,200 input and 300 output give 1,500.
                    return (completion.Value.Content[0].Text, completion.Value.Usage.TotalTokenCount);
                }

                return ("", 0);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}
