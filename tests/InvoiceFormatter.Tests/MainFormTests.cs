/*
 * Checks what MainForm shows at start (title, licence key and masked API key in the status bar)
 * and that its menu bar holds the two top menus, where the quit entry closes the window. Both
 * tests first write fresh settings with TestData.SaveSettings, because the form reads them when it
 * is constructed.
 */
using InvoiceFormatter.Forms;
using System;
using System.Windows.Forms;
using Xunit;

namespace InvoiceFormatter.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void StartShowsProductVersionBitsAndTheKeysOfTheSettings()
        {
            TestData.SaveSettings(settings =>
            {
                settings.LicenseKey = "LIC-4711";
                settings.ChatGptApiKeyDecrypted = "sk-abcdefghijkl";
            });

            using (var form = new MainForm())
            {
                // The title is compared without showing the form, so it is already set in the
                // constructor, and the bitness part follows the running process.
                Assert.Equal("InvoiceFormatter 1.0.0 - " + (Environment.Is64BitProcess ? "64 Bit" : "32 Bit"), form.Text);
                Assert.Equal("Lizenzschlüssel: LIC-4711", TestData.Get<ToolStripStatusLabel>(form, "toolStripStatusLabelLicenseKey").Text);
                // The 15-character key sk-abcdefghijkl keeps its first four and last four
                // characters, and the 7 characters between them become asterisks.
                Assert.Equal("API Schlüssel: sk-a*******ijkl", TestData.Get<ToolStripStatusLabel>(form, "toolStripStatusLabelChatGptApiKey").Text);
            }
        }

        [Fact]
        public void MenuBarHoldsDateiAndHelpAndBeendenClosesTheWindow()
        {
            TestData.SaveSettings();
            // Not wrapped in using, because the quit click must dispose it; IsDisposed then shows
            // the form was closed.
            var form = new MainForm();
            form.Show();

            MenuStrip menu = TestData.Get<MenuStrip>(form, "menuStripTop");
            // The & marks the access-key letter of each menu.
            Assert.Equal(new[] { "&Datei", "&?" }, new[] { menu.Items[0].Text, menu.Items[1].Text });

            TestData.Get<ToolStripMenuItem>(form, "quitToolStripMenuItem").PerformClick();
            Assert.True(form.IsDisposed);
        }
    }
}
