using System.Drawing;
using QRCoder;

namespace InvoiceFormatter.Helpers
{
    internal static class SepaQrCodeHelper
    {
        /// <summary>
        /// Erstellt einen QR-Code im SEPA-EPC-Format.
        /// </summary>
        /// <param name="recipientName">Empfängername (max. 70 Zeichen).</param>
        /// <param name="iban">IBAN des Empfängers.</param>
        /// <param name="bic">BIC des Empfängers.</param>
        /// <param name="amount">Betrag in Euro, z. B. "123,45".</param>
        /// <param name="purpose">Verwendungszweck (optional).</param>
        /// <returns>QR-Code als Bitmap oder null bei Fehler.</returns>
        public static Bitmap CreateQrCode(string recipientName, string iban, string bic, string amount, string purpose = "")
        {
            // Values are inserted unchecked. A newline inside any argument shifts every field
            // after it. Any exception, such as data too long for a QR code, returns null.
            try
            {
                // Erstelle den SEPA-EPC-Datenstring
                string epcData = $"BCD\n001\n1\nSCT\n{bic}\n{recipientName}\n{iban}\nEUR{amount?.Replace(',', '.')}\n\n\n{purpose}";

                // Verwende QRCoder, um den QR-Code zu erstellen
                using (var qrGenerator = new QRCodeGenerator())
                {
                    // ECC level Q can recover roughly 25% of damaged codewords.
                    var qrCodeData = qrGenerator.CreateQrCode(epcData, QRCodeGenerator.ECCLevel.Q);
                    using (var qrCode = new QRCode(qrCodeData))
                    {
                        // The caller owns the returned Bitmap. A 33-module code with a 4-module
                        // quiet zone on each side gives (33+8)×20 = 820 px square.
                        return qrCode.GetGraphic(20); // 20 px pro Modul
                    }
                }
            }
            catch
            {
                return null; // Fehlerbehandlung
            }
        }
    }
}
