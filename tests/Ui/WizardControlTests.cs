/*
 * Tests page navigation in the wizard base control, the dialog that shows details of an unhandled
 * exception, and the file name picker control. The error dialog is handled by a Windows Forms
 * timer on the test's UI thread. The timer finds the open form and closes it while the call that
 * showed it is still waiting.
 */
namespace EvmeDex.Tests.Ui
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using EvmeDex.Ui;
    using EvmeDex.Ui.Wizardry;
    using Xunit;

    /// <summary>Мастер, диалоги и ресурсы 006 и 001.</summary>
    public class WizardControlTests
    {
        /// <summary>
        /// These empty subclasses give the test concrete wizard and page types to build with.
        /// </summary>
        class TestWizard : Wizard
        {
        }

        class TestPage : StandardWizardPage
        {
        }

        public WizardControlTests()
        {
            // Runs StubEnvironment's static setup before any control is created, so HOME and the
            // stub folders point at the temporary root.
            StubEnvironment.Init();
        }

        [Fact]
        public void WizardMovesForwardAndBackUnlessAMoveIsCancelled()
        {
            var wizard = new TestWizard();
            var pages = new WizardPage[] { new TestPage(), new TestPage(), new TestPage() };
            wizard.Pages.AddRange(pages);
            wizard.SelectedPage = pages[0];
            // Adding pages makes the wizard their Owner, including pages that are not selected.
            Assert.Same(wizard, pages[1].Owner);

            wizard.Next();
            Assert.Same(pages[1], wizard.SelectedPage);
            Assert.True(wizard.BackEnabled && wizard.NextEnabled);

            // The handler reads cancel on every move, so changing the local turns cancelling on
            // and off for later moves.
            var cancel = true;
            wizard.BeforeSwitchPages += (sender, e) => e.Cancel = cancel;
            wizard.Next();
            Assert.Same(pages[1], wizard.SelectedPage);

            cancel = false;
            wizard.Back();
            Assert.Same(pages[0], wizard.SelectedPage);
            // On the first page Back is disabled. On the last page, the assertion below expects
            // both buttons to be disabled.
            Assert.False(wizard.BackEnabled);
            wizard.Next();
            wizard.Next();
            Assert.Same(pages[2], wizard.SelectedPage);
            Assert.False(wizard.NextEnabled || wizard.BackEnabled);
        }

        [Fact]
        public void ErrorDetailsHoldTheExceptionChainAndTheEnvironment()
        {
            string message = null, details = null;
            // The timer ticks every 100 ms on the UI thread while the error form is shown. It
            // reads the two text boxes by name and then closes the form, which lets the call below
            // return.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, args) =>
                {
                    var form = Application.OpenForms.OfType<ErrorInfoForm>().FirstOrDefault();
                    if (form == null)
                        return;
                    message = form.Controls.Find("tbxMessage_", true).Single().Text;
                    details = form.Controls.Find("tbxDetails_", true).Single().Text;
                    form.Close();
                };
                timer.Start();
                // Shows the error form for an exception that has an inner exception. The call
                // returns only after the timer has closed the form.
                new UnhandledExceptionHandler(log4net.LogManager.GetLogger(GetType()), false)
                    .LogAndShowExceptionDetails(new InvalidOperationException("внешняя", new ArgumentException("внутренняя")));
            }

            Assert.Contains("внешняя", message);
            Assert.Contains("внутренняя", message);
            Assert.Contains("System.InvalidOperationException", details);
            // Only the first line of the environment text, trimmed, is looked for in the details.
            Assert.Contains(PkiEnvironment.GetEnvironmentInfo().Split('\n')[0].Trim(), details);
        }

        [Fact]
        public void FileNamePickerReportsTheTypedNameAndResets()
        {
            var picker = new FileNamePicker("cer", "Сертификаты|*.cer", "Сертификат");
            var changes = 0;
            picker.FileNameChanged += (sender, args) => changes++;
            // Typing into the picker's single text box sets FileName and raises FileNameChanged.
            // Reset clears the name and raises the event again, which makes two changes in all.
            picker.Controls.OfType<TextBox>().Single().Text = "/tmp/a.cer";
            Assert.Equal("/tmp/a.cer", picker.FileName);
            picker.Reset();
            Assert.Equal(string.Empty, picker.FileName);
            Assert.Equal(2, changes);
        }
    }
}
