using System;
using System.IO;
using System.Linq;

namespace Core.Model
{
    /// <summary>
    /// One progress report of a job: its step, progress from 0 to 100, and a message.
    /// </summary>
    public class StepInfo
    {
        public int Step { get; set; }

        public double Progress { get; set; }

        public string Message { get; set; }

        public StepInfo<T> To<T>() where T : Enum =>
            new StepInfo<T>((T)Enum.ToObject(typeof(T), Step), Progress, Message);
    }

    /// <summary>
    /// A progress report whose step is one of T's; inner is the inner step this step is made of.
    /// </summary>
    public class StepInfo<T> : StepInfo where T : Enum
    {
        public StepInfo(T step, double progress = 0, string message = null, StepInfo inner = null)
        {
            base.Step = Convert.ToInt32(step);
            Progress = progress;
            Message = message;
            Inner = inner;
        }

        public new T Step => (T)Enum.ToObject(typeof(T), base.Step);

        public StepInfo Inner { get; }
    }

    /// <summary>
    /// Spreads the parts of a job over one step's progress: part i of Count at progress p gives
    /// (i + p / 100) / Count x 100.
    /// </summary>
    public class Prog
    {
        private Prog(CS_MergeTranslateStep step, int count)
        {
            Step = step;
            Count = count;
        }

        public CS_MergeTranslateStep Step { get; }

        public int Count { get; }

        public static Prog Get_CS_MergeTranslateStep(int count) => new Prog(CS_MergeTranslateStep.TranslateFile, count);

        public double GetProgress(int index, double progress) => (index + progress / 100) / Count * 100;
    }

    public static class BasicInfo
    {
        public static LanguageType UiLanguageType { get; set; }
    }

    public static class EngineTypeExtensions
    {
        /// <summary>
        /// The engine's code for a file-name prefix: the name less any character a file name
        /// can't hold.
        /// </summary>
        public static string ToEngineTypeCodeFromName(this string engineType) =>
            new string(engineType.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
    }
}
