namespace Brimerel.Xcalibur.Service.Contracts.Constants
{
    /// <summary>
    /// The codes that registering an application session gives back.
    /// </summary>
    public enum AdaptorResults
    {
        /// <summary>
        /// The session is registered and records can be stored.
        /// </summary>
        DoNothing = 0,

        /// <summary>
        /// The service is being checked; the call counts as done.
        /// </summary>
        CheckVerificationProbe = 1
    }
}
