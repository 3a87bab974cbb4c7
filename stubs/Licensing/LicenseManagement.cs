// Stand-in for the product maker's licence library (Prism.Licensing). The vendor's verification
// key is not here, so this stand-in verifies no licence: every licence offered is refused and none
// is ever held. The licence check stays in force.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Prism.Licensing
{
    public class LicenseManagement
    {
        private static readonly LicenseManagement instance = new LicenseManagement();

        private LicenseManagement()
        {
        }

        public static LicenseManagement Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// This machine's id, the same on every run: what a licence is bound to.
        /// </summary>
        public string MachineID
        {
            get
            {
                using (var sha = SHA256.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
                    return BitConverter.ToString(hash, 0, 16).Replace("-", string.Empty);
                }
            }
        }

        public bool HasLicense
        {
            get { return false; }
        }

        /// <summary>
        /// The account of the licence held; none here.
        /// </summary>
        public string Email
        {
            get { return null; }
        }

        public string Password
        {
            get { return null; }
        }

        public string FirstName
        {
            get { return null; }
        }

        /// <summary>
        /// Whether the licence held is a trial; none is held here.
        /// </summary>
        public bool IsTrial
        {
            get { return false; }
        }

        /// <summary>
        /// When the licence held expires; none is held here.
        /// </summary>
        public DateTime? Expiration
        {
            get { return null; }
        }

        /// <summary>
        /// Drops the licence held; none is ever held here.
        /// </summary>
        public void ResetLicense()
        {
        }

        /// <summary>
        /// Verifies and takes a licence; without the vendor's key every licence is refused.
        /// </summary>
        public bool TrySetDecripted(Stream licence, bool save)
        {
            return false;
        }

        public bool TrySetDecripted(string licence, bool save)
        {
            return false;
        }

        /// <summary>
        /// Keeps the licence held on disk; there is none to keep.
        /// </summary>
        public void Save()
        {
            throw new InvalidOperationException("No verified licence is held.");
        }
    }
}
