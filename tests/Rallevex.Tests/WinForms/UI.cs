using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Rallevex.EnterpriseServices;
using Rallevex.WinForms;

namespace Rallevex.Tests.WinForms
{
    /// <summary>
    /// Runs WinForms code as a desktop program does: on an STA thread of its own, in a message
    /// loop. Needs an X display (xvfb-run -a).
    /// </summary>
    internal static class UI
    {
        public static void Run(Action body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("The UI thread did not finish.");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Runs Application.Run(form) and each step on a timer tick of its own, so idle ticks fall
        /// between the steps. The next step's timer is started before a step runs: a step that
        /// blocks in a modal dialog lets the next step run inside the dialog's loop. The form is
        /// closed after the last step.
        /// </summary>
        public static void Loop(Form form, params Action[] steps)
        {
            Exception error = null;
            int next = 0;
            int depth = 0;
            Action schedule = null;
            schedule = () =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += delegate
                {
                    timer.Dispose();
                    if (next == steps.Length || error != null)
                    {
                        if (depth == 0)
                            form.Close();
                        else
                            schedule();
                        return;
                    }
                    Action step = steps[next++];
                    schedule();
                    depth++;
                    try { step(); }
                    catch (Exception e) { error = e; }
                    depth--;
                };
                timer.Start();
            };
            schedule();
            Application.Run(form);
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    internal class TestForm : SpaceForm
    {
        public UISpace Space
        { get { return UISpace; } }

        public DomainSpace Domain
        { get { return DomainSpace; } }

        public CommandManager Commands
        { get { return CommandManager; } }

        /// <summary>
        /// Hands a key press to the form's command keys, as the message loop does for a key
        /// pressed in the target control.
        /// </summary>
        public bool Press(Control target, Keys keys)
        {
            Message message = Message.Create(target.Handle, 0x100, (IntPtr)(int)(keys & Keys.KeyCode), IntPtr.Zero);
            return ProcessCmdKey(ref message, keys);
        }
    }
}
