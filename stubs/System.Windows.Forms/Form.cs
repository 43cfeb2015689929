// Stand-in for System.Windows.Forms.Form, written from this repo's calls only: there is no
// Windows Forms on Linux, so a form opens no window. It only keeps whether it is shown and lets
// Application.Run wait until it is closed.
using System;
using System.Threading;

namespace System.Windows.Forms
{
    /// <summary>
    /// A form without a window.
    /// </summary>
    public class Form : IDisposable
    {
        private readonly ManualResetEvent m_closed = new ManualResetEvent(false);

        /// <summary>
        /// True between <see cref="Show"/> and <see cref="Close"/>.
        /// </summary>
        public bool Visible { get; private set; }

        internal WaitHandle ClosedHandle
        {
            get { return m_closed; }
        }

        public void Show()
        {
            Visible = true;
        }

        /// <summary>
        /// Hides the form and ends the <see cref="Application.Run"/> waiting for it.
        /// </summary>
        public void Close()
        {
            Visible = false;
            m_closed.Set();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the form.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }
    }
}
