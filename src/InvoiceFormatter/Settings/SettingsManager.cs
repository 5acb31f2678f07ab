/*
 * Loads and saves the single ApplicationSettings instance as JSON in a company and product folder
 * under the common application data directory. ApplicationSettings stays null until Load runs, so
 * Load must come before any read of it. Save overwrites the whole file with the current state.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;


namespace InvoiceFormatter.Settings
{
    public static class SettingsManager
    {
        public static ApplicationSettings ApplicationSettings { get; set; }
        public static string FullFileName
        {
            get
            {
                // The path is computed once and cached, and its folder is created on first access.
                if (!string.IsNullOrEmpty(fullFileName)) return fullFileName;
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Application.CompanyName, Application.ProductName);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // An assembly named X gives the file name X.json.
                fullFileName = Path.Combine(path, Assembly.GetExecutingAssembly().GetName().Name + ".json");

                return fullFileName;
            }
        }

    

        private static string fullFileName = "";

        public static void Save()
        {
            // If ApplicationSettings is null this writes the text "null", which Load later
            // replaces with defaults.
            File.WriteAllText(FullFileName, JsonConvert.SerializeObject(ApplicationSettings));
        }
        
        public static void Load()
        {
            if (File.Exists(FullFileName))
            {
                // Malformed JSON throws here, out of Load.
                ApplicationSettings = JsonConvert.DeserializeObject<ApplicationSettings>(File.ReadAllText(FullFileName));
                
                // A file holding "null" deserializes to null, which is replaced with defaults that
                // have CreateLogFile set to true.
                if (ApplicationSettings == null) {
                    ApplicationSettings = new ApplicationSettings() {  CreateLogFile = true };
                }
            }
            else
            {
                ApplicationSettings = new ApplicationSettings() { CreateLogFile = true };

            }
        }

    }
}
