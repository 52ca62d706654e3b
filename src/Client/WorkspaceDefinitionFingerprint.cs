using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace WebContent.Client
{
    /// <summary>
    /// Deterministic fingerprint of a Workspace item's source-property snapshot, used to detect that a
    /// Management Client edit landed on a different definition than the tab currently on screen (ID reuse
    /// across workspaces): the Web Content view item persists <c>WorkspaceId</c> + fingerprint as its own
    /// properties and is re-provisioned when it no longer matches.
    /// </summary>
    internal static class WorkspaceDefinitionFingerprint
    {
        /// <summary>
        /// Stable SHA-256 over the canonical (key, value)-sorted source properties plus the display name.
        /// Order-insensitive, so equivalent definitions always hash identically.
        /// </summary>
        public static string Compute(string workspaceName, IDictionary<string, string> sourceProperties)
        {
            // A null map adds no entries, so the hash covers only the name part.
            List<string> entries = new List<string>();
            if (sourceProperties != null)
            {
                foreach (KeyValuePair<string, string> property in sourceProperties)
                {
                    // A null value hashes the same as an empty one; for example "A=" comes from
                    // both A=null and A="".
                    entries.Add(property.Key + "=" + (property.Value ?? string.Empty));
                }
            }

            // Ordinal sort of "key=value" strings makes the result independent of dictionary
            // order. For example, {b=2, a=1} with name "X" gives "a=1&b=2|name=X".
            entries.Sort(StringComparer.Ordinal);
            string canonical = string.Join("&", entries) + "|name=" + (workspaceName ?? string.Empty);

            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(canonical));
                StringBuilder builder = new StringBuilder(hash.Length * 2);
                foreach (byte value in hash)
                {
                    // Lowercase hex, 64 characters for the 32-byte digest; comparisons elsewhere
                    // are ordinal, so the case must stay the same.
                    builder.Append(value.ToString("x2"));
                }

                return builder.ToString();
            }
        }
    }
}
