namespace QUALAREN
{
    public enum SpeedGuideTestResult
    {
        // these values are written to speed test report file
        Success = 1,
        /// <summary>
        /// Numbers are persisted in reports, so keep existing values unchanged.
        /// </summary>
        Error,
        TimeOut,
        Cancelled
    }
}
