/*
 * A wizard page that shows one radio button for each certificate usage passed in, with the usage
 * kept in each button's Tag. A shared CheckedChanged handler copies the Tag of the button that
 * raised the event into SelectedCertUsage. GuessSelectedCertUsage can move the selection to the
 * button whose usage shares the most EKUs with a given usage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EvmeDex.Enroll;
using EvmeDex.Ui.Wizardry;

namespace EvmeDex.Ui.Enroll
{
    // страничка выбора области применения сертфиката
    internal class CertUsageSelectionWP : StandardWizardPage
    {
        private readonly RadioButton[] rbCertUsages_;

        public CertUsageSelectionWP(KeyValuePair<CertificateUsage, string>[] certUsages)
        {
            this.SuspendLayout();
            Title = "Назначение сертификата";
            Description = "Выберите область применения сертификата.";
            var flp = new FlowLayoutPanel
            {
                Parent = PageBodyPanel,
                AutoSize = true,
                Padding = new Padding(10),
                FlowDirection = FlowDirection.TopDown
            };

            rbCertUsages_ = new RadioButton[certUsages.Length];

            for (int i = 0; i < certUsages.Length; i++)
            {
                rbCertUsages_[i] = new RadioButton
                {
                    Parent = flp,
                    AutoSize = true,
                    Tag = certUsages[i].Key,
                    Text = certUsages[i].Value
                };

                rbCertUsages_[i].CheckedChanged += CertUsageSelectionRadioButton_CheckedChanged;
                // The handler is attached before the first button is checked, so checking it
                // raises CheckedChanged. SelectedCertUsage therefore holds the first usage as soon
                // as the page is built. With an empty array, no button is checked and the property
                // stays unset.
                if (i == 0)
                    rbCertUsages_[i].Checked = true;
            }

            this.ResumeLayout(false);
        }

        public CertificateUsage SelectedCertUsage
        {
            get;
            private set;
        }

        private void CertUsageSelectionRadioButton_CheckedChanged(object sender, EventArgs args)
        {
            SelectedCertUsage = (CertificateUsage) ((RadioButton) sender).Tag;
        }

        /// <summary>
        /// For each button, this counts how many of its usage's EKUs appear in certUsage.Ekus. A
        /// button is checked only when its count is strictly greater than the best so far. Ties
        /// keep the earlier button, and if no button shares any EKU, the current selection stays as
        /// it is. For example, counts 1, 2, 2 end on the second button.
        /// </summary>
        public void GuessSelectedCertUsage(CertificateUsage certUsage)
        {
            int maximum = 0;
            foreach (var rb in rbCertUsages_)
            {
                int num = 0;
                foreach (var eku in ((CertificateUsage)rb.Tag).Ekus)
                    num += certUsage.Ekus.Contains(eku) ? 1 : 0;
                
                if (num > maximum)
                {
                    rb.Checked = true;
                    maximum = num;
                }
            }
        }
    }
}
