/*
 * The constructor binds one FileInfoListViewItem to three views. The PropertyGrid edits its
 * KiInvoice object in place, and the text box shows OcrText. A guarded block calls
 * ExtractXmlFromPdf, then summarizes InvoiceDescriptor and loads a QR image built from the file
 * named by FileNameXml. The item stays referenced so the retry click writes State back to the very
 * object the caller passed in.
 */
using InvoiceFormatter.Components;
using InvoiceFormatter.Enums;
using InvoiceFormatter.Helpers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace InvoiceFormatter.Forms;

/// <summary>
/// Shows the extracted data of an item for correction, its OCR text and, for a finished PDF, the
/// embedded XML and its SEPA payment QR code. The retry button only sets the state; MainForm
/// starts the new run after the dialog has closed.
/// </summary>
public class InvoiceForm : Form
{
    private readonly FileInfoListViewItem fileInfoListViewItem;

    public InvoiceForm(FileInfoListViewItem fileInfoListViewItem)
    {
        this.fileInfoListViewItem = fileInfoListViewItem;
        InitializeComponent();
        Text = "Rechnung: " + fileInfoListViewItem.FileInfo.Name;
        propertyGridInvoice.SelectedObject = fileInfoListViewItem.KiInvoice;
        textBoxOcrText.Text = fileInfoListViewItem.OcrText;
        // Hidden once the item is Exported, so a finished item cannot be set to retry from here.
        buttonRetry.Visible = fileInfoListViewItem.State != InoviceStateEnum.Exported;

        // A PDF without embedded XML or an invoice without creditor account opens without them.
        try
        {
            // Must run first, because it fills InvoiceDescriptor and the file read below. If only
            // the QR step fails, the summary text has already been filled.
            fileInfoListViewItem.ExtractXmlFromPdf();
            var invoiceDescriptor = fileInfoListViewItem.InvoiceDescriptor;
            textBoxInvoiceDescriptor.Text = $"Rechnungsnummer: {invoiceDescriptor.InvoiceNo}\r\nRechnungssteller: {invoiceDescriptor.Seller?.Name}\r\nRechnungsempfänger: {invoiceDescriptor.Buyer?.Name}\r\nGesamtbetrag: {invoiceDescriptor.GrandTotalAmount}";
            pictureBoxQrCode.Image = new InvoiceHelper().GetQrCodeFromXml(fileInfoListViewItem.FileNameXml);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private void buttonRetry_Click(object sender, EventArgs e)
    {
        // Set before Close, so the caller sees Working_Retry once the dialog has returned.
        fileInfoListViewItem.State = InoviceStateEnum.Working_Retry;
        Close();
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
        propertyGridInvoice = new PropertyGrid();
        textBoxInvoiceDescriptor = new TextBox();
        textBoxOcrText = new TextBox();
        pictureBoxQrCode = new PictureBox();
        buttonRetry = new Button();
        ((ISupportInitialize)pictureBoxQrCode).BeginInit();
        SuspendLayout();
        // 
        // propertyGridInvoice
        // 
        propertyGridInvoice.Dock = DockStyle.Left;
        propertyGridInvoice.Location = new Point(0, 0);
        propertyGridInvoice.Name = "propertyGridInvoice";
        propertyGridInvoice.Size = new Size(450, 538);
        propertyGridInvoice.TabIndex = 0;
        // 
        // textBoxInvoiceDescriptor
        // 
        textBoxInvoiceDescriptor.Dock = DockStyle.Top;
        textBoxInvoiceDescriptor.Location = new Point(450, 0);
        textBoxInvoiceDescriptor.Multiline = true;
        textBoxInvoiceDescriptor.Name = "textBoxInvoiceDescriptor";
        textBoxInvoiceDescriptor.ReadOnly = true;
        textBoxInvoiceDescriptor.Size = new Size(334, 80);
        textBoxInvoiceDescriptor.TabIndex = 1;
        // 
        // textBoxOcrText
        // 
        textBoxOcrText.Dock = DockStyle.Fill;
        textBoxOcrText.Location = new Point(450, 80);
        textBoxOcrText.Multiline = true;
        textBoxOcrText.Name = "textBoxOcrText";
        textBoxOcrText.ReadOnly = true;
        textBoxOcrText.ScrollBars = ScrollBars.Both;
        textBoxOcrText.Size = new Size(334, 258);
        textBoxOcrText.TabIndex = 2;
        // 
        // pictureBoxQrCode
        // 
        pictureBoxQrCode.Dock = DockStyle.Bottom;
        pictureBoxQrCode.Location = new Point(450, 338);
        pictureBoxQrCode.Name = "pictureBoxQrCode";
        pictureBoxQrCode.Size = new Size(334, 200);
        pictureBoxQrCode.SizeMode = PictureBoxSizeMode.Zoom;
        pictureBoxQrCode.TabIndex = 3;
        pictureBoxQrCode.TabStop = false;
        // 
        // buttonRetry
        // 
        buttonRetry.Dock = DockStyle.Bottom;
        buttonRetry.Location = new Point(0, 538);
        buttonRetry.Name = "buttonRetry";
        buttonRetry.Size = new Size(784, 23);
        buttonRetry.TabIndex = 4;
        buttonRetry.Text = "Mit korrigierten Daten erneut erstellen";
        buttonRetry.Click += buttonRetry_Click;
        // 
        // InvoiceForm
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(784, 561);
        Controls.Add(textBoxOcrText);
        Controls.Add(pictureBoxQrCode);
        Controls.Add(textBoxInvoiceDescriptor);
        Controls.Add(propertyGridInvoice);
        Controls.Add(buttonRetry);
        MinimumSize = new Size(640, 480);
        Name = "InvoiceForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "Rechnung";
        ((ISupportInitialize)pictureBoxQrCode).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    private PropertyGrid propertyGridInvoice = null!;
    private TextBox textBoxInvoiceDescriptor = null!;
    private TextBox textBoxOcrText = null!;
    private PictureBox pictureBoxQrCode = null!;
    private Button buttonRetry = null!;
}
