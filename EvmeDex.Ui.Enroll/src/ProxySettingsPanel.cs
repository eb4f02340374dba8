/*
 * Lets the user choose how a web proxy is used (none, automatic or manual) and edit the host, port
 * and credentials for manual mode, all exposed as one WebProxySettings value. Each radio button
 * carries its WebProxyMode in Tag. UpdateSelectedMode remembers the checked button in rbChecked_
 * and enables the nested manual panel only for user-defined mode. The Settings getter builds a new
 * settings object from the controls, and the setter pushes one back into them. The nested panel
 * owns the address and authentication inputs and validates the port range.
 */
using System.Windows.Forms;
using EvmeDex.Configuration;

namespace EvmeDex.Ui.Enroll
{
	internal class ProxySettingsPanel : StretchedTableLayoutPanel
	{
		private readonly UserDefinedProxySettingsPanel pnlUserSettings_;
		private RadioButton rbModeDisabled_;
		private RadioButton rbModeAutomatic_;
		private RadioButton rbModeUserDefined_;
		/// <summary>
		/// The checked button, whose Tag becomes the mode that Settings returns. It starts as the
		/// disabled-mode button, which matches that button's initial Checked state.
		/// </summary>
		private RadioButton rbChecked_;

		public ProxySettingsPanel()
			: base(1, 0)
		{
			Padding = new Padding(2);

			SetupModeSelectionRadioButtons();
			// Created after the radio buttons so it sits below them in the single column. It
			// starts disabled because the initial mode is Disabled.
			pnlUserSettings_ = new UserDefinedProxySettingsPanel
			{
				Parent = this,
				Margin = new Padding(20, 8, 2, 2),
				Enabled = false
			};
		}

		private void SetupModeSelectionRadioButtons()
		{
			var rbMargin = new Padding(3, 3, 3, 0);

			rbModeDisabled_ = new RadioButton
			{
				Parent = this,
				AutoSize = true,
				Margin = rbMargin,
				Tag = WebProxyMode.Disabled,
				Text = "Не использовать прокси",
				Checked = true
			};

			rbModeAutomatic_ = new RadioButton
			{
				Parent = this,
				AutoSize = true,
				Margin = rbMargin,
				Tag = WebProxyMode.Automatic,
				Text = "Использовать автоматические настройки",
			};

			rbModeUserDefined_ = new RadioButton
			{
				Parent = this,
				AutoSize = true,
				Margin = rbMargin,
				Tag = WebProxyMode.UserDefined,
				Text = "Использовать ручные настройки",
			};

			rbModeDisabled_.CheckedChanged += UpdateSelectedMode;
			rbModeAutomatic_.CheckedChanged += UpdateSelectedMode;
			rbModeUserDefined_.CheckedChanged += UpdateSelectedMode;

			rbChecked_ = rbModeDisabled_;
		}

		private void UpdateSelectedMode(object sender, System.EventArgs e)
		{
			// CheckedChanged fires both for a button being unchecked and for one being checked,
			// and only a checked sender is recorded.
			var rb = (RadioButton)sender;
			if (rb.Checked)
			{
				rbChecked_ = rb;
			}

			pnlUserSettings_.Enabled = rbModeUserDefined_.Checked;
		}

		public WebProxySettings Settings
		{
			get
			{
				var userPort = pnlUserSettings_.PortTextBox.Text;
				// An empty port box maps to 0, and any other text goes through int.Parse.
				var port = !string.IsNullOrEmpty(userPort) ? int.Parse(userPort) : 0;
				return new WebProxySettings
				{
					Mode = (WebProxyMode) rbChecked_.Tag,
					Host = pnlUserSettings_.HostTextBox.Text,
					Port = port,
					UserName = pnlUserSettings_.NeedAuthCheckBox.Checked ? pnlUserSettings_.UserNameTextBox.Text : string.Empty,
					Password = pnlUserSettings_.NeedAuthCheckBox.Checked ? pnlUserSettings_.PasswordTextBox.Text : string.Empty,
				};
			}

			set
			{
				switch (value.Mode)
				{
					case WebProxyMode.Disabled:
						rbModeDisabled_.Checked = true;
						break;

					case WebProxyMode.UserDefined:
						rbModeUserDefined_.Checked = true;
						break;

					// Automatic, and any mode value not listed above, selects the automatic
					// button.
					default:
						rbModeAutomatic_.Checked = true;
						break;
				}

				pnlUserSettings_.HostTextBox.Text = value.Host;
				// A port of 0 is shown as "0", not as an empty box.
				pnlUserSettings_.PortTextBox.Text = value.Port.ToString();

				// An empty user name leaves the authentication checkbox and credential boxes as
				// they were, without clearing them.
				if (!string.IsNullOrEmpty(value.UserName))
				{
					pnlUserSettings_.NeedAuthCheckBox.Checked = true;
					pnlUserSettings_.UserNameTextBox.Text = value.UserName;
					pnlUserSettings_.PasswordTextBox.Text = value.Password;
				}
			}
		}

