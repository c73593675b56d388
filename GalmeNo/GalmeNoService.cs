/*
 * Defines the result value and callback shapes shared by cloud storage operations. The three
 * result callbacks all take a CloudAPIResult, and authorization reports its outcome through one of
 * them rather than by returning a value.
 */
using System;

namespace GalmeNo
{
    public delegate void UploadCompletion(CloudAPIResult result);
    public delegate void CloudAPIResultCallback(CloudAPIResult result);
    public delegate void AuthorizationCallback(CloudAPIResult result);
    /// <summary>
    /// Status holds a RalmeVexAPIStatus code as an int. 0 means success.
    /// </summary>
    public struct CloudAPIResult
    {
        public int Status;
        public String Message;
    }

    public delegate void UploadProgressDelegate(string transactionID, long bytesSent, long totalBytes);
    public delegate void UploadProgress(IProgress<double> result);

    public interface ICloudStorageService<TAuthorizationUserInput, TFile, TUploadHandle>
    {
        void Authorize(TAuthorizationUserInput input, AuthorizationCallback callback);

        void ClearAuthorization();

        bool IsAuthorized { get; }
    }
}
