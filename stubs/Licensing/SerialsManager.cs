// Stand-in for the licence library SeriousBit.Licensing, which no registry serves: the members
// LicenseHelper calls. As a stand-in for a licence check it refuses every key.
using System;

namespace SeriousBit.Licensing
{
    public class SerialsManager
    {
        public SerialsManager(string companyName, string verificationKey)
        {
        }

        public string PublicKey { get; set; }

        public bool IsValid(string key) => false;

        public bool HasExpirationDate(string key) => false;

        public DateTime GetExpirationDate(string key) => throw new InvalidOperationException("Kein gültiger Lizenzschlüssel.");
    }
}
