/*
 * Represents a camera reached over the network by IP address, on port 8080 unless a subclass
 * replaces the endpoint. The constructor marks formats without an account API as logged in.
 * WirelessAuthentication decides whether to recheck and, for the two cgi formats, runs
 * checkLoginStatus, which builds a login URL, fetches it through UrlRequest and reads a JSON
 * status. The result is then cached and posted as a notification.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using com.dormetro.windows.ToolKit;
using Newtonsoft.Json.Linq;

namespace com.dormetro.windows.CameraKit
{
    public class ICNetCamera : ICCamera
    {
        /// <summary>
        /// for net camera setting.
        /// </summary>
        public static bool isSupportCommand =true;
        /// <summary>
        /// Returned by both Model and ShortModel.
        /// </summary>
        private string cameraName;
        /// <summary>
        /// Not readonly: subclasses replace it with their advertised port after this constructor
        /// has run.
        /// </summary>
        public IPEndPoint DeviceIPEndPoint;
        /// <summary>
        /// IP address text used as the host of login URLs, so those requests go to the default HTTP
        /// port, not to DeviceIPEndPoint's port.
        /// </summary>
        public string GatewayPath;
        /// <summary>
        /// Empty means unset; the properties below then return default credentials.
        /// </summary>
        String m_NetDeviceAccount = String.Empty;
        String m_NetDevicePassword = String.Empty;

        public enum APIFormatType
        {
            None,
            apicgi,
            ipevoapicgi,
            ipevoipcam,
            HTTPWS1,
            HTTPSWS1,
            HTTPWS2
        }

        public ICNetCamera(string name, IPAddress ipAddress, ICCamera.WirelessDeviceMode mode, APIFormatType apiFormat, double apiVersion)
        {
            cameraName = name;
            CameraInstanceName = name;
            GatewayPath = ipAddress.ToString();
            DeviceIPEndPoint = new IPEndPoint(ipAddress, 8080);
            WirelessDeviceMode = mode;
            APIFormat = apiFormat;
            // Cameras without an account API need no login.
            isLoginStatus = apiFormat != APIFormatType.apicgi && apiFormat != APIFormatType.ipevoapicgi;
        }

        /// <summary>
        /// Read from DeviceIPEndPoint, so it follows any endpoint a subclass sets.
        /// </summary>
        public string deviceIPAddress
        {
            get { return DeviceIPEndPoint.Address.ToString(); }
        }

        public ICCamera.WirelessDeviceMode WirelessDeviceMode { get; }

        /// <summary>
        /// Cached login result, changed only by the constructor and by WirelessAuthentication.
        /// </summary>
        public bool isLoginStatus { get; private set; }

        /// <summary>
        /// net camera account.
        /// </summary>
        public string NetDeviceAccount
        {
            get
            {
                // Only the empty string counts as unset, so a null account is returned as null.
                // Assigning String.Empty restores the default.
                if (m_NetDeviceAccount == String.Empty)
                {
                    return "Admin";
                }
                else
                {
                    return m_NetDeviceAccount;
                }
            }
            set
            {
                m_NetDeviceAccount = value;
            }
        }
        /// <summary>
        /// net camera app password.
        /// </summary>
        public string NetDevicePassword
        {
            get
            {
                // Same rule as the account: empty gives the default, and null stays null.
                if (m_NetDevicePassword == String.Empty)
                {
                    return "admin";
                }
                else
                {
                    return m_NetDevicePassword;
                }
            }
            set
            {
                m_NetDevicePassword = value;
            }
        }

        private APIFormatType m_APIFormat;
        public APIFormatType APIFormat
        {
            get { return m_APIFormat; }
            private set { m_APIFormat = value; }
        }

        /// <summary>
        /// net camera model string (the Wi-Fi profile or mDNS instance name).
        /// </summary>
        public override string Model
        {
            get { return cameraName; }
        }

        /// <summary>
        /// net camera short model.
        /// </summary>
        public override string ShortModel
        {
            get { return cameraName; }
        }

        /// <summary>
        /// Checks the account against the camera (again, when retry is set or not logged in yet)
        /// and posts "WirelessAuthentication" {Camera, WirelessAuthenticationStatus}.
        /// </summary>
        public void WirelessAuthentication(bool retry, out bool result)
        {
            // Without retry and with a cached login, the cached value is posted and no request is
            // made.
            result = isLoginStatus;
            if (retry || !isLoginStatus)
            {
                // Formats other than apicgi and ipevoapicgi succeed at once; only those two go to
                // the camera. Example: an apicgi camera whose check fails caches false, so the
                // next call checks again even without retry.
                result = APIFormat != APIFormatType.apicgi && APIFormat != APIFormatType.ipevoapicgi;
                if (!result)
                {
                    checkLoginStatus(ref result);
                }
                isLoginStatus = result;
            }
            // Posted on every call, whether or not the status was rechecked.
            Hashtable info = new Hashtable {
                { "Camera", this },
                { "WirelessAuthenticationStatus", result }
            };
            NSNotificationCenter.defaultCenter.postNotification(ICCamerasManager.ICNotification.WirelessAuthentication, this, info);
        }

        private HttpWebResponse UrlRequest(String web_cmd)
        {
            // The static isSupportCommand switches off requests for every net camera at once; null
            // is then returned without touching the network.
            if (isSupportCommand)
            {
            HttpWebResponse responses = null;
            try
            {
                if (!String.IsNullOrEmpty(web_cmd))
                {
                    HttpWebRequest _request = (HttpWebRequest)HttpWebRequest.Create(web_cmd);
                    _request.Method = "GET";
                    // The 30000 ms limit covers the whole request. GetResponse throws WebException
                    // on timeout and on non-success HTTP statuses, so callers get either null or a
                    // success response, which they must dispose.
                    _request.Timeout = 30000;
                    responses = (HttpWebResponse)_request.GetResponse();
                   
                }
                return responses;
            }
            catch (Exception ex) 
            {
                    if (ICCamerasManager.IsSupportLog == true)
                    {
                        Hashtable log = new Hashtable();
                        // Logging runs only when enabled; keys 0 to 6 hold the masked URL, this
                        // method's file, line and name, the caller's name, the message and the
                        // exception's stack.
                        log.Add("0", "NetCamera.cs; url cmd: " + HidePassword(web_cmd));
                        log.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                        log.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                        log.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                        log.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                        log.Add("5", ex.Message);
                        log.Add("6", new System.Diagnostics.StackTrace(ex));
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, log);

                    }
                return responses;
                
            }
           }
            else
            {
                return null;
            }
        }

        private string HidePassword(string url)
        {
            if (String.IsNullOrEmpty(url) || String.IsNullOrEmpty(NetDevicePassword))
            {
                return url;
            }
            // Masks the effective password, including the default one. With password abc,
            // ...&pwd=abc&version=1 becomes ...&pwd=***&version=1.
            return url.Replace("pwd=" + NetDevicePassword, "pwd=***");
        }

        public void checkLoginStatus(ref bool isLogin)
        {
            // With no gateway, or with commands off, isLogin keeps the value the caller passed in.
            if (GatewayPath != null && isSupportCommand)
            {
                string request = "http://" + GatewayPath + "/api.cgi?id=" + NetDeviceAccount + "&pwd=" + NetDevicePassword + "&version=1";
                if (APIFormat == APIFormatType.ipevoapicgi)
                {
                    request = String.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x2A", GatewayPath, NetDeviceAccount, NetDevicePassword);
                }

                var responesResult = UrlRequest(request);
                // A failed or skipped request reports not logged in.
                if (responesResult == null)
                {
                    isLogin = false;
                    return ;
                }
                if (responesResult.StatusCode == HttpStatusCode.OK)
                {
                    using (var res = responesResult)
                    {
                        if (res.StatusCode == HttpStatusCode.OK)
                        {

                            using (var responesReader = new StreamReader(res.GetResponseStream()))
                            {

                                String responesData = responesReader.ReadToEnd();
                                // Errors from JObject.Parse or int.Parse, or a missing key, throw
                                // out of this method; nothing here catches them.
                                var responseObj = JObject.Parse(responesData);
                                // ipevoapicgi replies carry Status, where 0 means logged in. Other
                                // formats read login: 0 sets true, -1 sets false, and any other
                                // number leaves isLogin unchanged.
                                if (APIFormat == APIFormatType.ipevoapicgi)
                                {
                                    isLogin = int.Parse(responseObj["Status"].ToString()) == 0;
                                }
                                else if (int.Parse(responseObj["login"].ToString()) == 0)
                                {
                                    isLogin = true;

                                }
                                else if (int.Parse(responseObj["login"].ToString()) == -1)
                                {
                                    isLogin = false;

                                }
                             }
                        }
                    }
                }


            }
        }
    }
}
