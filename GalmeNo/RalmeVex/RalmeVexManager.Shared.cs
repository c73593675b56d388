/*
 * Keeps a signed-in session with a cloud storage service and uploads files into one named
 * subfolder of the user's sync folder. Authorize first resolves a service gateway and then
 * acquires a token. The token response is kept in tokenResponse, and UserToken can persist it as
 * an encrypted string. Uploads go through SetupDefaultFolderID, which resolves and caches
 * MySyncFolderID and then the subfolder, searching for it first and creating it if it is missing.
 * Every step reports through callbacks, with status 0 meaning success. If the server says the
 * parent folder is gone, the cached IDs are cleared and the upload starts again, and its
 * cancellation is chained to the caller's token source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GalmeNo.RalmeVex.Responses;

namespace GalmeNo.RalmeVex
{
	public sealed class RalmeVexManager : ICloudStorageService<LoginCredentials, Responses.BrowseFolderEntry, Cancellable>
	{
		// entropy for data protection
		static readonly byte[] entropy = System.Text.Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

		RalmeVexAPI api;

		/// <summary>
		/// Null means not authorized; IsAuthorized and every request path check this field before
		/// using the token.
		/// </summary>
		Responses.AcquireTokenResponse? tokenResponse;
		public string UserToken
		{
			// Serializes the token response to compact XML, encodes it as UTF-8, protects it with
			// DPAPI in CurrentUser scope and returns it as base64, so only the same Windows user
			// can restore it. Returns an empty string when not authorized.
			get {
				if(tokenResponse != null) {
					var value = tokenResponse.Value;
					var data = System.Text.Encoding.UTF8.GetBytes(value.ToXElement().ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
					var protectedData = System.Security.Cryptography.ProtectedData.Protect(data, entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
					return Convert.ToBase64String(protectedData);
				}
				else {
					return "";
				}
			}
			// Reverses the getter: base64, then Unprotect, then parse the XML. Null or empty input
			// clears the token. Input that fails to decode, decrypt or parse is swallowed and
			// leaves the previous token in place.
			set {
				if(value != null && value.Length > 0) {
					try {
						var protectedData = Convert.FromBase64String(value);
						var unprotectedData = System.Security.Cryptography.ProtectedData.Unprotect(protectedData, entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
						tokenResponse = new Responses.AcquireTokenResponse(System.Text.Encoding.UTF8.GetString(unprotectedData));
					}
					catch(Exception) {
					}
				}
				else { 
					tokenResponse = null; 
				}
			}
		}


		/// <summary>
		/// Starts as the configured gateway and is overwritten by FetchServiceGateway with the
		/// server's answer; AcquireTokenTT reads it from here.
		/// </summary>
		string serviceGateway;
		public string ServiceGateway { get { return serviceGateway; } set { serviceGateway = value; } }

		/// <summary>
		/// Null or empty means not yet resolved. ClearAuthorization clears both IDs, and the upload
		/// retry paths clear them too, forcing a fresh lookup.
		/// </summary>
		public string MySyncFolderID { get; private set; }
		public string DefaultFolderID { get; private set; }

		ConcurrentExclusiveSchedulerPair scheduler;
		TaskFactory lowPriorityTaskFactory;

		private Dictionary<string, IDisposable> observations = new Dictionary<string, IDisposable>();

		public struct Configuration
		{
			public string SID { get; private set; }
			public string ProgKey { get; private set; }
			public string ServiceGateway { get; private set; }
			public string WebLocation { get; private set; }

			/// <summary>
			/// SID and progKey are required; whitespace-only values also throw
			/// ArgumentNullException. The gateway and web location are not checked.
			/// </summary>
			public Configuration(string sid, string progKey, string serviceGateway, string webLocation = null)
			{

				if (string.IsNullOrWhiteSpace(sid)) { throw new ArgumentNullException(nameof(sid)); }
				if (string.IsNullOrWhiteSpace(progKey)) { throw new ArgumentNullException(nameof(progKey)); }

				SID = sid;
				ProgKey = progKey;
				ServiceGateway = serviceGateway;
				WebLocation = webLocation;
			}
		}

		public RalmeVexManager(Configuration configuration)
		{
			api = new RalmeVexAPI(configuration);
			ServiceGateway = configuration.ServiceGateway;

			// Maximum concurrency level 1, so the concurrent scheduler runs at most one queued
			// task at a time.
			scheduler = new ConcurrentExclusiveSchedulerPair(TaskScheduler.Default, 1);
			lowPriorityTaskFactory = new TaskFactory(scheduler.ConcurrentScheduler);
		}

		public bool IsAuthorized { get { return tokenResponse != null; } }

		public void Authorize(LoginCredentials input, AuthorizationCallback callback)
		{
			// The lookup always uses the configured gateway, but it stores its answer in the
			// serviceGateway field. The token request below reads that field, so these steps must
			// run in this order.
			FetchServiceGateway(input.UserID, api.Configuration.ServiceGateway, (cloudAPIResult) => {
				if (cloudAPIResult.Status == 0)
				{
					this.AcquireTokenTT(serviceGateway, input, (cloudAPIResult2) => {
						callback(cloudAPIResult2);
					});
				}
				else {
					callback(cloudAPIResult);
				}
			});
		}

		// 清除授權結果
		public void ClearAuthorization()
		{
			// Leaves serviceGateway as it is; only session state is reset.
			this.tokenResponse = null;
			this.MySyncFolderID = "";
			this.DefaultFolderID = "";
		}

		/// <summary>
		/// Gives a null folder ID whenever the result is a failure.
		/// </summary>
		private delegate void FolderIDCallback(string forderID, CloudAPIResult result);
		/// <summary>
		/// Returns the token source at once, while the work continues in callbacks. When not
		/// authorized, completion runs synchronously before the return.
		/// </summary>
		public CancellationTokenSource UploadToDefaultFolder(string filePath, string fileName, UploadCompletion completion, UploadProgressDelegate uploadProgress, string transactionID = "")
		{
			var cts = new CancellationTokenSource();

			if (tokenResponse != null)
			{
				var response = tokenResponse.Value;
				this.SetupDefaultFolderID((folderID, result) => {
					if (folderID != null && result.Status == 0) {
						// The task returned by StartNew is not awaited; results reach the caller
						// only through completion.
						this.lowPriorityTaskFactory.StartNew(async delegate {
							await api.StreamUpload(filePath, fileName, transactionID, folderID, response.WebRelay, response.Token, cts.Token, uploadProgress, (element) => {
								try {
									completion(element.ElementStatusCode().ToResult());
								}
								catch (Exception e) {
									completion(new CloudAPIResult() { Status = (int)RalmeVexAPIStatus.Others, Message = e.Message });
								}
							},
							(apiResult) => {
								// Clearing both IDs makes SetupDefaultFolderID look the folder up
								// again from the server. Registering the new call's Cancel on the
								// old token means cancelling the source the caller holds also
								// cancels the retry. The IsCancellationRequested check stops a
								// cancelled upload from being restarted.
								if (apiResult.Status == (int)RalmeVexAPIStatus.ParentDoesNotExist && !cts.IsCancellationRequested) {
									this.MySyncFolderID = "";
									this.DefaultFolderID = ""; // 不確定直接遞迴會不會有問題？保險起見先清空
									cts.Token.Register(UploadToDefaultFolder(filePath, fileName, completion, uploadProgress, transactionID).Cancel);
								}
								else {
									completion(apiResult);
								}
							});
						});
					}
					else {
						completion(result);
					}
				});
			}
			else {
				completion(RalmeVexAPIStatus.NotAuthorized.ToResult());
			}

			return cts;
		}

		/// <summary>
		/// Same flow as UploadToDefaultFolder, but it calls DirectUpload on the callback's thread
		/// instead of the low-priority factory, and it sends no transaction ID.
		/// </summary>
		public CancellationTokenSource UploadToDefaultFolderDirect(string filePath, string fileName, UploadCompletion completion, UploadProgressDelegate uploadProgress)
		{
			var cts = new CancellationTokenSource();

			if (tokenResponse != null)
			{
				var response = tokenResponse.Value;
				this.SetupDefaultFolderID((folderID, result) => {
					if (folderID != null && result.Status == 0)
					{
						api.DirectUpload(filePath, fileName, folderID, response.WebRelay, response.Token, cts.Token, uploadProgress,
						(element) => {
							try {
								// The constructor throws on a malformed response, which turns it
								// into an Others result.
								var uploadResponse = new Responses.DirectUploadResponse(element);
								completion(element.ElementStatusCode().ToResult());
							}
							catch (Exception e) {
								completion(new CloudAPIResult() { Status = (int)RalmeVexAPIStatus.Others, Message = e.Message });
							}
						},
						(result2) => {
							if (result2.Status == (int)RalmeVexAPIStatus.ParentDoesNotExist && !cts.IsCancellationRequested) {
								this.MySyncFolderID = "";
								this.DefaultFolderID = ""; // 不確定直接遞迴會不會有問題？保險起見先清空                              
								cts.Token.Register(this.UploadToDefaultFolderDirect(filePath, fileName, completion, uploadProgress).Cancel);
							}
							else {
								completion(result2);
							}
						});
					}
					else {
						completion(result);
					}
				});
			}
			else {
				completion(RalmeVexAPIStatus.NotAuthorized.ToResult());
			}

			return cts;
		}

		#region misc network request

		void FetchServiceGateway(string userID, string serviceGateway, CloudAPIResultCallback callback)
		{
			if (serviceGateway.StartsWith("https://demo."))
			{
                callback(RalmeVexAPIStatus.Success.ToResult());
			}
			else
			{
				api.RequestServiceGatewayTT(serviceGateway, userID, (xElement) => {

					try {
						// The gateway is stored before the callback runs, because Authorize's next
						// step reads the field.
						var response = new Responses.RequestServiceGatewayResponse(xElement);
						this.serviceGateway = response.serviceGateway;

						callback(xElement.ElementStatusCode().ToResult());
					}
					catch (Exception e) {
						callback(new CloudAPIResult() { Status = (int)RalmeVexAPIStatus.Others, Message = e.Message });
					}
				}, (result) => {
					callback(result);
				});
			}
		}

		/// <summary>
		/// Stores the parsed token response before reporting its status, whatever that status is; a
		/// response that fails to parse leaves the previous token untouched.
		/// </summary>
		void AcquireTokenTT(string serviceGateway, LoginCredentials input, CloudAPIResultCallback callback)
		{
			api.AcquireTokenTT(serviceGateway, input.UserID, input.Password, (xElement) => {
				try {
					var response = new Responses.AcquireTokenResponse(xElement);
					this.tokenResponse = response;
					callback(xElement.ElementStatusCode().ToResult());
				}
				catch (Exception e) {
					callback(new CloudAPIResult() { Status = (int)RalmeVexAPIStatus.Others, Message = e.Message });
				}
			}, (result) => {
				callback(result);
			});
		}

		void AcquireToken(string serviceGateway, LoginCredentials input, RalmeVexAPI.Callback callback)
		{
			api.AcquireToken(serviceGateway, input.UserID, input.Password, callback);
		}

		/// <summary>
		/// Resolves the subfolder ID in three steps: cached value, then sync folder, then search,
		/// and creates the folder when the search finds nothing. For example, with nothing cached
		/// the calls run SetupMySyncFolderID, then SearchDefaultFolder, which returns null, then
		/// CreateDefaultFolder.
		/// </summary>
		void SetupDefaultFolderID(FolderIDCallback callback)
		{
			if (this.DefaultFolderID != null && DefaultFolderID.Length > 0)
			{
				callback?.Invoke(this.DefaultFolderID, RalmeVexAPIStatus.Success.ToResult());
			}
			else
			{
				this.SetupMySyncFolderID((result) => {
					if (result.Status == 0) {
						this.SearchDefaultFolder((folderID, cloudAPIResult) => {
							if (cloudAPIResult.Status == 0)
							{
								// FindSubfolderResponse gives a null ID for "system.notfound",
								// which is what sends this branch to creation.
								if (folderID == null || folderID.Length == 0)
								{
									this.CreateDefaultFolder(callback);
								}
								else
								{
									callback?.Invoke(folderID, cloudAPIResult);
								}
							}
							else {
								callback?.Invoke(null, cloudAPIResult);
							}
						});
					}
					else {
						callback?.Invoke(null, result);
					}
				});
			}
		}

		/// <summary>
		/// Caches the sync folder ID from the response, even when its status is non-zero, and
		/// reports that status.
		/// </summary>
		void SetupMySyncFolderID(CloudAPIResultCallback callback)
		{
			if (MySyncFolderID != null && MySyncFolderID.Length > 0)
			{
				callback((RalmeVexAPIStatus.Success).ToResult());
			}
			else if (tokenResponse != null)
			{
				var response = tokenResponse.Value;
				api.GetMySyncFolderTT(response.InfoRelay, response.Token, response.UserID, (xElement) => {
					try {
						// just in case...this might blow up
						var folderResponse = new Responses.FolderIDResponse(xElement);
						MySyncFolderID = folderResponse.FolderID;
						callback(folderResponse.StatusCode.ToResult());
					}
					catch (Exception e) {
						callback(new CloudAPIResult() { Status = (int)RalmeVexAPIStatus.Others, Message = e.Message });
					}
				}, (result) => {
					callback(result);
				});
			}
			else {
				callback(RalmeVexAPIStatus.NotAuthorized.ToResult());
			}
		}

		void SearchDefaultFolder(FolderIDCallback callback)
		{
			if (tokenResponse != null)
			{
				var response = tokenResponse.Value;
				// The subfolder is looked up under the sync folder, so without its ID there is
				// nothing to search.
				if (MySyncFolderID == null || MySyncFolderID.Length == 0)
				{
					callback(null, RalmeVexAPIStatus.NoMySyncFolderID.ToResult());
				}
				else
				{
					api.FindSubfolder("DORMETRO", MySyncFolderID, response.InfoRelay, response.Token, response.UserID, (xElement) => {
						try {
							var subfolderResponse = new Responses.FindSubfolderResponse(xElement);
							// Caches the result even when it is null (not found);
							// SetupDefaultFolderID treats null or empty as unresolved, so this
							// does not block creation.
							DefaultFolderID = subfolderResponse.FolderID;

							callback(subfolderResponse.FolderID, RalmeVexAPIStatus.Success.ToResult());
						}
						catch (Exception e) {
							callback(null, new CloudAPIResult() { Status = (int)RalmeVexAPIStatus.Others, Message = e.Message });
						}
					}, (result) => {
						callback(null, result);
					});
				}
			}
			else {
				callback(null, RalmeVexAPIStatus.NotAuthorized.ToResult());
			}
		}

		void CreateDefaultFolder(FolderIDCallback callback)
		{
			if (tokenResponse != null)
			{
				var response = tokenResponse.Value;

				if (MySyncFolderID == null || MySyncFolderID.Length == 0)
				{
					callback(null, RalmeVexAPIStatus.NoMySyncFolderID.ToResult());
				}
				else
				{
					// The created ID goes only to the callback and is not written to
					// DefaultFolderID, so the next SetupDefaultFolderID searches again.
					api.CreateFolder(response.InfoRelay, MySyncFolderID, "DORMETRO", response.Token, response.UserID, (xElement) => {
						try {
							var folderResponse = new Responses.FolderIDResponse(xElement);
							callback(folderResponse.FolderID, RalmeVexAPIStatus.Success.ToResult());
						}
						catch (Exception e) {
							callback(null, new CloudAPIResult() { Status = (int)RalmeVexAPIStatus.Others, Message = e.Message });
						}
					}, (result) => {
						callback(null, result);
					});
				}
			}
			else {
				callback(null, RalmeVexAPIStatus.NotAuthorized.ToResult());
			}
		}

		#endregion
	}
}
