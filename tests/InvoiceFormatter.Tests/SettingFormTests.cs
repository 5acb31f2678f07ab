/*
 * Checks that SettingForm saves the API key only in encrypted form and reads it back decrypted. It
 * also checks that closing without saving drops edits, that saving neither needs nor creates the
 * input folder, and that an invalid licence key is reported by the form and by LicenseHelper. The
 * form edits SettingsManager.ApplicationSettings directly here, so each test reloads with
 * SettingsManager.Load to see what was actually written.
 */
using DatevBelegFormatter.Helpers;
using InvoiceFormatter.Forms;
using InvoiceFormatter.Settings;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace InvoiceFormatter.Tests
{
    public class SettingFormTests
    {
        [Fact]
        public void SaveButtonStoresTheApiKeyEncryptedAndItReadsBackDecrypted()
        {
            TestData.SaveSettings();
            using (var form = new SettingForm())
            {
                form.Show();
                // The key is set on the shared settings object while the form is open; the save
                // click then writes it.
                SettingsManager.ApplicationSettings.ChatGptApiKeyDecrypted = "sk-geheim-0815-4711";
                TestData.Get<Button>(form, "buttonSave").PerformClick();
            }

            // The plain key must not appear anywhere in the file the settings were written to.
            Assert.DoesNotContain("sk-geheim-0815-4711", File.ReadAllText(SettingsManager.FullFileName));
            SettingsManager.Load();
            Assert.Equal("sk-geheim-0815-4711", SettingsManager.ApplicationSettings.ChatGptApiKeyDecrypted);
        }

        [Fact]
        public void ClosingWithoutSavingDropsTheEditsAndASaveNeitherNeedsNorMakesTheInputFolder()
        {
            // The input folder is null, so saving must work without one.
            TestData.SaveSettings(settings => settings.InvoiceDirectoryInput = null);
            using (var form = new SettingForm())
            {
                form.Show();
                SettingsManager.ApplicationSettings.LicenseKey = "LIC-VERWORFEN";
                form.Close();
            }
            // Closing without saving puts the settings back, so the licence key edited above is
            // null again.
            Assert.Null(SettingsManager.ApplicationSettings.LicenseKey);

            using (var form = new SettingForm())
            {
                form.Show();
                SettingsManager.ApplicationSettings.LicenseKey = "LIC-GESPEICHERT";
                TestData.Get<Button>(form, "buttonSave").PerformClick();
            }
            SettingsManager.Load();
            Assert.Equal("LIC-GESPEICHERT", SettingsManager.ApplicationSettings.LicenseKey);

            string missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // A random path that was never created. Saving must not create it.
            SettingsManager.ApplicationSettings.InvoiceDirectoryInput = missing;
            using (var form = new SettingForm())
            {
                form.Show();
                TestData.Get<Button>(form, "buttonSave").PerformClick();
            }
            Assert.False(Directory.Exists(missing));
        }

        [Fact]
        public void TheLicenceKeyIsReportedInvalid()
        {
            TestData.SaveSettings(settings => settings.LicenseKey = "ABCD-EFGH-IJKL");
            using (var form = new SettingForm())
            {
                // The form is never shown, so the label is already set in the constructor.
                Assert.Equal("Lizenz: ungültig", TestData.Get<Label>(form, "labelLicenseState").Text);
            }
            Assert.False(LicenseHelper.IsLicenseKeyValid("ABCD-EFGH-IJKL"));
            Assert.Null(LicenseHelper.GetExpirationDate("ABCD-EFGH-IJKL"));
        }
    }
}
