using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace SelviNia.Utilities
{
    public static class TaskHelper
    {
        /// <summary>
        /// Waits in game time, checking once a frame on the main thread; it always waits at least one
        /// frame.
        /// </summary>
        public static async Task DelayTask(float seconds)
        {
            float endTime = Time.time + seconds;

            do
            {
                await Task.Yield();
            }
            while (Time.time < endTime);
        }

        /// <summary>
        /// Ends cancelled as soon as the source is cancelled, otherwise as the task ends.
        /// </summary>
        public static Task WaitOrCancel(Task task, CancellationTokenSource cancellationTokenSource)
        {
            return task.WaitAsync(cancellationTokenSource.Token);
        }

        /// <summary>
        /// Logs a faulted task; a cancelled one is not an error.
        /// </summary>
        public static async void LogExceptions(Task task)
        {
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }
}
