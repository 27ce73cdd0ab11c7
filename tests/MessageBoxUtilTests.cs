/*
 * Tests of MessageBoxUtil under Xvfb. A Windows Forms timer, started before the box opens, finds
 * the open box, reads its caption and text, and presses one of its buttons.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace ZalmeFen.Controls.Components.Tests
{
    public class MessageBoxUtilTests
    {
        private string caption;
        private string text;

        /// <summary>
        /// Returns whatever show returns. Caption and text hold what the timer read from the box,
        /// or stay null if no box was ever found.
        /// </summary>
        private DialogResult ShowAndPress(string button, Func<DialogResult> show)
        {
            // Both fields are reset so that values from an earlier test cannot pass for this one.
            caption = text = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The box is taken to be the first open form, so the test relies on no other
                    // form being open.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault();
                    // Until the box appears, each tick returns and the timer tries again 100 ms
                    // later.
                    if (box == null)
                        return;

                    // The timer is stopped at once so that later ticks cannot read or press
                    // anything again.
                    timer.Stop();
                    caption = box.Text;
                    // Mono draws the message itself and keeps it in this field.
                    text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    // Ampersands are stripped because button texts may carry an access-key marker,
                    // so "&No" still matches "No".
                    box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
                };
                // The timer has to start before show, because show blocks until the box closes.
                // The ticks are handled by the box's own message loop while it is open.
                timer.Start();
                return show();
            }
        }

        [Test]
        public void ShowInfoFormatsTheMessageUnderTheApplicationCaption()
        {
            DialogResult result = ShowAndPress("OK", () => MessageBoxUtil.ShowInfo("Saved {0} files", 3));

            Assert.That(caption, Is.EqualTo("ApplicationName"));
            Assert.That(text, Is.EqualTo("Saved 3 files"));
            Assert.That(result, Is.EqualTo(DialogResult.OK));
        }

        [Test]
        public void ShowQuestionOffersTheGivenButtonsAndReturnsThePressedOne()
        {
            DialogResult result = ShowAndPress("No", () => MessageBoxUtil.ShowQuestion("Delete {0}?", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2, "a.txt"));

            Assert.That(text, Is.EqualTo("Delete a.txt?"));
            Assert.That(result, Is.EqualTo(DialogResult.No));
        }

        [Test]
        public void AMessageWithoutArgumentsIsShownUnformatted()
        {
            // The text keeps its literal {0}, so no formatting is applied when no arguments are
            // given. String.Format would throw FormatException on this text with no arguments.
            ShowAndPress("OK", () => MessageBoxUtil.ShowError("Use {0} as a placeholder"));

            Assert.That(text, Is.EqualTo("Use {0} as a placeholder"));
        }
    }
}
