/*
 * Exposes bundled icons and bitmaps from the Resources class as static read-only fields, so UI
 * code reads each image through one named field. Status and command images sit in a nested class
 * of their own.
 */
using System.Drawing;

namespace EvmeDex.Ui.Resources
{
    public static class ImageResources
    {
        /// <summary>
        /// Gets the standard EvmeDex icon as an Icon object
        /// </summary>
        public static readonly Icon EvmeDexIcon = Resources.EvmeDex;

        /// <summary>
        /// Each field is read from Resources once, when the class is first used, and every caller
        /// then gets that same Bitmap object, so disposing it affects all users.
        /// </summary>
        public static readonly Bitmap HelpIcon = Resources.HelpIcon;
        public static readonly Bitmap SettingsIcon = Resources.SettingsIcon;
        public static readonly Bitmap RequestWizardWelcomeImage = Resources.Request;
        public static readonly Bitmap RequestWizardHeaderImage = Resources.RequestIcon;
        public static readonly Bitmap CertificateEnrollmentWizardHeaderImage = Resources.EvmeDexIcon48x48;
        public static readonly Bitmap AboutFormImage = Resources.EvmeDexIcon80x80;
        public static readonly Bitmap HintQuestionMark = Resources.SmallGreenQuestion;
        /// <summary>
        /// Its fields load on first use of this nested class itself, not when ImageResources is
        /// first used.
        /// </summary>
        public static class Cpuc
        {
            public static readonly Bitmap FailedStatusIcon = Resources.FailedStatus;
            public static readonly Bitmap PendingStatusIcon = Resources.PendingStatus;
            public static readonly Bitmap PostponedStatusIcon = Resources.PostponedStatus;
            public static readonly Bitmap RejectedStatusIcon = Resources.RejectedStatus;
            public static readonly Bitmap SatisfiedStatusIcon = Resources.SatisfiedStatus;
            public static readonly Bitmap HelpCommandIcon = Resources.HelpCommand;
            public static readonly Bitmap NewCommandIcon = Resources.NewCommand;
            public static readonly Bitmap OpenCommandIcon = Resources.OpenCommand;
            public static readonly Bitmap RunCommandIcon = Resources.RunCommand;
            public static readonly Bitmap SaveCommandIcon = Resources.SaveCommand;

        }
    }
}
