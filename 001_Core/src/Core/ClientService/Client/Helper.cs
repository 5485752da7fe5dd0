using System;
using System.Threading.Tasks;
using Core.Model;

namespace Core.ClientService.Client
{
    internal static class Helper
    {
        /// <summary>
        /// Does nothing when no callback is set; otherwise converts the step to the typed form
        /// before invoking.
        /// </summary>
        public static async Task InvokeStep<T>(this Func<StepInfo<T>, Task> func, StepInfo step)
            where T : Enum
        {
            if (func == null)
            {
                return;
            }

            await func.Invoke(step.To<T>());
        }
    }
}
