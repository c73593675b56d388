/*
 * Builds the XML request bodies for the storage service, with one static method per operation.
 * Each method returns a new XDocument whose root element names the operation. Every body carries
 * the user ID, and all but the gateway and token bodies also carry an access token the caller
 * already holds. Folder names are Base64-encoded from their UTF-8 bytes before they go into a body.
 */
using System;
using System.Text;
using System.Net.Http;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace GalmeNo.RalmeVex
{
    /// <summary>
    /// 封裝在此處理 RalmeVex API 相關的輔助函數。
    /// </summary>
    internal static class RalmeVexAPIExtenstions
    {
        /// <summary>
        /// 令使用者端向伺服器要求服務閘道（service gateway）的安全位址。
        /// 
        /// 要求方式為 POST，Header 為 x-www-form-urlencoded；
        /// body 可採用 JSON 或 XML 型態以代入參數，例如：
        /// 
        /// JSON
        /// <![CDATA[
        ///     {
        ///         "requestservicegateway": {
        ///             "userid": "<使用者 ID>",
        ///             "language": "zh_TW",
        ///             "service": "1"
        ///         }
        ///     }
        /// ]]>
        /// 
        /// XML
        /// <![CDATA[
        ///     <?xml version="1.0" encoding="UTF-8"?>
        ///     <requestservicegateway>
        ///         <userid><使用者 ID></userid>
        ///         <language>zh_TW</language>
        ///         <service>1</service>
        ///     </requestservicegateway>
        /// ]]>
        /// </summary>
        public static XDocument MakeRequestServiceGatewayPayload(string userID)
        {
            // The language and service values are fixed, so every gateway request carries the same
            // two settings whoever calls it.
            return new XDocument(
                new XElement("requestservicegateway",
                    new XElement("userid", userID),
                    new XElement("language", "zh_TW"),
                    new XElement("service", "1")
                )
            );
        }

        /// <summary>
        /// Builds the token request body from the user ID, the current time, and the value
        /// AuthorizationUtil.MakeSymmetryPWD derives from the password and progKey.
        /// </summary>
        public static XDocument MakeAcquireTokenPayload(string progKey, string userID, string password)
        {
            // Milliseconds since the Unix epoch, written as decimal digits and taken when the body
            // is built, so each call gives a fresh value.
            var time = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();

            var hashedPassword = AuthorizationUtil.MakeSymmetryPWD(password, progKey);
            // A null result stops the build and this method returns null, so callers must check
            // before sending.
            if (hashedPassword == null)
            {
                return null;
            }

            return new XDocument(
                new XElement("aaa",
                    new XElement("userid", userID),
                    new XElement("time", time),
                    new XElement("symmetrypwd", hashedPassword)
                )
            );
        }

        public static XDocument MakeGetMySyncFolderPayload(string userID, string token)
        {
            return new XDocument(
                new XElement("getmysyncfolder",
                    new XElement("token", token),
                    new XElement("userid", userID)
                )
            );
        }

        public static XDocument MakeBrowseFolderPayload(string userID, string token, string folderID)
        {
            return new XDocument(
                new XElement("browse",
                    new XElement("token", token),
                    new XElement("userid", userID),
                    new XElement("folderid", folderID)
                )
            );
        }

        public static XDocument MakeFindSubfolderPayload(string name, string parentID, string userID, string token)
        {
            // The type element is fixed to system.folder, so the search under parentID asks only
            // for folders.
            return new XDocument(
                new XElement("propfind",
                    new XElement("token", token),
                    new XElement("userid", userID),
                    new XElement("parent", parentID),
                    new XElement("find", Convert.ToBase64String(Encoding.UTF8.GetBytes(name))),
                    new XElement("type", "system.folder")
                )
            );
        }
        

        public static XDocument MakeCreateFolderPayload(string name, string parentID, string userID, string token)
        {
            return new XDocument(
                new XElement("create",
                    new XElement("token", token),
                    new XElement("userid", userID),
                    new XElement("parent", parentID),
                    new XElement("isencrypted", "0"),
                    new XElement("display", Convert.ToBase64String(Encoding.UTF8.GetBytes(name)))
                )
            );
        }
    }
}
