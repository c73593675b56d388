/*
 * Lists the numeric status codes that responses carry. ElementStatusCode casts the parsed integer
 * straight to this enum, so each explicit value must match the number received, and numbers with
 * no member still cast without error.
 */
namespace GalmeNo.RalmeVex.Responses
{
    public enum RalmeVexAPIStatus
    {
        Success                   = 0,
        VersionIsNotSupported     = 1,
        UserAuthenticationFailed  = 2,
        InvalidPayload            = 3,
        DeveloperAuthenticationFailed = 5,
        MalformedXML              = 12,

        ReadOnly                  = 200,

        NameIsBlank               = 211,
        NameIsTooLong             = 213,
        FileAlreadyExists         = 214,
        ParentDoesNotExist        = 218,
        FileDoesNotExist          = 219,
        GeneralFileError          = 220,
        FileSizeLimitExceeded     = 221,
        UserOutOfStorage          = 224,
        UserAccountFrozenOrClosed = 226,
        /// <summary>
        /// Declared after 226 but valued 225; declaration order has no effect, only the number
        /// counts.
        /// </summary>
        BadParameters             = 225,

        BadChecksum                     = 250,
        TransactionIDDoesNotExist       = 251,
        TransactionIDDoesNotMatchFileID = 252,

        BadParameterOperation           = 235,

        IllegalState              = 501,
        UnauthorizedRemoteIP      = 502,
        OtpFailed                 = 504,
        OtpCredentialLocked       = 505,
        CaptchaFailed             = 508,

        LicenseUserCountLimitExceeded = 994,
        LicenseStorageLimitExceeded   = 995,
        LicenseExpired                = 996,
        LicenseInvalid                = 997,

        /// <summary>
        /// ToDebugDescription has no case for this member, UserCancelled or ErrorCancelled, so all
        /// three get the generic fallback text.
        /// </summary>
        Others                         = 999,

        BadRequestParameters          = 10000,
        NotAuthorized                 = 10001,
        NoMySyncFolderID              = 10002,
        UserCancelled                 = 10003,
        ErrorCancelled                = 10004,
    }
}
