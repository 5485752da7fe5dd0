/*
 * Extension methods that let a progress callback of type Func<StepInfo<T>, Task> be called without
 * null checks. Each path returns at once when the callback is null; otherwise it builds a
 * StepInfo<T> and awaits the callback. The overloads chain into the four-argument SetAsync, which
 * copies the inner step's message and keeps the inner StepInfo attached.
 */
using System;
using System.Threading.Tasks;
using Core.Model;

namespace Core.ClientService.Client
{
    internal static class Helper
    {
        public static async Task InvokeStep<T>(this Func<StepInfo<T>, Task> func, StepInfo step)
            where T : Enum
        {
            if (func == null)
            {
                return;
            }

            await func.Invoke(step.To<T>());
        }

        public static async Task SetAsync<T>(this Func<StepInfo<T>, Task> func, T step, double progress)
            where T : Enum
        {
            if (func == null)
            {
                return;
            }

            await func.Invoke(new StepInfo<T>(step, progress));
        }

        public static async Task SetAsync<T>(this Func<StepInfo<T>, Task> func, T step, StepInfo inner)
            where T : Enum
        {
            // The outer progress is taken from the inner step. inner is read before the null check
            // on func runs, so inner must not be null even when func is.
            await func.SetAsync(step, inner.Progress, inner);
        }

        public static async Task SetAsync<T>(this Func<StepInfo<T>, Task> func, T step, double progress, StepInfo inner)
            where T : Enum
        {
            if (func == null)
            {
                return;
            }

            await func.Invoke(new StepInfo<T>(step, progress, inner.Message, inner));
        }

        public static async Task SetAsync<T>(this Func<StepInfo<T>, Task> func, T step, int innerStep, double progress, string message)
            where T : Enum
        {
            // Wraps the bare inner values in a new StepInfo. The same progress value goes to both
            // the outer and the inner step; for example, 0.4 is reported at both levels.
            await func.SetAsync(step, progress,
                new StepInfo { Step = innerStep, Progress = progress, Message = message });
        }

        /// <summary>
        /// Reports part index of prog.Count, at the inner step's progress, as prog's step.
        /// </summary>
        public static async Task SetAsync(this Func<StepInfo<CS_MergeTranslateStep>, Task> func, Prog prog, int index, StepInfo inner)
        {
            await func.SetAsync(prog.Step, prog.GetProgress(index, inner.Progress), inner);
        }
    }
}