		private class UserDefinedProxySettingsPanel : FlowLayoutPanel
		{
			private FlowLayoutPanel pnlAuth_;

			public UserDefinedProxySettingsPanel()
			{
				AutoSize = true;
				Margin = Padding.Empty;
				Padding = Padding.Empty;
				FlowDirection = FlowDirection.TopDown;
				WrapContents = false;

				SetupAddressPanel();

				NeedAuthCheckBox = new CheckBox
				{
					Parent = this,
					AutoSize = true,
					Text = "Требуется аутентификация",
					Checked = false,
					Margin = new Padding(2, 12, 0, 4)
				};

				// pnlAuth_ is created by SetupAuthPanel on the next line, before any user click
				// can raise this handler.
				NeedAuthCheckBox.CheckedChanged += (sender, args) => pnlAuth_.Enabled = NeedAuthCheckBox.Checked;
				SetupAuthPanel();
			}

			private void SetupAddressPanel()
			{
				var pnlAddress = new FlowLayoutPanel
				{
					Parent = this,
					AutoSize = true,
					Margin = Padding.Empty,
					FlowDirection = FlowDirection.LeftToRight,
				};

				new CaptionLabel("Адрес:", pnlAddress, new Padding(0, 0, 0, 2));

				HostTextBox = new TextBox
				{
					Parent = pnlAddress,
					Margin = Padding.Empty,
					Width = 150
				};

				new CaptionLabel("Порт:", pnlAddress, new Padding(8, 0, 0, 2));
				PortTextBox = new TextBox
				{
					Parent = pnlAddress,
					Margin = new Padding(0, 0, 20, 0),
					Width = 40,
					MaxLength = 5
				};
				
				var portErrorProvider = new ErrorProvider { BlinkRate = 300 };
				// Rejects non-numbers and values outside 0–65535. Setting Cancel keeps focus in
				// the box while the error provider blinks the message, and a valid value clears it
				// with a null error. For example, "70000" fits MaxLength 5 and parses, but fails
				// the upper bound.
				PortTextBox.Validating += (sender, args) =>
					{
						int number;
						string error = null;
						if (!int.TryParse(PortTextBox.Text, out number) || number < 0 || number > 65535)
						{
							args.Cancel = true;
							error = "Номер порта должен быть числом в диапазоне от 0 до 65535.";
						}

						portErrorProvider.SetError((Control) sender, error);
					};
			}

			private void SetupAuthPanel()
			{
				// Starts disabled to match the authentication checkbox, which starts unchecked.
				pnlAuth_ = new FlowLayoutPanel
				{
					Parent = this,
					AutoSize = true,
					Margin = Padding.Empty,
					FlowDirection = FlowDirection.LeftToRight,
					WrapContents = false,
					Enabled = false
				};

				new CaptionLabel("Имя пользователя:", pnlAuth_, new Padding(0, 0, 0, 2));
				UserNameTextBox = new TextBox { Parent = pnlAuth_, Margin = Padding.Empty, Width = 150 };

				new CaptionLabel("Пароль:", pnlAuth_, new Padding(8, 0, 0, 2));
				PasswordTextBox = new TextBox { Parent = pnlAuth_, Margin = Padding.Empty, Width = 120, UseSystemPasswordChar = true };
			}

			public TextBox HostTextBox { get; private set; }

			public TextBox PortTextBox { get; private set; }

			public TextBox UserNameTextBox { get; private set; }

			public TextBox PasswordTextBox { get; private set; }

			public CheckBox NeedAuthCheckBox { get; private set; }
		}
	}
}
