/*
 * A wizard page where the user picks a token reader from a list that can be refreshed; Next is
 * enabled only while a reader is selected. When moving forward, OnBeforeSwitchPages checks that a
 * token is connected and reads its ID into SelectedTokenId. The page switch is cancelled whenever
 * no ID results. If the token has no ID and InitState allowed initialization, the user is asked
 * whether to initialize it. Initialization retries with a PIN entered in a dialog until it
 * succeeds or the user cancels. Until InitState or the refresh button runs, the list is empty and
 * initialization is off.
 */
using System;
using System.Windows.Forms;
using log4net;
using EvmeDex.Enroll;
using EvmeDex.Ui.Wizardry;

namespace EvmeDex.Ui.Enroll.V3
{
    internal class TokenSelectionWP : StandardWizardPage
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TokenSelectionWP));

        /// <summary>
        /// Set only by InitState. When false, an uninitialized token produces a warning and blocks
        /// the switch.
        /// </summary>
        private bool initializeTokenIfNecessary_;

        private readonly TokenReaderListBox lbxTokenReader_;

        /// <summary>
        /// Null until the first refresh; after that, an empty string means no usable token.
        /// </summary>
        public string SelectedTokenId { get; private set; }

        public TokenSelectionWP() : base(BodyContentStyle.Default)
        {
            SuspendLayout();

            Title = "Выбор ключевого носителя";

            var pageContentPanel = new StretchedTableLayoutPanel(1, 0)
            {
                Parent = PageBodyPanel,
                Padding = new Padding(10),
            };

            new PaddedLabel(pageContentPanel, "Подключите к компьютеру и выберите из списка ключевой носитель, полученный вами\r\nв сервисном центре Отчёт-Плюс:",
                new Padding(0, 0, 0, 8));

            var localControlsLayoutPanel = new StretchedTableLayoutPanel(2, 1)
            {
                Parent = pageContentPanel
            };

            localControlsLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // The reader list takes the remaining width, and the refresh button gets a fixed
            // 144-pixel column.
            localControlsLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 144));

            lbxTokenReader_ = new TokenReaderListBox()
            {
                Parent = localControlsLayoutPanel
            };
            
            lbxTokenReader_.SelectedValueChanged += (sender, args) => 
            {
                // Owner is null until the page is attached to a wizard, so selection changes
                // before that leave the Next button alone.
                if (this.Owner != null)
                {
                    Owner.NextEnabled = lbxTokenReader_.SelectedTokenReader != null;
                }
            };
            
            new Button()
            {
                Parent = localControlsLayoutPanel,
                AutoSize = true,
                Margin = new Padding(4, 0, 4, 0),
                Text = "Обновить список"
            }.Click += (sender, e) => RefreshTokenReadersList();

            ResumeLayout(false);
        }

        public void InitState(bool initializeTokenIfNecessary)
        {
            initializeTokenIfNecessary_ = initializeTokenIfNecessary;
            RefreshTokenReadersList();
        }

        private void RefreshTokenReadersList()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The previous ID is reset so a stale value cannot outlive a refresh. The cursor
                // is restored in finally even if enumeration throws.
                SelectedTokenId = string.Empty;
                lbxTokenReader_.Clear();
                lbxTokenReader_.Fill(TokenReaderEnumerator.Enumerate(true));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        public override void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e)
        {
            // Going back needs no token, so the checks and warnings are skipped.
            if (e.OldIndex > e.NewIndex)
            {                
                return;
            }

            string errorMessage = string.Empty;
            SelectedTokenId = string.Empty;

            // Relies on a reader being selected; the selection handler above enables Next only in
            // that case.
            if (!lbxTokenReader_.SelectedTokenReader.IsTokenConnected())
            {
                errorMessage = "Ключевой носитель не подключен к выбранному считывателю.";
            }
            else
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    SelectedTokenId = lbxTokenReader_.SelectedTokenReader.ReadTokenId();
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }

                // A null or empty ID is treated as an uninitialized token.
                if (string.IsNullOrEmpty(SelectedTokenId))
                {
                    if (initializeTokenIfNecessary_ == false)
                    {
                        errorMessage = "Ключевой носитель не инициализирован.";
                    }
                    else
                    {
                        // Answering No leaves both SelectedTokenId and errorMessage empty, so the
                        // switch is cancelled without a warning.
                        DialogResult dr = MessageBox.Show(this, "Выбранный ключевой носитель не инициализирован.\r\nХотите его проинициализировать?", "Предупреждение", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (dr == DialogResult.Yes)
                        {
                            SelectedTokenId = InitializeToken();
                        }
                    }
                }
            }

            // Cancellation depends only on the ID, and the warning only on errorMessage. A failed
            // initialization cancels with no extra warning here, because InitializeToken has
            // already shown its error.
            e.Cancel = string.IsNullOrEmpty(SelectedTokenId);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                ShowWarning(errorMessage);
            }
        }

        private string InitializeToken()
        {
            // The first attempt uses the configured default user PIN; the user is prompted only
            // after a wrong-PIN failure.
            string pinCode = Config.DefaultRutokenUserPinCode;

            // Loops until initialization returns, the PIN dialog is cancelled, or some other error
            // occurs. Each wrong PIN triggers a retry with the newly entered one.
            while (true)
            {
                try
                {
                    // The inner finally restores the cursor before either catch below shows a
                    // dialog.
                    Cursor.Current = Cursors.WaitCursor;
                    try
                    {
                        return lbxTokenReader_.SelectedTokenReader.InitializeToken(pinCode);
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
                catch (WrongPinCodeException)
                {
                    QueryPinCodeDialog dialog = new QueryPinCodeDialog();
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return string.Empty;
                    }

                    pinCode = dialog.PinCode;
                }
                catch (Exception e)
                {
                    // Any other failure is logged and shown, then returned as an empty ID so the
                    // caller cancels the page switch.
                    Log.Error("В процессе инициализации ключевого носителя произошла ошибка:", e);
                    ErrorInfoForm.ShowException("В процессе инициализации ключевого носителя произошла ошибка:", e, this);
                    return string.Empty;
                }
            }
        }
    }
}
