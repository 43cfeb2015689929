// Stand-in for System.Windows.Forms.Application, written from this repo's calls only: there is no
// message loop, Run just blocks until the form is closed or Exit is called.
using System;
using System.Threading;

namespace System.Windows.Forms
{
    /// <summary>
    /// Runs a form until it is closed or the application exits.
    /// </summary>
    public static class Application
    {
        private static readonly ManualResetEvent m_exit = new ManualResetEvent(false);

        /// <summary>
        /// Shows the form and blocks until it is closed or <see cref="Exit"/> is called.
        /// </summary>
        public static void Run(Form mainForm)
        {
            mainForm.Show();
            WaitHandle.WaitAny(new WaitHandle[] { m_exit, mainForm.ClosedHandle });
        }

        /// <summary>
        /// Ends every <see cref="Run"/>, including one started after this call, so a form shown
        /// late on another thread cannot keep the process alive.
        /// </summary>
        public static void Exit()
        {
            m_exit.Set();
        }
    }
}
