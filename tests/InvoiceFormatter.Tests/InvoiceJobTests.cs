/*
 * Drives the invoice job end to end against the local endpoint that TestData.OpenAiEndpoint
 * starts. It covers the assistant client on its own, MainForm runs started from the Working menu
 * or by auto-start, a FileInfoListViewItem run without any form, a failed run retried from its
 * dialog, and runs with no key or with an endpoint that does not answer. Each test writes fresh
 * settings through SaveJobSettings and puts a PDF into the Working or input folder. It then pumps
 * the message loop with TestData.PumpUntil until the row's State and the OUTPUT folder show the
 * outcome. Dialogs opened by double-click handlers are reached through DoubleClick.
 */
using InvoiceFormatter.Components;
using InvoiceFormatter.Entities;
using InvoiceFormatter.Enums;
using InvoiceFormatter.Forms;
using InvoiceFormatter.Helpers;
using InvoiceFormatter.RestApi;
using InvoiceFormatter.Settings;
using s2industries.ZUGFeRD;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace InvoiceFormatter.Tests
{
    public class InvoiceJobTests
    {
        /// <summary>
        /// Points the settings at the local endpoint and sets a decrypted key. The caller's
        /// configure runs last, so it can override both; the no-key test sets ChatGptApiKey to null
        /// this way. Returns the input folder from TestData.SaveSettings.
        /// </summary>
        private static string SaveJobSettings(Action<ApplicationSettings> configure = null)
        {
            return TestData.SaveSettings(settings =>
            {
                settings.ChatGptEndpoint = TestData.OpenAiEndpoint;
                settings.ChatGptApiKeyDecrypted = "sk-test-00000000";
                configure?.Invoke(settings);
            });
        }

        /// <summary>Lists the PDF in the Working list of the form and clicks "Überprüfe und Erstelle eRechnung".</summary>
        private static FileInfoListViewItem CreateInvoiceFromWorkingMenu(MainForm form)
        {
            // Waits up to the default 30 seconds for exactly one row, selects it and clicks the
            // menu entry. The row is returned so the caller can poll its State.
            ListView working = TestData.Get<ListView>(form, "listViewWorkingFileInfos");
            Assert.True(TestData.PumpUntil(() => working.Items.Count == 1));
            var item = (FileInfoListViewItem)working.Items[0];
            item.Selected = true;
            TestData.Get<ToolStripMenuItem>(form, "createInvoiceFileWorkingToolStripMenuItem").PerformClick();
            return item;
        }

        /// <summary>Double-clicks the selected row of a list; the dialog that opens is handed to the action.</summary>
        private static void DoubleClick(MainForm form, string handler, Action<InvoiceForm> onDialog)
        {
            // A WinForms timer ticks on the UI thread. If the handler shows its dialog modally,
            // the timer still ticks inside that dialog's message loop and can reach it while
            // Invoke below is blocked.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                InvoiceForm dialog = Application.OpenForms.OfType<InvoiceForm>().FirstOrDefault();
                // Before the dialog exists, ticks do nothing. Once it is found, the timer stops so
                // that onDialog runs only once.
                if (dialog == null) return;
                timer.Stop();
                onDialog(dialog);
            };
            timer.Start();
            // Invoke returns only after the handler does, so by the next line any modal dialog is
            // closed and the timer can be disposed.
            typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
            timer.Dispose();
        }

        [Fact]
        public async Task AssistantClientReturnsTheStandInsJsonAndATokenCountWithoutBlockingItsCaller()
        {
            SaveJobSettings();
            var client = new ChatGptAssistantClient("sk-test-00000000");

            (string json, int tokenCount) = await client.GetResponseFromGptFromAssistantAsync(TestData.InvoiceText);

            // The reply is parsed with KiInvoice.FromText, the same parser the job uses, so the
            // number read here is the one an invoice would carry.
            Assert.Equal("RE-2026-17", KiInvoice.FromText(json).Rechnungsinformationen.Rechnungsnummer);
            Assert.True(tokenCount > 0);

            // The run is polled once a second; the caller gets the task back before the first poll.
            var stopwatch = Stopwatch.StartNew();
            // Not awaited yet. If the client waited for its one-second poll before returning the
            // task, the 900 ms limit below would fail.
            Task<(string json, int tokenCount)> pending = client.GetResponseFromGptFromAssistantAsync(TestData.InvoiceText);
            Assert.True(stopwatch.ElapsedMilliseconds < 900, stopwatch.ElapsedMilliseconds + " ms");
            // The same text gives the same JSON, so the second call is compared with the first.
            Assert.Equal(json, (await pending).json);
        }

        [Fact]
        public void WorkingMenuCreatesAZugferdPdfAndTheOutputDialogShowsItsXmlAndQrCode()
        {
            string input = SaveJobSettings();
            // The PDF is written straight into the Working folder, so it is listed there and not
            // in the input list.
            TestData.WritePdf(Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking, "rechnung.pdf"), TestData.InvoiceText);
            using (var form = new MainForm())
            {
                form.Show();
                FileInfoListViewItem item = CreateInvoiceFromWorkingMenu(form);

                string output = Path.Combine(input, "OUTPUT", "rechnung.pdf");
                // Both conditions are needed: Working_Finished alone can be true before the output
                // file exists on disk.
                Assert.True(TestData.PumpUntil(() => item.State == InoviceStateEnum.Working_Finished && File.Exists(output)));
                Assert.Contains("<ram:ID>RE-2026-17</ram:ID>", Encoding.UTF8.GetString(PdfHelper.ExtractXmlFromPdf(File.ReadAllBytes(output))));

                ListView outputList = TestData.Get<ListView>(form, "listViewOutputFileInfos");
                Assert.True(TestData.PumpUntil(() => outputList.Items.Count == 1));
                outputList.Items[0].Selected = true;
                // The dialog values are copied into locals and checked after DoubleClick returns,
                // which keeps the assertions out of the timer callback.
                string shown = null;
                Image qrCode = null;
                DoubleClick(form, "listViewOutputFileInfos_DoubleClick", dialog =>
                {
                    shown = TestData.Get<TextBox>(dialog, "textBoxInvoiceDescriptor").Text;
                    qrCode = TestData.Get<PictureBox>(dialog, "pictureBoxQrCode").Image;
                    dialog.Close();
                });
                Assert.Contains("Rechnungsnummer: RE-2026-17", shown);
                // The German amount 1.329,39 from the text appears in the dialog as 1329.39. It
                // matches net 1.117,13 plus tax 212,26, and the net matches the positions: 10 ×
                // 100,00 = 1.000,00 plus 2,5 × 46,85 = 117,125, rounded to 117,13.
                Assert.Contains("Gesamtbetrag: 1329.39", shown);
                Assert.NotNull(qrCode);
            }
        }

        [Fact]
        public void WithAutoStartAPdfCopiedIntoWorkingEndsInOutputAndAnInputFileStartsNoRun()
        {
            string input = SaveJobSettings(settings => settings.AutoStartInvoiceCreation = true);
            TestData.WritePdf(Path.Combine(input, "eingang.pdf"), TestData.InvoiceText);
            // Written as a sibling of the input folder, outside every watched folder, so that only
            // the copy below arrives in WORKING as a new file.
            string copied = TestData.WritePdf(input + ".pdf", TestData.InvoiceText);
            using (var form = new MainForm())
            {
                form.Show();
                ListView inputList = TestData.Get<ListView>(form, "listViewInputFileInfos");
                ListView working = TestData.Get<ListView>(form, "listViewWorkingFileInfos");
                // The input file must be listed before the copy, so that its row can be checked
                // afterwards for a run that must not happen.
                Assert.True(TestData.PumpUntil(() => inputList.Items.Count == 1));

                File.Copy(copied, Path.Combine(input, "WORKING", "auto.pdf"));
                Assert.True(TestData.PumpUntil(() => working.Items.Count == 1));
                var item = (FileInfoListViewItem)working.Items[0];

                string output = Path.Combine(input, "OUTPUT", "auto.pdf");
                Assert.True(TestData.PumpUntil(() => item.State == InoviceStateEnum.Working_Finished && File.Exists(output)));
                // LightGreen is the row colour expected for a finished run.
                Assert.Equal(Color.LightGreen, item.BackColor);
                Assert.Contains("<ram:ID>RE-2026-17</ram:ID>", Encoding.UTF8.GetString(PdfHelper.ExtractXmlFromPdf(File.ReadAllBytes(output))));
                // Column 4 holds the token count. It stays empty for the input row, which shows
                // auto-start ran only for the file in WORKING.
                Assert.Equal("", inputList.Items[0].SubItems[4].Text);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), open => open.GetType().Name == "MessageBoxForm");
            }
        }

        [Fact]
        public async Task AStoredXRechnungRecipientGetsTheXmlWithItsLeitwegIdInOutputAndTheRowKeepsTheTokenCount()
        {
            string input = SaveJobSettings(settings => settings.Recipients.Add(new Rechnungsempfaenger
            {
                Firmenname = "Kunde AG", Strasse = "Marktplatz", Postleitzahl = "10115", Ort = "Berlin",
                Rechnungsart = RechnungsartEnum.XRechnung, Uebertragungsart = UebertragungsartEnum.B2G_LeitwegID_mit_Praefix,
                LeitwegId = "991-12345-67", SaveAsProfile = Profile.XRechnung,
            }));
            // The upper-case extension checks that rechnung.PDF still yields rechnung.xml in
            // OUTPUT.
            string pdf = TestData.WritePdf(Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking, "rechnung.PDF"), TestData.InvoiceText);
            // Built without a form and set to Working_Waiting by hand, so CreateInvoiceAsync is
            // driven directly.
            var item = new FileInfoListViewItem(new FileInfo(pdf), input) { State = InoviceStateEnum.Working_Waiting };
            bool completed = false;
            // Counts as completed only when the event comes from this row.
            item.RaiseCompleted += (sender, e) => completed = sender == item;

            await item.CreateInvoiceAsync();

            Assert.True(completed);
            Assert.True(item.TokenCount > 0);
            Assert.Equal(item.TokenCount.ToString(), item.SubItems[4].Text);
            string xml = File.ReadAllText(Path.Combine(input, "OUTPUT", "rechnung.xml"));
            Assert.Contains("urn:xeinkauf.de:kosit:xrechnung", xml);
            Assert.Contains("<ram:BuyerReference>991-12345-67</ram:BuyerReference>", xml);
            Assert.Contains("RE-2026-17", xml);
            // The source PDF is still in place after the XML is written.
            Assert.True(File.Exists(pdf));
        }

        [Fact]
        public void MissingSellerDataTurnsTheRowRedAndARetryWithTheCorrectedDataCreatesTheInvoice()
        {
            string input = SaveJobSettings();
            // IndexOf finds the first occurrence of the recipient heading, so everything before it
            // (the whole seller block) is cut off.
            string withoutSeller = TestData.InvoiceText.Substring(TestData.InvoiceText.IndexOf("Rechnungsempfaenger"));
            TestData.WritePdf(Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking, "korrektur.pdf"), withoutSeller);
            using (var form = new MainForm())
            {
                form.Show();
                FileInfoListViewItem item = CreateInvoiceFromWorkingMenu(form);
                Assert.True(TestData.PumpUntil(() => item.State == InoviceStateEnum.Working_Error));
                // A failed run leaves neither the XML nor any file in OUTPUT.
                Assert.False(File.Exists(item.FileNameXml));
                Assert.Empty(Directory.GetFiles(Path.Combine(input, "OUTPUT")));

                // Only the seller part of the invoice data is repaired, taken from the JSON
                // sample. The retry button then reuses the item's KiInvoice.
                item.KiInvoice.Rechnungssteller = KiInvoice.FromText(TestData.InvoiceJson).Rechnungssteller;
                DoubleClick(form, "listViewWorkingFileInfos_DoubleClick", dialog => TestData.Get<Button>(dialog, "buttonRetry").PerformClick());

                string output = Path.Combine(input, "OUTPUT", "korrektur.pdf");
                Assert.True(TestData.PumpUntil(() => item.State == InoviceStateEnum.Working_Finished && File.Exists(output)));
                // The seller name now in the embedded XML comes from the repaired data, since the
                // PDF text still has no seller.
                Assert.Contains("Muster GmbH", Encoding.UTF8.GetString(PdfHelper.ExtractXmlFromPdf(File.ReadAllBytes(output))));
            }
        }

        [Fact]
        public void ARunWithoutApiKeyEndsRedAndOneThatThrowsTurnsTheRowRedAndShowsTheMessage()
        {
            SaveJobSettings(settings => settings.ChatGptApiKey = null);
            TestData.WritePdf(Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryWorking, "ohne-schluessel.pdf"), TestData.InvoiceText);
            using (var form = new MainForm())
            {
                form.Show();
                FileInfoListViewItem item = CreateInvoiceFromWorkingMenu(form);
                // Without a key the run ends in Working_Error with a token count of "0". No
                // message box opens and no JSON file is written.
                Assert.True(TestData.PumpUntil(() => item.State == InoviceStateEnum.Working_Error && item.SubItems[4].Text == "0"));
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), open => open.GetType().Name == "MessageBoxForm");
                Assert.False(File.Exists(item.FileNameJson));

                // No service answers on this port, so the assistant call throws.
                SettingsManager.ApplicationSettings.ChatGptApiKeyDecrypted = "sk-test-00000000";
                SettingsManager.ApplicationSettings.ChatGptEndpoint = "http://127.0.0.1:1/v1";
                // The state is reset before the second click. The row is still selected from
                // CreateInvoiceFromWorkingMenu.
                item.State = InoviceStateEnum.Working_Waiting;
                TestData.Get<ToolStripMenuItem>(form, "createInvoiceFileWorkingToolStripMenuItem").PerformClick();
                Form messageBox = null;
                // The assignment inside the lambda keeps the box that was found. It is matched by
                // type name.
                Assert.True(TestData.PumpUntil(() => (messageBox = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.GetType().Name == "MessageBoxForm")) != null));
                // Invoke runs Close on the thread that owns the box's handle.
                messageBox.Invoke((MethodInvoker)messageBox.Close);
                // The row must reach Working_Error again once the message box is closed.
                Assert.True(TestData.PumpUntil(() => item.State == InoviceStateEnum.Working_Error));
            }
        }
    }
}
