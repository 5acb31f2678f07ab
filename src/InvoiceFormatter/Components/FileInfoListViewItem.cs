/*
 * Each instance is one list row for an imported invoice file. The constructor waits until the file
 * is unlocked, reads its bytes, reloads any earlier .txt, .json and .xml results from the working
 * directory, and flags whether the file already carries embedded XML. CreateInvoiceAsync runs
 * CreateInvoiceFile on a background task, which does the following in order: OCR, the AI request
 * parsed into KiInvoice, the checks of seller, recipient and invoice data, the ZUGFeRD XML, and
 * finally either embedding that XML into the PDF or moving the XML alone to the output directory.
 * Progress goes out through RaiseInfo with the message as sender, and through RaiseError and
 * RaiseCompleted with the item as sender. Recipients are looked up in, and saved to, the shared
 * application settings.
 */
using InvoiceFormatter.Entities;
using InvoiceFormatter.Enums;
using InvoiceFormatter.Helpers;
using InvoiceFormatter.RestApi;
using InvoiceFormatter.Settings;
using s2industries.ZUGFeRD;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace InvoiceFormatter.Components
{
    /// <summary>
    /// FileInfoListItem ist zuständig, das eine Datei verarbeitet wird.
    /// </summary>
    public class FileInfoListViewItem : ListViewItem
    {
        /// <summary>
        /// This token is passed only to Task.Factory.StartNew, which checks it before the delegate
        /// starts and not while CreateInvoiceFile runs.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// This is the unwrapped task of the latest run, so awaiting it waits for CreateInvoiceFile
        /// itself and not for the outer task that merely returns it.
        /// </summary>
        private Task createInvoiceTask;

        /// <summary>
        /// WriteLogMessage adds one line per message, each prefixed with the local time; the log is
        /// kept in memory for this item only.
        /// </summary>
        private StringBuilder StringBuilderLog { get; set; } = new StringBuilder();

        /// <summary>Gets or sets the PDF byte array.</summary>
        /// <value>The PDF byte array.</value>
        public byte[] PdfByteArray { get; set; }
        /// <summary>
        /// The stopwatch is reset only in the constructor, so several runs of CreateInvoiceAsync on
        /// one item add up their times.
        /// </summary>
        public Stopwatch Stopwatch = new Stopwatch();
        public FileInfo FileInfo { get; set; }
        /// <summary>
        /// It is set by CheckIfIsInvoice: true for a PDF with embedded XML or for any .xml file.
        /// </summary>
        public bool IsEInvoice { get; set; }

        public string InvoiceDirectoryInput { get; set; }

        /// <summary>
        /// It is either loaded from the .txt file in the working directory or produced by the OCR
        /// step in CreateInvoiceFile.
        /// </summary>
        public string OcrText { get; set; }

        /// <summary>
        /// This is the raw AI answer, written to the .json file and parsed into KiInvoice.
        /// </summary>
        public string JsonResponse { get; set; }

        public KiInvoice KiInvoice { get; set; }

        public InvoiceDescriptor InvoiceDescriptor { get; set; }

        /// <summary>
        /// The count is set only by the AI call, so it stays 0, or keeps an earlier run's value,
        /// when that step is skipped.
        /// </summary>
        public int TokenCount { get; set; } = 0;

        /// <summary>
        /// Each working name is the full original name plus a suffix, e.g. "a.pdf" gives
        /// "a.pdf.txt" in InvoiceDirectoryWorking; FileInfo must be set before any of these names
        /// is read.
        /// </summary>
        public string FileNameTxt { get => Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking, FileInfo.Name + ".txt"); }
        public string FileNameJson { get => Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking, FileInfo.Name + ".json"); }
        public string FileNameXml { get => Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking, FileInfo.Name + ".xml"); }
        /// <summary>
        /// In the PDF case, this is the file moved to the output directory after AddXmlToPdf.
        /// </summary>
        public string FileNameZugferd { get => Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking, FileInfo.Name + ".ZUGfERD"); }

        /// <summary>
        /// The sender is the message string, not this item, so handlers must read it as a string.
        /// </summary>
        public event EventHandler RaiseInfo;

        /// <summary>
        /// It is raised with this item as sender on every early stop and on an exception; the
        /// reason is sent through RaiseInfo just before it.
        /// </summary>
        public event EventHandler RaiseError;

        /// <summary>
        /// It is raised before the output file is moved, so a failing move leads to RaiseError
        /// after RaiseCompleted has already been sent.
        /// </summary>
        public event EventHandler RaiseCompleted;

        /// <summary>
        /// New items start as Imported. MainForm sets the state of the list an item is shown in.
        /// </summary>
        private InoviceStateEnum state = InoviceStateEnum.Imported;

        /// <summary>Die Verarbeitungsphasen</summary>
        public InoviceStateEnum State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                // Only the row colour depends on the value; no transition is checked, so any state
                // can be set at any time.
                switch (state)
                {
                    case InoviceStateEnum.Imported:
                        BackColor = System.Drawing.Color.LightBlue;
                        break;

                    case InoviceStateEnum.Working_Waiting:
                        BackColor = System.Drawing.Color.LightSkyBlue;
                        break;

                    case InoviceStateEnum.Working_Running:
                    // Retry shares the running colour, although CreateInvoiceAsync advances only
                    // Working_Waiting to Running.
                    case InoviceStateEnum.Working_Retry:
                        BackColor = System.Drawing.Color.LightYellow;
                        break;

                    case InoviceStateEnum.Working_Error:
                        BackColor = System.Drawing.Color.LightCoral;
                        break;

                    case InoviceStateEnum.Working_Finished:
                        BackColor = System.Drawing.Color.LightGreen;
                        break;

                    case InoviceStateEnum.Exported:
                        BackColor = System.Drawing.Color.Green;
                        break;
                }
            }
        }

        /// <summary>
        /// The base call sets Text to the file name, which is then overwritten. The constructor
        /// blocks its thread, polling once a second with no limit until the file can be opened.
        /// </summary>
        public FileInfoListViewItem(FileInfo fileInfo, string invoiceDirectoryInput) : base(fileInfo.Name)
        {
            FileInfo = fileInfo;
            InvoiceDirectoryInput = invoiceDirectoryInput;
            // Sub-item 1 holds the file name, sub-item 2 the e-invoice flag written by
            // CheckIfIsInvoice and sub-item 4 the token count written by CreateInvoiceAsync.
            Text = "...";
            SubItems.Add(fileInfo.Name);
            SubItems.Add("...");
            SubItems.Add("");
            SubItems.Add("");

            // Datei so lange prüfen bis sie nicht mehr gesperrt ist
            while (FileHelper.IsFileLocked(fileInfo))
            {
                // This sleeps whichever thread creates the item.
                Thread.Sleep(new TimeSpan(0, 0, 1));
            }

            // OCR, the embedded-XML check and XML extraction all use this copy, so later changes
            // to the file on disk are not seen.
            PdfByteArray = File.ReadAllBytes(fileInfo.FullName);

            WriteLogMessage("Datei: '" + fileInfo.FullName + "' wurde hinzugefügt.");

            Stopwatch.Reset();
            // Earlier results are loaded, so InvoiceForm and a retry that skips OCR and AI can use
            // them.
            LoadFromWorkingDiretory();
            CheckIfIsInvoice();
        }

        /// <summary>
        /// Each result is loaded only if its file exists. KiInvoice.FromText can return null, as
        /// CreateInvoiceFile checks, so KiInvoice may be null even when the .json is present.
        /// </summary>
        private void LoadFromWorkingDiretory()
        {
            if (File.Exists(FileNameTxt))
            {
                OcrText = File.ReadAllText(FileNameTxt);
            }
            if (File.Exists(FileNameJson))
            {
                JsonResponse = File.ReadAllText(FileNameJson);
                KiInvoice = KiInvoice.FromText(JsonResponse);
            }
            if (File.Exists(FileNameXml))
            {
                InvoiceDescriptor = InvoiceDescriptor.Load(FileNameXml);
            }
        }

        private void WriteLogMessage(string log)
        {
            StringBuilderLog.AppendLine($"{DateTime.Now} {log}");
        }

        /// <summary>
        /// The extension is compared in lower case, so ".PDF" also counts. Any other extension
        /// leaves IsEInvoice unchanged.
        /// </summary>
        public void CheckIfIsInvoice()
        {
            // It's a PDF file

            if (FileInfo.Extension.ToLower() == ".pdf")
            {
                IsEInvoice = PdfHelper.ContainsXmlInPdf(PdfByteArray);
            }
            // it's an XML file
            else if (FileInfo.Extension.ToLower() == ".xml")
            {
                IsEInvoice = true;

            }
            this.SubItems[2].Text = IsEInvoice == false ? "" : "JA";

            // The negative message has no file name and begins with " ist keine".
            string info = IsEInvoice ? FileInfo.FullName + " ist eine eRechnung" : " ist keine eRechnung";
            WriteLogMessage(info);
            RaiseInfo?.Invoke(info, EventArgs.Empty);
        }

        /// <summary>
        /// Only Working_Waiting, the state of every item in the Working list, is advanced to
        /// Running and gets OCR and AI. In any other state, such as a retry, CreateInvoiceFile skips
        /// them and works from the KiInvoice that is already loaded.
        /// </summary>
        public async Task CreateInvoiceAsync()
        {
            if (State == InoviceStateEnum.Working_Waiting)
            {
                State = InoviceStateEnum.Working_Running;
            }

            // StartNew with an async lambda returns a Task<Task>; Unwrap makes the awaited task
            // finish only when CreateInvoiceFile finishes. The work runs on the thread pool, so
            // events and the message box are raised off the calling thread.
            createInvoiceTask = Task.Factory.StartNew(async () =>
            {
                try
                {
                    Stopwatch.Start();
                    await CreateInvoiceFile();
                    Stopwatch.Stop();
                }
                catch (Exception e)
                {
                    // The exception is shown and then dropped, so the awaited task completes
                    // normally and the token count below is still written.
                    System.Windows.Forms.MessageBox.Show(e.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }, cancellationTokenSource.Token).Unwrap();

            await createInvoiceTask;

            // This line runs after every run, including early returns and errors.
            this.SubItems[4].Text = string.Format("{0}", TokenCount);
        }

        private async Task CreateInvoiceFile()
        {
            try
            {
                string info = "";
                // Sonst ordentlich verarbeiten
                if (State == InoviceStateEnum.Working_Running)
                {
                    // OCR is run on the in-memory bytes; the path is passed alongside them.
                    OcrText = PdfHelper.ExtractTextFromPdf(PdfByteArray, FileInfo.FullName);
                    info = FileInfo.FullName + " OCR Texterkennung durchgeführt";
                    WriteLogMessage(info);
                    RaiseInfo?.Invoke(info, EventArgs.Empty);
                    // The text is saved before the API key check, so it is kept even when the AI
                    // step cannot run.
                    File.WriteAllText(FileNameTxt, OcrText);
                    info = FileInfo.FullName + " txt Datei erstellt: " + FileNameTxt;
                    WriteLogMessage(info);
                    RaiseInfo?.Invoke(info, EventArgs.Empty);

                    // A missing key only raises RaiseError; State is not changed here, so the
                    // listener decides what follows.
                    if (string.IsNullOrEmpty(SettingsManager.ApplicationSettings.ChatGptApiKeyDecrypted))
                    {
                        info = FileInfo.FullName + " Kein API Schlüssel gefunden";
                        WriteLogMessage(info);
                        RaiseInfo?.Invoke(info, EventArgs.Empty);
                        RaiseError?.Invoke(this, EventArgs.Empty);
                        return;
                    }

                    ChatGptAssistantClient chatGptAssistantClient = new ChatGptAssistantClient(SettingsManager.ApplicationSettings.ChatGptApiKeyDecrypted);
                    (JsonResponse, TokenCount) = await chatGptAssistantClient.GetResponseFromGptFromAssistantAsync(OcrText);

                    info = $"{FileInfo.FullName} KI verwendete Token: {TokenCount}";
                    WriteLogMessage(info);
                    RaiseInfo?.Invoke(info, EventArgs.Empty);


                    // The raw answer is saved before parsing, so an answer that cannot be parsed
                    // is still on disk for inspection.
                    File.WriteAllText(FileNameJson, JsonResponse);
                    info = FileInfo.FullName + " json Datei erstellt: " + FileNameJson;
                    WriteLogMessage(info);
                    RaiseInfo?.Invoke(info, EventArgs.Empty);
                    KiInvoice = KiInvoice.FromText(JsonResponse);
                    if (KiInvoice == null)
                    {
                        info = FileInfo.FullName + " Rechnungsdaten sind unvollständig";
                        WriteLogMessage(info);
                        RaiseInfo?.Invoke(info, EventArgs.Empty);
                        RaiseError?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                    KiInvoice.CompareAndSetLocalSellerWithDefault();
                    KiInvoice.CompareAndSetLocalInvoiceSettingWithDefault();                    
                    // If a stored recipient matches on five fields, it replaces the AI recipient,
                    // so that stored entry's Rechnungsart and SaveAsProfile decide the output.
                    KiInvoice.Rechnungsempfaenger = GetRecipientFromList(KiInvoice?.Rechnungsempfaenger);
                }

                // When the AI step was skipped, these checks run on whatever KiInvoice already
                // holds, such as the one loaded from the .json. The checks go seller, then
                // recipient, then invoice data, and only the first failure is reported.
                if (KiInvoice.IsRechnungsstellerWellConfigured() == false)
                {
                    info = FileInfo.FullName + " Rechnungssteller ist unvollständig";
                    WriteLogMessage(info);
                    RaiseInfo?.Invoke(info, EventArgs.Empty);
                    RaiseError?.Invoke(this, EventArgs.Empty);
                    return;
                }
                else if (KiInvoice.IsRechnungsempfaengerWellConfigured() == false)
                {
                    info = FileInfo.FullName + " Rechnungsempfänger ist unvollständig";
                    WriteLogMessage(info);
                    RaiseInfo?.Invoke(info, EventArgs.Empty);
                    RaiseError?.Invoke(this, EventArgs.Empty);
                    return;
                }
                else if (KiInvoice.IsRechnungsinformationenWellConfigured() == false)
                {
                    info = FileInfo.FullName + " Rechnungsinformationen sind unvollständig";
                    WriteLogMessage(info);
                    RaiseInfo?.Invoke(info, EventArgs.Empty);
                    RaiseError?.Invoke(this, EventArgs.Empty);
                    return;
                }
                else
                {
                    // Erstellung
                    using (InvoiceHelper invoice = new InvoiceHelper())
                    {
                        invoice.FromGptJson(KiInvoice);
                        // The XML is always written as ZUGFeRD 2.3, with the profile taken from
                        // the recipient.
                        invoice.EInvoice.Save(FileNameXml, ZUGFeRDVersion.Version23, KiInvoice.Rechnungsempfaenger.SaveAsProfile);
                        InvoiceDescriptor = invoice.EInvoice;
                        info = FileInfo.FullName + " xml Datei erstellt: " + FileNameXml;
                        WriteLogMessage(info);
                        RaiseInfo?.Invoke(info, EventArgs.Empty);
                    }
                    // The recipient is stored only after the XML file has been written.
                    SaveRecipientToList(KiInvoice.Rechnungsempfaenger);
                }

                // Dateien in den Ausgangsordner verschieben
                string destinationPathMoved = Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking, FileInfo.Name ?? "");
                // an PDF anhängen
                switch (KiInvoice.Rechnungsempfaenger.Rechnungsart)
                {
                    case RechnungsartEnum.PDF:
                        // Here destinationPathMoved is still the working-directory path carrying
                        // the input file's own name.
                        PdfHelper.AddXmlToPdf(destinationPathMoved, FileNameZugferd, FileNameXml);
                        info = FileInfo.FullName + " ZUGFeRD Date erstellt: " + destinationPathMoved;
                        WriteLogMessage(info);
                        RaiseInfo?.Invoke(info, EventArgs.Empty);
                        RaiseCompleted?.Invoke(this, EventArgs.Empty);

                        // That working copy is deleted once it is unlocked. The ZUGFeRD file then
                        // goes to the output directory under the original name, and File.Move
                        // throws if a file of that name is already there.
                        if (File.Exists(destinationPathMoved))
                        {
                            while (FileHelper.IsFileLocked(new FileInfo(destinationPathMoved)))
                            {
                                Thread.Sleep(new TimeSpan(0, 0, 1));
                            }
                            File.Delete(destinationPathMoved);
                        }
                        destinationPathMoved = Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryOutput, FileInfo.Name ?? "");
                        File.Move(FileNameZugferd, destinationPathMoved);
                        break;

                    case RechnungsartEnum.XRechnung:
                        RaiseCompleted?.Invoke(this, EventArgs.Empty);
                        // The output is the input name with .xml, e.g. "a.pdf" becomes "a.xml",
                        // while the working file is "a.pdf.xml".
                        destinationPathMoved = Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryOutput, Path.ChangeExtension(FileInfo.Name, ".xml") ?? "");
                        File.Move(FileNameXml, destinationPathMoved);
                        break;
                }
                info = FileInfo.FullName + " Datei verschoben in: " + destinationPathMoved;
                WriteLogMessage(info);
                RaiseInfo?.Invoke(info, EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Rethrowing lets CreateInvoiceAsync show the message.
                RaiseError?.Invoke(this, EventArgs.Empty);
                Console.WriteLine(e);
                // A bare throw keeps the original stack trace for the catch in CreateInvoiceAsync.
                throw;
            }
        }

        /// <summary>
        /// A stored entry that matches on Firmenname, Kontaktperson, Strasse, Postleitzahl and
        /// Email is replaced by the given object, and all settings are saved on every call.
        /// </summary>
        private void SaveRecipientToList(Rechnungsempfaenger recipient)
        {
            if (SettingsManager.ApplicationSettings.Recipients == null)
                SettingsManager.ApplicationSettings.Recipients = new System.Collections.Generic.List<Rechnungsempfaenger>();
            
            if (SettingsManager.ApplicationSettings.Recipients.Find(r =>
                r.Firmenname == recipient.Firmenname &&
                r.Kontaktperson == recipient.Kontaktperson &&
                r.Strasse == recipient.Strasse &&
                r.Postleitzahl == recipient.Postleitzahl &&
                r.Email == recipient.Email) is Rechnungsempfaenger stored)
            {
                // Removing and then adding moves the entry to the end of the list instead of
                // updating it in place.
                SettingsManager.ApplicationSettings.Recipients.Remove(stored);
            }

            SettingsManager.ApplicationSettings.Recipients.Add(recipient);
            SettingsManager.Save();
        }

        /// <summary>
        /// The lookup uses the same five-field match as SaveRecipientToList and returns the given
        /// recipient whenever no usable stored entry exists.
        /// </summary>
        private Rechnungsempfaenger GetRecipientFromList(Rechnungsempfaenger recipient)
        {
            if (recipient == null)
                return null;

            // With no stored list, an empty list is created and the input is returned unchanged.
            if (SettingsManager.ApplicationSettings.Recipients == null)
            {
                SettingsManager.ApplicationSettings.Recipients = new System.Collections.Generic.List<Rechnungsempfaenger>();

                return recipient;
            }
            else
            {
                Rechnungsempfaenger recipientFound = SettingsManager.ApplicationSettings.Recipients.Find(r =>
                   r.Firmenname == recipient.Firmenname &&
                   r.Kontaktperson == recipient.Kontaktperson &&
                   r.Strasse == recipient.Strasse &&
                   r.Postleitzahl == recipient.Postleitzahl &&
                   r.Email == recipient.Email);
                
                if(recipientFound == null)
                    return recipient;

                // A match with both Firmenname and Email empty is not used, e.g. a stored entry
                // and AI data that are both blank in all five fields.
                if(string.IsNullOrEmpty(recipientFound.Firmenname) && string.IsNullOrEmpty(recipientFound.Email))
                    return recipient;

                return recipientFound;
            }
        }

        /// <summary>
        /// This moves the original input file, not the working or output files; File.Move throws if
        /// the target already exists.
        /// </summary>
        public void MoveToDestination(string destinationPath)
        {
            string destinationPathMoved = Path.Combine(destinationPath, FileInfo.Name ?? "");
            File.Move(FileInfo.FullName, destinationPathMoved);
        }

        /// <summary>
        /// Only PDFs are handled; for any other extension InvoiceDescriptor is left as it is.
        /// </summary>
        public void ExtractXmlFromPdf()
        {
            if (FileInfo.Extension.ToLower() != ".pdf")
                return;

            byte[] xmlByteArray = PdfHelper.ExtractXmlFromPdf(PdfByteArray);


            // The XML is parsed from the in-memory PDF bytes, not from the file on disk.
            this.InvoiceDescriptor = InvoiceDescriptor.Load(new MemoryStream(xmlByteArray));
        }

    }
}
