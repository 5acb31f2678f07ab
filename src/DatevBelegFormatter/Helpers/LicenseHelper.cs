/*
 * Checks license key strings against a serials manager built once from resource values, and
 * reports whether and when a key expires. A key is valid only if the manager accepts it, rejects
 * its character-reversed form, and it has not expired. Every method catches exceptions, traces
 * them and returns a negative result (false or null) instead of throwing.
 */
using SeriousBit.Licensing;
using System;
using System.Linq;
using System.Diagnostics;
using InvoiceFormatter.Properties;

namespace DatevBelegFormatter.Helpers
{
    internal static class LicenseHelper
    {
        /// <summary>
        /// Created in the static constructor before any member runs, and shared by all three
        /// methods.
        /// </summary>
        private static readonly SerialsManager manager;
        private const string fileName = "key.txt";
        static LicenseHelper()
        {
            manager = new SerialsManager(Resources.CompanyName, Resources.CompanyVerificationKey);

            // Giving Library the open key!
            manager.PublicKey = Resources.VerificationPublicKey;
        }

        internal static bool IsLicenseKeyValid(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return false;

            try
            {
                // Tests if the given reversed key string is valid.
                string reversedKey = new string(key.Reverse().ToArray());            

                // The && operators evaluate left to right, so the expiry check runs only for a key
                // that passed both validity checks.
                return manager.IsValid(key) && !manager.IsValid(reversedKey) && !IsLicenseKeyExpired(key) ;
            }
            catch (Exception ex)
            {
                Trace.TraceError("An error occured while validating. {0}", ex.ToString());
                return false;
            }
        }

        internal static bool IsLicenseKeyExpired(string key)
        {
            // An empty key is reported as not expired; IsLicenseKeyValid has already rejected it
            // by this point.
            if (string.IsNullOrWhiteSpace(key)) return false;
            try
            {
                bool res = false;
                if (manager.HasExpirationDate(key))
                {
                    // Only a date strictly before today's midnight counts as expired, so any
                    // expiration time on today's date still passes.
                    res = manager.GetExpirationDate(key) < System.DateTime.Today;                    
                }
                return res;                
            }
            catch (Exception ex)
            {
                Trace.TraceError("An error occured while validating. {0}", ex.ToString());
                // A failure here reads as "not expired", so the expiry condition in
                // IsLicenseKeyValid does not reject the key on that account.
                return false;
            }
           
        }

        /// <summary>
        /// Returns null for an empty key, for a key without an expiration date, and on an
        /// exception, so callers cannot tell these cases apart.
        /// </summary>
        internal static DateTime? GetExpirationDate(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return null;
            try
            {
                if (manager.HasExpirationDate(key))
                {
                    return manager.GetExpirationDate(key);
                }
                return null;
            }
            catch (Exception ex)
            {
                Trace.TraceError("An error occured while validating. {0}", ex.ToString());
                return null;
            }

            
        }
    }
}
