using System;

namespace Rallevex.Utils
{
    /// <summary>
    /// Event data carrying a text message for the current step.
    /// </summary>
    public class Progress2EventArgs : EventArgs
    {
        readonly string m_curStepMessage;

        public Progress2EventArgs(string message)
        {
            this.m_curStepMessage = message;
        }

        public string CurStepMessage { get { return this.m_curStepMessage; } }
    }

}
