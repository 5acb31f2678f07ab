/*
 * Wraps one English Tesseract engine in LSTM mode for reading text from image files, shared
 * through a lazily created static instance. The constructor looks for a tessdata folder first at a
 * fixed install path and then beside the running assembly; without one, no engine is made and
 * GetTextFromImage returns an empty string.
 */
using System;
using System.IO;
using System.Reflection;
using Tesseract;

namespace InvoiceFormatter.Helpers
{
    internal class OcrTesseract : IDisposable 
    {
        private static OcrTesseract ocrTesseractStatic;  // Instanz muss statisch sein, ansonsten wird beim ändern der Language der Prozess eingefroren.
        public static OcrTesseract OcrTesseractStatic
        {
            get
            {
                // Created on first access; later reads return the same instance.
                if (ocrTesseractStatic == null)
                {
                    ocrTesseractStatic = new OcrTesseract();
                }
                return ocrTesseractStatic;
            }
        }

        private string Tessdata { get;  }

        private TesseractEngine Engine { get; }
   
        public OcrTesseract()
        {
            Tessdata = Path.Combine(@"C:\Program Files (x86)\Northwind Software\Paper Vault\PaperVault\", "tessdata");
            if (!Directory.Exists(Tessdata))
            {
                Tessdata = Path.Combine((new FileInfo(Assembly.GetExecutingAssembly().Location)).DirectoryName, "tessdata");
            }
            if (Directory.Exists(Tessdata))
            {
                Engine = new TesseractEngine(Tessdata, "eng", EngineMode.LstmOnly);
            }
        }

        internal string GetTextFromImage(string fileName)
        {
            string contents = string.Empty;

            // Guards against the null Engine: the engine exists only when this folder was found in
            // the constructor.
            if (!Directory.Exists(Tessdata)) return contents;
        
            Pix img = null;
            Page page = null;
            try
            {
                img = Pix.LoadFromFile(fileName);
                page = Engine.Process(img, PageSegMode.Auto);
                // contents is set only after GetText, so any load or recognition error yields an
                // empty string.
                contents = page.GetText();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                // Page and image are freed on every path, whether recognition succeeded or not.
                img?.Dispose();
                img = null;

                page?.Dispose();
                page = null;

            }

            return contents;
        }

        public void Dispose()
        {
            Engine?.Dispose();
        }
    }


}
