/*
 * Plain field-only classes shaped for JSON messages: a typed message with a login payload by
 * default, an SDP message, an ICE candidate and a login response.
 */
using System.Collections.Generic;

namespace com.dormetro.windows.CameraKit
{
    // Json serialize class
    class WebSocketData
    {
        public string type = "login";
        /// <summary>
        /// The default payload holds only the username and password keys.
        /// </summary>
        public Dictionary<object, object> payload = new Dictionary<object, object>() { { "username", "username" }, { "password", "password" } };
    }

    // Json serialize class
    class SdpMessageEX
    {
        public string sdp = "";
        public string type = "";
    }

    // Json serialize class
    class IceCandidateEX
    {
        public int sdpMLineIndex = 0;
        public string sdp = "";
        public string sdpMid = "";
    }

    // Json serialize class
    class LoginResponse
    {
        public string command = "";
        public string status = "";
        public string username = "";
    }
}
