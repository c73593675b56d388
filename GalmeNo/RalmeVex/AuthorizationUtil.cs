using System.Security.Cryptography;
using System.Text;
using GalmeNo.Helpers;

namespace GalmeNo.RalmeVex
{
    /// <summary>
    /// Makes the credentials the storage service checks. Both values are lower-case hex, so they
    /// can go into a header or a query unencoded. The stand-in server builds them the same way.
    /// </summary>
    internal static class AuthorizationUtil
    {
        /// <summary>
        /// The Authorization header (and the direct upload's atrz): SHA-256 of the program key.
        /// </summary>
        public static string makeAuthorizeString(string progKey)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(progKey)).HexDescription();
            }
        }

        /// <summary>
        /// The password as sent in symmetrypwd: HMAC-SHA256 of the password, keyed with the program key.
        /// </summary>
        public static string MakeSymmetryPWD(string password, string progKey)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(progKey)))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(password)).HexDescription();
            }
        }
    }
}
