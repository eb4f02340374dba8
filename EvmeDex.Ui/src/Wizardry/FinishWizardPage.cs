/*
 * Concrete finish page adding nothing to the shared welcome/finish layout.
 */
namespace EvmeDex.Ui.Wizardry {
	using System.Windows.Forms;

	public class FinishWizardPage : WelcomeFinishWizardPage {

		public FinishWizardPage()
			: base() { }
	}
}
