/*
 * Transfer routes, each with a Description attribute holding its display label; the two B2G values
 * differ only in with or without the prefix.
 */
using System.ComponentModel;

namespace InvoiceFormatter.Enums
{
    public enum UebertragungsartEnum
    {
        [Description("E-Mail")]
        Email,

        [Description("B2B")]
        B2B,

        [Description("B2G mit leitweg Prefix")]
        B2G_LeitwegID_mit_Praefix,

        [Description("B2G ohne leitweg Prefix")]
        B2G_LeitwegID_ohne_Praefix
    }
}
