// Stand-in for System.Windows.Forms.MessageBox, written from this repo's calls only: there is no
// Windows Forms on Linux, so the message goes to standard error.
using System;

namespace System.Windows.Forms
{
    /// <summary>
    /// Shows messages to the user.
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// Writes the text to standard error.
        /// </summary>
        public static void Show(string text)
        {
            Console.Error.WriteLine(text);
        }
    }
}
