namespace Rallevex.Utils
{
    /// <summary>
    /// Adds the current step number and total step count to the step message; neither number is
    /// checked against the other.
    /// </summary>
    public class ProgressEventArgs : Progress2EventArgs
    {
        readonly int curStep;
        readonly int stepCount;
        public ProgressEventArgs(int curStep, int stepCount, string curStepMessage)
            : base(curStepMessage)
        {
            this.curStep = curStep;
            this.stepCount = stepCount;
        }

        public int CurStep { get { return this.curStep; } }

        public int StepCount { get { return this.stepCount; } }
    }
}
