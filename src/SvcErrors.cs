namespace Brimerel.Xcalibur.Service.Utilities
{
    /// <summary>
    /// Base class of service objects that collect their errors.
    /// </summary>
    public class SvcErrors
    {
    }
}
