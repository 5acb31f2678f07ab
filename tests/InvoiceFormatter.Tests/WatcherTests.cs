/*
 * Checks how MainForm's folder watching and menus move files between the input, WORKING and OUTPUT
 * folders and their three lists. It covers files found before and after showing, dropped files,
 * menu moves, a newly chosen input folder, and how FileWatcherHelper reports a folder that is
 * gone. Most tests write a PDF, then pump the message loop until Names shows the expected rows.
 */
using InvoiceFormatter.Components;
using InvoiceFormatter.Enums;
using InvoiceFormatter.Forms;
using InvoiceFormatter.Helpers;
using InvoiceFormatter.Settings;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace InvoiceFormatter.Tests
{
    public class WatcherTests
    {
        private static string[] Names(MainForm form, string listView)
        {
            // Every row is cast to FileInfoListViewItem, so a row of any other type would throw
            // here.
            return TestData.Get<ListView>(form, listView).Items.Cast<FileInfoListViewItem>().Select(item => item.FileInfo.Name).ToArray();
        }

        [Fact]
        public void InputPdfIsListedAnEInvoiceGoesToOutputAndADeletedFileLeavesItsList()
        {
            string input = TestData.SaveSettings();
            TestData.WritePdf(Path.Combine(input, "scan.pdf"));
            using (var form = new MainForm())
            {
                // A file found before the form is shown is listed by the UI thread only.
                System.Threading.Thread.Sleep(2500);
                Assert.Empty(Names(form, "listViewInputFileInfos"));
                form.Show();
                Assert.True(TestData.PumpUntil(() => Names(form, "listViewInputFileInfos").SequenceEqual(new[] { "scan.pdf" })));

                TestData.WriteEInvoicePdf(Path.Combine(input, "zugferd.pdf"));
                // A PDF with embedded XML that arrives in the input folder goes to OUTPUT, both on
                // disk and in the output list, and not into the input list.
                Assert.True(TestData.PumpUntil(() => Names(form, "listViewOutputFileInfos").Contains("zugferd.pdf")));
                Assert.True(File.Exists(Path.Combine(input, "OUTPUT", "zugferd.pdf")));
                Assert.DoesNotContain("zugferd.pdf", Names(form, "listViewInputFileInfos"));

                File.Delete(Path.Combine(input, "scan.pdf"));
                Assert.True(TestData.PumpUntil(() => Names(form, "listViewInputFileInfos").Length == 0));
            }
        }

        [Fact]
        public void DroppedFilesTakeTheWatchersPath()
        {
            string input = TestData.SaveSettings();
            // A sibling of the input folder, so the dropped files come from outside every watched
            // folder.
            string elsewhere = Directory.CreateDirectory(Path.Combine(input + ".drop")).FullName;
            string[] files = { TestData.WritePdf(Path.Combine(elsewhere, "brief.pdf")), TestData.WriteEInvoicePdf(Path.Combine(elsewhere, "xrechnung.pdf")) };
            using (var form = new MainForm())
            {
                form.Show();
                var dragEventArgs = new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
                // The drop handler runs at once through reflection, and the lists are checked
                // without pumping.
                typeof(MainForm).GetMethod("ListViewFiles_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, dragEventArgs });

                // Only the plain PDF is listed in input; the PDF with embedded XML goes straight
                // to OUTPUT.
                Assert.Equal(new[] { "brief.pdf" }, Names(form, "listViewInputFileInfos"));
                Assert.True(File.Exists(Path.Combine(input, "OUTPUT", "xrechnung.pdf")));
            }
        }

        [Fact]
        public void MenusMoveSelectedFilesToWorkingAndOutput()
        {
            string input = TestData.SaveSettings();
            TestData.WritePdf(Path.Combine(input, "a.pdf"));
            TestData.WritePdf(Path.Combine(input, "b.pdf"));
            using (var form = new MainForm())
            {
                form.Show();
                ListView inputList = TestData.Get<ListView>(form, "listViewInputFileInfos");
                Assert.True(TestData.PumpUntil(() => inputList.Items.Count == 2));

                inputList.Items.Cast<ListViewItem>().First(item => item.SubItems[1].Text == "a.pdf").Selected = true;
                TestData.Get<ToolStripMenuItem>(form, "createInvoiceFileInputToolStripMenuItem").PerformClick();
                Assert.True(TestData.PumpUntil(() => Names(form, "listViewWorkingFileInfos").Contains("a.pdf")));
                var working = TestData.Get<ListView>(form, "listViewWorkingFileInfos").Items.Cast<FileInfoListViewItem>().Single();
                // Moving a file to WORKING by menu only queues it as Working_Waiting.
                Assert.Equal(InoviceStateEnum.Working_Waiting, working.State);

                inputList.Items.Cast<ListViewItem>().First(item => item.SubItems[1].Text == "b.pdf").Selected = true;
                TestData.Get<ToolStripMenuItem>(form, "moveToInputInvoiceDirectoryOutputToolStripMenuItem").PerformClick();
                working.Selected = true;
                // One file moves from input and one from WORKING; both must end up in the output
                // list.
                TestData.Get<ToolStripMenuItem>(form, "moveToWorkingInvoiceDirectoryOutput").PerformClick();

                Assert.True(TestData.PumpUntil(() => Names(form, "listViewOutputFileInfos").OrderBy(name => name).SequenceEqual(new[] { "a.pdf", "b.pdf" })));
                Assert.True(TestData.PumpUntil(() => Names(form, "listViewInputFileInfos").Length + Names(form, "listViewWorkingFileInfos").Length == 0));
                // The file also exists in the OUTPUT folder on disk.
                Assert.True(File.Exists(Path.Combine(SettingsManager.ApplicationSettings.InvoiceDirectoryOutput, "a.pdf")));
            }
        }

        [Fact]
        public void AChosenFolderIsWatchedListsItsFilesOnceAndIsSaved()
        {
            string old = TestData.SaveSettings();
            string chosen = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "InvoiceFormatterTests", Path.GetRandomFileName())).FullName;
            using (var form = new MainForm())
            {
                form.Show();
                TestData.Get<TextBox>(form, "textBoxInvoiceDirectoryInput").Text = chosen;
                var timer = new Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    // Any open form other than MainForm is taken to be the confirmation dialog.
                    // Setting DialogResult closes a modal form with OK.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open != form);
                    if (dialog == null) return;
                    timer.Stop();
                    dialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
                typeof(MainForm).GetMethod("toolStripButtonInvoiceDirectoryInput_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, System.EventArgs.Empty });
                timer.Dispose();

                // The new folder is in the settings before any save.
                Assert.Equal(chosen, SettingsManager.ApplicationSettings.InvoiceDirectoryInput);
                Assert.True(TestData.PumpUntil(() => Directory.Exists(Path.Combine(chosen, "WORKING")) && Directory.Exists(Path.Combine(chosen, "OUTPUT"))));
                TestData.WritePdf(Path.Combine(chosen, "neu.pdf"));
                // A file in the old folder must not be listed any more.
                TestData.WritePdf(Path.Combine(old, "alt.pdf"));
                Assert.True(TestData.PumpUntil(() => Names(form, "listViewInputFileInfos").Contains("neu.pdf")));
                // Waits 3 seconds whatever happens, so that a late event from the old folder or a
                // second listing of the new file has time to appear.
                TestData.PumpUntil(() => false, 3);
                // Exactly one row shows that the new file is listed once and the old folder is no
                // longer watched.
                Assert.Equal(new[] { "neu.pdf" }, Names(form, "listViewInputFileInfos"));

                TestData.Get<ToolStripButton>(form, "saveToolStripButton").PerformClick();
                // Reloading from the file shows that the save button wrote the chosen folder.
                SettingsManager.Load();
                Assert.Equal(chosen, SettingsManager.ApplicationSettings.InvoiceDirectoryInput);
            }
        }

        [Fact]
        public void AWatcherErrorOnAFolderThatIsGoneIsReportedAndEndsNoProcess()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "InvoiceFormatterTests", Path.GetRandomFileName())).FullName;
            using (var fileWatcherHelper = new FileWatcherHelper(folder))
            {
                string message = null;
                // The message text arrives as the event's sender.
                fileWatcherHelper.ProgressMessageInfo += (sender, e) => message = (string)sender;
                fileWatcherHelper.CreateFileSystemWatcher(false);
                // The watched folder is removed before the error handler runs, so the handler sees
                // a folder that is gone.
                Directory.Delete(folder);

                typeof(FileWatcherHelper).GetMethod("fileSystemWatcher_Error", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(fileWatcherHelper, new object[] { null, new ErrorEventArgs(new IOException("Netzwerkpfad nicht gefunden")) });

                // The message names the missing folder. Reaching this line at all shows the
                // handler did not end the test process.
                Assert.EndsWith(folder + " existiert nicht.", message);
            }
        }
    }
}
