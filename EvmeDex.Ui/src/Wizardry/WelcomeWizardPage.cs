/*
 * Concrete welcome page adding nothing to the shared welcome/finish layout.
 */
namespace EvmeDex.Ui.Wizardry {
	using System.Windows.Forms;

	public class WelcomeWizardPage : WelcomeFinishWizardPage {

		public WelcomeWizardPage()
			: base() { }
	}
}
