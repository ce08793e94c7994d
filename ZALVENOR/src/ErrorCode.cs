namespace ZALVENOR
{
    /// <summary>
    /// Status codes of the native library. Every call returns Success (0) when it worked; any
    /// other code is reported through SdkException, whose text comes from Error.
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,
    }
}
