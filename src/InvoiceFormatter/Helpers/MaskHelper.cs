/*
 * Masks the middle of a key for display, keeping a few characters at each end.
 */
namespace InvoiceFormatter.Helpers
{
    internal class MaskHelper
    {
        internal static string MaskApiKey(string apiKey, int visibleStart = 4, int visibleEnd = 4)
        {
            if (apiKey == null) return null;

            // E.g. 12 characters with 4 and 4 give 4 shown, 4 asterisks, 4 shown; 8 or fewer
            // return unchanged.
            if (apiKey.Length > (visibleStart + visibleEnd))
            {
                string start = apiKey.Substring(0, visibleStart);
                string end = apiKey.Substring(apiKey.Length - visibleEnd, visibleEnd);
                string masked = new string('*', apiKey.Length - visibleStart - visibleEnd);

                return start + masked + end;
            }
            return apiKey;
        }
    }

}
