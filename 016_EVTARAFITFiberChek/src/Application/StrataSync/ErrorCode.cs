/*
 * Error codes as numbers. None is 0 and the others run from 100 to 120. The values are set by
 * hand, so a value can be renamed without changing its number, and a number must not be reused.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public enum ErrorCode
    {
        None = 0,

        AccessDenied = 100,
        InvalidAccountId = 101,
        InvalidAssetType = 102,
        AssetAlreadyExists = 103,
        AssetLocked = 104,

        EntityTooLarge = 105,
        InvalidUploadID = 106,
        IncompleteBody = 107,

        InternalError = 108,

        InvalidAssetID = 109,

        MethodNotAllowed = 110,

        MissingContentLength = 111,
        MissingRequestBodyError = 112,
        /// <summary>
        /// This value is 120, out of sequence with its neighbours. Converting an int to this enum
        /// goes by number, not by where the member is declared.
        /// </summary>
        MissingSecurityHeader = 120,

        RequestTimeTooSkewed = 113,
        SignatureDoesNotMatch = 114,

        InvalidAssetManagementLicense = 115,
        InvalidTestDataLicense = 116,

        InvalidArtifactID = 117,
        ArtifactUploadConflict = 118,
        InvalidGroupFile = 119,
    }
}
