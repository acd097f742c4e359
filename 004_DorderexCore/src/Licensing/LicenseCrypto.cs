/*
 * Produces SLX-prefixed license keys and derives values to store or show instead of the raw key:
 * an HMAC-SHA256 hash keyed by the pepper given at construction, a last-four display suffix, and
 * an unkeyed SHA-256 hash of a machine fingerprint.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Dorderex.Core.Licensing
{
    public sealed class LicenseCrypto
    {
        private readonly string _pepper;

        public LicenseCrypto(string pepper)
        {
            _pepper = pepper ?? throw new ArgumentNullException(nameof(pepper));
        }

        public string GenerateLicenseKey()
        {
            // We'll do hex-ish grouping for simplicity.
            var raw = Guid.NewGuid().ToString("N").ToUpperInvariant()[..16]; // 16 hex chars
            // Guid "N" format is 32 hex digits with no hyphens; the first 16 are split into four
            // groups, e.g. 1A2B3C4D5E6F7A8B becomes 1A2B-3C4D-5E6F-7A8B.
            var parts = raw.Chunk(4).Select(c => new string(c)).ToArray();
            return $"SLX-{string.Join("-", parts)}"; // SLX-XXXX-XXXX-XXXX-XXXX
        }

        public string HashLicenseKey(string licenseKey)
        {
            using var h = new HMACSHA256(Encoding.UTF8.GetBytes(_pepper));
            // Only surrounding whitespace is trimmed; dashes and letter case stay, so a key must
            // be hashed in its issued form to match a stored hash.
            var bytes = Encoding.UTF8.GetBytes(licenseKey.Trim());
            var hash = h.ComputeHash(bytes);
            return Convert.ToHexString(hash);
        }

        public string Last4(string licenseKey)
        {
            var t = licenseKey.Replace("-", "").Trim();
            // Dashes go first, so SLX-1A2B-3C4D-5E6F-7A8B gives 7A8B; input under four characters
            // is returned whole.
            return t.Length >= 4 ? t[^4..] : t;
        }

        public string HashMachine(string machineFingerprint)
        {
            using var sha = SHA256.Create();
            var bytes = Encoding.UTF8.GetBytes(machineFingerprint.Trim());
            var hash = sha.ComputeHash(bytes);
            return Convert.ToHexString(hash);
        }
    }
}
