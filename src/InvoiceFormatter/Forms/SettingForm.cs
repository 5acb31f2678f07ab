/*
 * A PropertyGrid is bound directly to the shared SettingsManager.ApplicationSettings object. A
 * label above it shows the LicenseHelper verdict on its LicenseKey and is refreshed after every
 * grid edit, so a newly typed key is checked at once. The isSaved flag links the save button to
 * the FormClosed handler.
 */
using DatevBelegFormatter.Helpers;
using InvoiceFormatter.Settings;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace InvoiceFormatter.Forms;

/// <summary>
/// Edits the settings in memory. Only the save button writes them to the file; closing without
/// saving loads the file again, so the program never works with unsaved edits.
/// </summary>
public class SettingForm : Form
{
    /// <summary>
    /// Set only by the save button; the FormClosed handler reads it.
    /// </summary>
    private bool isSaved;

    public SettingForm()
    {
        InitializeComponent();
        propertyGridSettings.SelectedObject = SettingsManager.ApplicationSettings;
        ShowLicenseState();
    }

    private void ShowLicenseState()
    {
        string licenseKey = SettingsManager.ApplicationSettings.LicenseKey;
        DateTime? expirationDate = LicenseHelper.GetExpirationDate(licenseKey);
        // A valid key without an expiration date shows no end date, and an invalid key never shows
        // one, even if a date was read.
        labelLicenseState.Text = LicenseHelper.IsLicenseKeyValid(licenseKey)
            ? "Lizenz: gültig" + (expirationDate.HasValue ? " bis " + expirationDate.Value.ToShortDateString() : "")
            : "Lizenz: ungültig";
    }

    private void propertyGridSettings_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
    {
        ShowLicenseState();
    }

    private void buttonSave_Click(object sender, EventArgs e)
    {
        SettingsManager.Save();
        // Set before Close so it is already true when FormClosed runs, and no reload follows.
        isSaved = true;
        Close();
    }

    private void SettingForm_FormClosed(object sender, FormClosedEventArgs e)
    {
        if (!isSaved)
        {
            SettingsManager.Load();
        }
    }

    private IContainer? components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        propertyGridSettings = new PropertyGrid();
        labelLicenseState = new Label();
        buttonSave = new Button();
        SuspendLayout();
        // 
        // propertyGridSettings
        // 
        propertyGridSettings.Dock = DockStyle.Fill;
        propertyGridSettings.Location = new Point(0, 23);
        propertyGridSettings.Name = "propertyGridSettings";
        propertyGridSettings.Size = new Size(584, 415);
        propertyGridSettings.TabIndex = 0;
        propertyGridSettings.PropertyValueChanged += propertyGridSettings_PropertyValueChanged;
        // 
        // labelLicenseState
        // 
        labelLicenseState.Dock = DockStyle.Top;
        labelLicenseState.Location = new Point(0, 0);
        labelLicenseState.Name = "labelLicenseState";
        labelLicenseState.Padding = new Padding(3);
        labelLicenseState.Size = new Size(584, 23);
        labelLicenseState.TabIndex = 1;
        labelLicenseState.Text = "Lizenz:";
        // 
        // buttonSave
        // 
        buttonSave.Dock = DockStyle.Bottom;
        buttonSave.Location = new Point(0, 438);
        buttonSave.Name = "buttonSave";
        buttonSave.Size = new Size(584, 23);
        buttonSave.TabIndex = 2;
        buttonSave.Text = "Speichern";
        buttonSave.Click += buttonSave_Click;
        // 
        // SettingForm
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(584, 461);
        Controls.Add(propertyGridSettings);
        Controls.Add(labelLicenseState);
        Controls.Add(buttonSave);
        MinimumSize = new Size(480, 400);
        Name = "SettingForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "Einstellungen und Lizenz";
        FormClosed += SettingForm_FormClosed;
        ResumeLayout(false);
    }

    private PropertyGrid propertyGridSettings = null!;
    private Label labelLicenseState = null!;
    private Button buttonSave = null!;
}
