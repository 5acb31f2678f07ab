/*
 * Holds the application's persisted settings, which SettingsManager serializes to JSON. Properties
 * marked JsonIgnore are computed on each access and never stored. The API key is stored only in
 * encrypted form in ChatGptApiKey and is converted through CryptographyManager in both directions.
 * The working and output folders are derived from the input folder and created when they are first
 * read.
 */
using InvoiceFormatter.Entities;
using InvoiceFormatter.RestApi;
using MailAttachmentManager.Helpers;
using System.Collections.Generic;
using System.IO;

namespace InvoiceFormatter.Settings
{
    public class ApplicationSettings
    {
        public bool CreateLogFile { get; set; }
        public string LicenseKey { get; set; }
        public string ChatGptApiKey  { get; set; }
        public string ChatGptEndpoint { get; set; }


        /// <summary>
        /// The setter stores the encrypted text and the getter decrypts it again on every read.
        /// Because DecryptString returns its input unchanged on failure, a plain key stored in the
        /// JSON comes back as is.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ChatGptApiKeyDecrypted
        {
            get
            {
                return CryptographyManager.DecryptString(ChatGptApiKey);
            }
            set
            {
                ChatGptApiKey = CryptographyManager.EncryptString(value);
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string ChatGptApiKeyDisplay
        {
            get => Helpers.MaskHelper.MaskApiKey(ChatGptApiKeyDecrypted, 4, 4);
        }

       
        public string InvoiceDirectoryInput { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string InvoiceDirectoryWorking
        {
            get
            {
                // Without an input folder the result is null rather than a path, so callers must
                // handle null.
                if (string.IsNullOrEmpty(InvoiceDirectoryInput)) return null;
                // For an input of C:\Invoices this gives C:\Invoices\WORKING. Reading the property
                // creates the folder, which throws if the path cannot be created.
                string foldername = Path.Combine(InvoiceDirectoryInput, "WORKING");
                if (!Directory.Exists(foldername))
                {
                    Directory.CreateDirectory(foldername);
                }
                return foldername;
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string InvoiceDirectoryOutput
        {
            get
            {
                if (string.IsNullOrEmpty(InvoiceDirectoryInput)) return null;
                string foldername = Path.Combine(InvoiceDirectoryInput, "OUTPUT");
                if (!Directory.Exists(foldername))
                {
                    Directory.CreateDirectory(foldername);
                }
                return foldername;
            }
        }

        /// <summary>
        /// New instances start with empty objects here, but an explicit null in the JSON overwrites
        /// them with null on load.
        /// </summary>
        public Rechnungssteller Seller { get; set; } = new Rechnungssteller();

      

        public List<Rechnungsempfaenger> Recipients { get; set; } = new List<Rechnungsempfaenger>();
        
        public bool AutoStartInvoiceCreation { get; set; } = false;
        /// <summary>
        /// Defaults to true both for new settings and when a stored file lacks this property.
        /// </summary>
        public bool DebugMode { get; set; } = true;

    
        public Rechnungseinstellung InvoiceSetting { get; set; } = new Rechnungseinstellung();

    }


}
