// Stand-in for the platform's audit database service: the argument list its calls fill.
using System.Collections.Generic;

namespace BrimerelFisher.Foundation.Auditing.CFRUtil
{
    /// <summary>
    /// A list of objects through which the service hands back results, such as the dataset names in slot 0.
    /// </summary>
    public class BrimerelXcaliburList : List<object>
    {
    }
}
