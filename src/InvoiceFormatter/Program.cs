/*
 * Entry point: runs MainForm on an STA thread, as WinForms needs, until it closes.
 */
using InvoiceFormatter.Forms;
using System;
using System.Windows.Forms;

namespace InvoiceFormatter
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
