/*
 * Turns a RalmeVexAPIStatus into the forms callers consume: a "code - text" debug string, an
 * exception for non-success, or a CloudAPIResult for callbacks. ToDebugDescription is the only
 * source of text, and the other two methods build on it. Changing its format therefore changes
 * exception messages and result messages alike.
 */
using System;

namespace GalmeNo.RalmeVex.Responses
{
    public static class RalmeVexAPIStatusExtensions
    {
        /// <summary>
        /// Builds "&lt;number&gt; - &lt;text&gt;" from the numeric value and a per-code text, so
        /// FileDoesNotExist gives "219 - " followed by its text. The number comes from the cast,
        /// not the name, so even an unnamed value such as 4 prints as "4 - " plus the fallback
        /// text.
        /// </summary>
        public static string ToDebugDescription(this RalmeVexAPIStatus status)
        {
            string statusDescription;
            switch (status)
            {
                case RalmeVexAPIStatus.Success:
                    statusDescription = "Success";
                    break;
                case RalmeVexAPIStatus.VersionIsNotSupported:
                    statusDescription = "Version is not supported";
                    break;
                case RalmeVexAPIStatus.UserAuthenticationFailed:
                    // These texts mix English and Chinese and end up verbatim in exception
                    // messages and in CloudAPIResult.Message.
                    statusDescription = "驗證帳號/密碼失敗或認證（token）失敗";
                    break;
                case RalmeVexAPIStatus.InvalidPayload:
                    statusDescription = "Payload is not valid";
                    break;
                case RalmeVexAPIStatus.DeveloperAuthenticationFailed:
                    statusDescription = "sid 不存在或 ProgKey 驗證失敗";
                    break;
                case RalmeVexAPIStatus.MalformedXML:
                    statusDescription = "XML Payload 錯誤(不符Well-formed)";
                    break;
                case RalmeVexAPIStatus.ReadOnly:
                    statusDescription = "唯讀權限，無法進行操作";
                    break;
                case RalmeVexAPIStatus.NameIsBlank:
                    statusDescription = "名稱為空白";
                    break;
                case RalmeVexAPIStatus.NameIsTooLong:
                    statusDescription = "名稱長度超過限制";
                    break;
                case RalmeVexAPIStatus.FileAlreadyExists:
                    statusDescription = "欲建立的目錄與同目錄下的子目錄或檔案名稱重複";
                    break;
                case RalmeVexAPIStatus.ParentDoesNotExist:
                    statusDescription = "父目錄(Parent Folder)不存在或已刪除";
                    break;
                case RalmeVexAPIStatus.FileDoesNotExist:
                    statusDescription = "檔案不存在或已刪除";
                    break;
                case RalmeVexAPIStatus.GeneralFileError:
                    statusDescription = "一般檔案錯誤";
                    break;
                case RalmeVexAPIStatus.FileSizeLimitExceeded:
                    statusDescription = "單一檔案超過大小限制";
                    break;
                case RalmeVexAPIStatus.UserOutOfStorage:
                    statusDescription = "用戶之儲存空間已用盡";
                    break;
                case RalmeVexAPIStatus.UserAccountFrozenOrClosed:
                    statusDescription = "用戶的帳號已被凍結或關閉";
                    break;
                case RalmeVexAPIStatus.BadParameters:
                    statusDescription = "上傳參數錯誤(例如：folderid 參數值未傳)";
                    break;
                case RalmeVexAPIStatus.BadChecksum:
                    statusDescription = "輸入參數的檔案 signature(checksum)為空白或與伺服端不相符。客戶端上傳的 latestchecksum(lsg參數)與 DB 中的值不一致。";
                    break;
                case RalmeVexAPIStatus.TransactionIDDoesNotExist:
                    statusDescription = "Transaction ID 不存在";
                    break;
                case RalmeVexAPIStatus.TransactionIDDoesNotMatchFileID:
                    statusDescription = "Transaction ID 與 File ID 不符";
                    break;
                case RalmeVexAPIStatus.BadParameterOperation:
                    statusDescription = "上傳參數的操作要求錯誤(例如：sortby 參數值為-1)";
                    break;
                case RalmeVexAPIStatus.IllegalState:
                    statusDescription = "Illegal state";
                    break;
                case RalmeVexAPIStatus.UnauthorizedRemoteIP:
                    statusDescription = "Unauthorized remote IP";
                    break;
                case RalmeVexAPIStatus.OtpFailed:
                    statusDescription = "OTP 認證失敗。也就是輸入的 User ID / password / OTP 不正確或須使用 OTP 認證卻未輸入 OTP";
                    break;
                case RalmeVexAPIStatus.OtpCredentialLocked:
                    statusDescription = "OTP 服務的 Credential ID 處於 LOCKED 狀態";
                    break;
                case RalmeVexAPIStatus.CaptchaFailed:
                    statusDescription = "CAPTCHA 認證失敗，或密碼輸入錯誤次數已超過系統設定值，使用者必須輸入 CAPTCHA，進行驗證";
                    break;
                case RalmeVexAPIStatus.LicenseUserCountLimitExceeded:
                    statusDescription = "超出 License 允許的用戶帳號數";
                    break;
                case RalmeVexAPIStatus.LicenseStorageLimitExceeded:
                    statusDescription = "安裝了超過 License 允許的硬碟空間";
                    break;
                case RalmeVexAPIStatus.LicenseExpired:
                    statusDescription = "License 已逾使用期限";
                    break;
                case RalmeVexAPIStatus.LicenseInvalid:
                    statusDescription = "不合法的 License 內容(例如無法解開 License file 或數位簽章不符)";
                    break;
                // Codes from 10000 up use their member name as the text.
                case RalmeVexAPIStatus.BadRequestParameters:
                    statusDescription = "BadRequestParameters";
                    break;
                case RalmeVexAPIStatus.NotAuthorized:
                    statusDescription = "NotAuthorized";
                    break;
                case RalmeVexAPIStatus.NoMySyncFolderID:
                    statusDescription = "NoMySyncFolderID";
                    break;
                // Reached by Others (999), UserCancelled, ErrorCancelled and any integer without a
                // named member; for example, (RalmeVexAPIStatus)10003 yields "10003 - " plus this
                // text.
                default:
                    statusDescription = "其他未知錯誤";
                    break;
            }
            // The int cast keeps the server's number visible even when the text is the generic
            // fallback.
            return $"{(int)status} - {statusDescription}";
        }

        /// <summary>
        /// Returns the status unchanged only when it is Success. Otherwise it throws
        /// InvalidOperationException with the debug description as the message, so
        /// FileAlreadyExists gives "214 - " plus its text. Because it can only return Success, the
        /// return value is useful just for chaining calls.
        /// </summary>
        public static RalmeVexAPIStatus ThrowIfNotSuccess(this RalmeVexAPIStatus status)
        {
            if (RalmeVexAPIStatus.Success != status)
                throw new InvalidOperationException(status.ToDebugDescription());
            return status;
        }

        /// <summary>
        /// Packs the status for the callback delegates, with the raw integer in Status and the
        /// debug description in Message, so Success becomes Status 0 with Message "0 - Success".
        /// Unlike ThrowIfNotSuccess it does not throw, so failures reach the caller as data.
        /// </summary>
        public static CloudAPIResult ToResult(this RalmeVexAPIStatus status)
        {
            return new CloudAPIResult()
            {
                Status = (int)status,
                Message = status.ToDebugDescription()
            };
        }
    }
}
