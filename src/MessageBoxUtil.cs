/*
 * Shows Windows Forms message boxes for errors, questions, warnings and information, each kind
 * tied to one icon and most defaulting to the first button. Every overload ends in the private
 * Show, which supplies the caption and the right-to-left options. Overloads that take args first
 * format the message in the current culture.
 */
using System.Globalization;
using System.Windows.Forms;

namespace ZalmeFen.Controls.Components
{
    public static class MessageBoxUtil
    {
        /// <summary>
        /// Recomputed on every call from the current UI culture. Right-to-left cultures get
        /// right-aligned, right-to-left reading text; all others get no options (0).
        /// </summary>
        private static MessageBoxOptions Options
        {
            get
            {
                if (!CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                    return 0;
                else
                    return (MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }

        private static string FormatString(string message, params object[] args)
        {
            // Composite formatting: "Saved {0} files" with 3 gives "Saved 3 files". Literal braces
            // in such messages must be doubled, or string.Format throws FormatException.
            return string.Format(CultureInfo.CurrentCulture, message, args);
        }

        private static DialogResult Show(string message, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // Every box carries the same literal caption string.
            return MessageBox.Show(message, "ApplicationName", buttons, icon, defaultButton, Options);
        }

        public static DialogResult ShowError(string message)
        {
            return Show(message, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// A call to ShowError with only a message binds to the overload above, so that message is
        /// shown unformatted and braces in it need no escaping.
        /// </summary>
        public static DialogResult ShowError(string message, params object[] args)
        {
            return Show(FormatString(message, args), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowQuestion(string message, MessageBoxButtons buttons)
        {
            return Show(message, buttons, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowQuestion(string message, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, params object[] args)
        {
            // Formats first, then defers to the overload below, so the icon and default button are
            // chosen in one place.
            return ShowQuestion(FormatString(message, args), buttons, defaultButton);
        }

        public static DialogResult ShowQuestion(string message, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
        {
            return Show(message, buttons, MessageBoxIcon.Question, defaultButton);
        }

        public static DialogResult ShowQuestion(string message, MessageBoxButtons buttons, params object[] args)
        {
            return Show(FormatString(message, args), buttons, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowWarning(string message)
        {
            return Show(message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowWarning(string message, params object[] args)
        {
            return Show(FormatString(message, args), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowWarning(string message, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
        {
            return Show(message, buttons, MessageBoxIcon.Exclamation, defaultButton);
        }

        public static DialogResult ShowInfo(string message)
        {
            return Show(message, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowInfo(string message, params object[] args)
        {
            return Show(FormatString(message, args), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }
    }
}
