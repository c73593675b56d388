/*
 * Holds a user's account and password as an immutable value, and links a cancellation source to an
 * outgoing HTTP request. The constructor creates the source and writes its token's string form
 * into a request header; the sender passes Token to the send, so Cancel aborts the request in
 * flight. Cancel then sets the flag and releases the source.
 */
using System;
using System.Net.Http;
using System.Xml.Linq;

namespace GalmeNo.RalmeVex
{
    /// <summary>
    /// 資訊長（RalmeVexCloud）登入方式使用的帳號密碼參數。
    /// </summary>
    public struct LoginCredentials
    {
        /// <summary>
        /// 使用者的帳號。
        /// </summary>
        public string UserID
        {
            get;
        }

        /// <summary>
        /// 使用者的密碼。
        /// </summary>
        public string Password
        {
            get;
        }

        public LoginCredentials(string userID, string password)
        {
            this.UserID = userID;
            this.Password = password;
        }
    }

    /// <summary>
    /// 某 HTTP 要求過程的取消權。
    /// </summary>
    public sealed class Cancellable
    {
        private System.Threading.CancellationTokenSource _cancellationTokenSource;
        public bool IsCancelled { get; private set; } = false;
        public System.Threading.CancellationToken Token { get; }

        public Cancellable(HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            Token = _cancellationTokenSource.Token;
            request.Headers.Add("X-Cancellation-Token", _cancellationTokenSource.Token.ToString());
        }

        public void Cancel()
        {
            this.IsCancelled = true;

            // The null checks let Cancel run more than once. After the first call the field is
            // null, so later calls only set IsCancelled again.
            this._cancellationTokenSource?.Cancel();
            this._cancellationTokenSource?.Dispose();
            this._cancellationTokenSource = null;
        }
    }
}
