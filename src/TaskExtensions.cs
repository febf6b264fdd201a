using System;
using System.Threading.Tasks;

namespace Brimerel.Xcalibur.Service.Utilities
{
    /// <summary>
    /// Extensions that run a task without the caller waiting for it.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Awaits the task in the background, hands its exception to onException, then calls
        /// onCompleted whether it succeeded or failed.
        /// </summary>
        public static async void FireAndForget(this Task task, Action<Exception> onException, bool continueOnCapturedContext, Action onCompleted)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex)
            {
                onException?.Invoke(ex);
            }
            onCompleted?.Invoke();
        }
    }
}
