/*
 * Builds a dialog that shows or collects the reason a request was refused, using a multiline text
 * box above Save and Cancel buttons. The allowEdit flag sets the mode. When it is true, the text
 * is editable and a drop-down of canned reasons sits above the buttons; picking one replaces the
 * text through RejectionReason, and Save is enabled only while the text is non-empty. When it is
 * false, the text is read-only, Save is hidden and focus starts on Cancel. RejectionReason is the
 * one read/write path to the text, and every write normalizes line breaks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvmeDex.Ui.Resources;

namespace EvmeDex.Ui
{
	[DesignerCategory("NotDesignable")]
	public class RejectionReasonForm : DialogForm
	{
		/// <summary>
		/// Holds the reason text: RejectionReason reads and writes it, and its TextChanged handler
		/// keeps Save's enabled state in step with it.
		/// </summary>
		private readonly TextBox tbxReason_;

		public RejectionReasonForm(bool allowEdit)
		{
			Padding = new Padding(10);
			MinimumSize = new Size(500, 250);
			Text = "Причина отказа УЦ";
			// Layout stays suspended while the child controls are created and docked, and is
			// resumed once at the end of the constructor.
			SuspendLayout();

			// This is added first and docked Fill, so the Bottom-docked panels added after it take
			// their space first and the text box fills what remains.
			tbxReason_ = new TextBox
			{
				Parent = this,
				Dock = DockStyle.Fill,
				WordWrap = true,
				Multiline = true,
				ReadOnly = !allowEdit,
				AcceptsReturn = allowEdit,
				ScrollBars = ScrollBars.Vertical,
				BorderStyle = BorderStyle.FixedSingle
			};

			// Adds a Ctrl+A select-all shortcut to the multiline box; it is attached in both
			// read-only and edit modes.
			tbxReason_.KeyDown += (sender, e) =>
				{
					if (e.Control && e.KeyCode == Keys.A)
						((TextBox)sender).SelectAll();
				};

			// The template picker exists only in edit mode; in read-only mode the form has just
			// the text and the button row.
			if (allowEdit)
			{
				StretchedTableLayoutPanel bottomPanel = new StretchedTableLayoutPanel(1, 1)
				{
					Parent = this,
					Dock = DockStyle.Bottom,
					Padding = new Padding(0, 4, 0, 0)
				};

				var cmbxTemplates = new TemplateComboBox
				{
					Parent = bottomPanel
				};
				// This is subscribed after the combo box constructor has already selected its
				// prompt, so that initial selection does not overwrite the reason. Later picks
				// replace the whole text rather than appending, and the TextChanged that follows
				// enables Save.
				cmbxTemplates.SelectedValueChanged += (sender, args) =>
				{
					RejectionReason = (string)cmbxTemplates.SelectedItem;
				};
			}

			// Added last with Dock Bottom, so it sits at the very bottom, below the template panel
			// when that panel exists.
			var buttonPanel = new StretchedTableLayoutPanel(1, 1)
			                  	{
			                  		Parent = this,
			                  		Dock = DockStyle.Bottom
			                  	};

			var flow = new FlowLayoutPanel
			           	{
			           		Parent = buttonPanel,
			           		AutoSize = true,
			           		Margin = new Padding(0, 8, 0, 0),
			           		Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
			           		FlowDirection = FlowDirection.LeftToRight
			           	};

			// Save starts disabled until the TextChanged handler sees text, and it is invisible in
			// read-only mode, which leaves only Cancel.
			Button btnSave = new Button
			{
				Parent = flow,
				AutoSize = true,
				Margin = new Padding(0, 0, 4, 0),
				DialogResult = DialogResult.OK,
				Text = "Сохранить",
				Enabled = false,
				Visible = allowEdit
			};
			// In edit mode AcceptsReturn is on, so Enter inside the text box inserts a line break
			// instead of triggering Save.
			AcceptButton = btnSave;

			var btnCancel = new Button
			{
				Parent = flow,
				AutoSize = true,
				Margin = Padding.Empty,
				DialogResult = DialogResult.Cancel,
				Text = "Отмена"
			};
			CancelButton = btnCancel;

			// Example: typing one character makes RejectionReason non-empty and enables Save, and
			// deleting all the text disables it again.
			tbxReason_.TextChanged += (sender, args) =>
			                          	{
											btnSave.Enabled = !String.IsNullOrEmpty(RejectionReason);
			                          	};

			// Edit mode starts with the cursor in the text; read-only mode focuses Cancel, because
			// Save is hidden there.
			ActiveControl = allowEdit ? tbxReason_ : (Control)btnCancel;
			ResumeLayout();
		}

		/// <summary>
		/// Writes go through NormalizeNewLineCharacters, so "\n" breaks from templates or callers
		/// become Environment.NewLine. A null value is not accepted, because the regex replace
		/// throws on null input.
		/// </summary>
		public string RejectionReason
		{
			get { return tbxReason_.Text; }
			set { tbxReason_.Text = value.NormalizeNewLineCharacters(); }
		}

		/// <summary>
		/// DropDownList style means the user can only pick listed items, and Append autocomplete
		/// over those items lets typing jump to a matching entry.
		/// </summary>
		private class TemplateComboBox : ComboBox
		{
			/// <summary>
			/// This prompt is also one of the items, because a DropDownList combo box only displays
			/// text that matches an item.
			/// </summary>
			private const string WelcomeText = "Выберите шаблон причины отказа...";

			public TemplateComboBox()
			{
				Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				Margin = Padding.Empty;

				MaxDropDownItems = 40;
				DropDownStyle = ComboBoxStyle.DropDownList;
				AutoCompleteSource = AutoCompleteSource.ListItems;
				AutoCompleteMode = AutoCompleteMode.Append;

				Items.AddRange(new[]
				               	{
				               		"В поле Город 'г.' не ставится.",
				               		"В поле Организация указывайте имя и отчество предпринимателя полностью.",
				               		"В разделе Паспортные данные владельца сертификата укажите поле Где выдан паспорт.",
				               		"Для ИП, ЧП и ПБОЮЛ КПП должен быть: первые четыре цифры - код налоговой, куда отчитывается предприниматель, и пять нулей",
				               		"Для получения сертификата Вам необходимо изменить один из параметров (например, убрать КПП в поле Общее имя).",
				               		"Если владелец сертификата является иностранным гражданином указывается фиктивный ИНН 12 нулей.",
				               		"Если ИП является владельцем сертификата, то ИНН должны совпадать.",
				               		"Заполните поле Общее имя сертификата как поле Организация.",
				               		"Имя ПДУ не соответствует имени владельца сертификата, отредактируйте.",
				               		"Не закрыта скобка после КПП в Общем имени сертификата, или закрыть или убрать открывающую.",
				               		"Не полностью КПП в Общем имени сертификата, лучше совсем убрать.",
                                    "Не полностью поле Общее имя сертификата, сокращайте.",
				               		"Не полностью поле Организация, сокращайте.",
				               		"Не полностью поля Организация и Общее имя сертификата, сокращайте.",
				               		"Неверная причина запроса – до истечения срока действия сертификата осталось более 21 дня, cертификат действителен по",
				               		"Неверная причина запроса - на данную организацию был выдан тестовый сертификат.",
				               		"Неверная причина запроса - на данную организацию уже был выдан сертификат.",
				               		"Неверная причина запроса - ни один из параметров не изменен.",
				               		"Неверная причина запроса – произошла смена ответственного лица.",
				               		"Неверная причина запроса – произошло изменение реквизитов пользователя.",
				               		"Неверная причина запроса – с таким ИНН-КПП-ИНН уже был выдан сертификат.",
				               		"Неверная причина запроса – с такими параметрами уже был выдан сертификат.",
				               		"Неверная причина запроса - у сертификата истек срок действия.",
				               		"Неверно указан ИНН владельца сертификата. Фиктивный ИНН (при отсутствии реального) формируется как 00YYYYZZZZZZ, где YYYY - серия, ZZZZZZ - номер паспорта.",
				               		"Недействительный КПП организации, уточните.",
				               		"Некорректно заполнено поле Город. Указывается название города/населенного пункта, где находится организация.",
				               		"Некорректно заполнено поле Регион, указывается название региона, а не код.",
				               		"Несоответствие полей Регион и Город.",
				               		"Опечатка в поле",
				               		"При смене владельца сертификата меняется и его ИНН.",
				               		"Разные КПП в неструктурированном имени и в Общем имени сертификата.",
				               		"Разные названия в полях Организация и Общее имя сертификата.",
				               		"Укажите ИП, ЧП, ПБОЮЛ и т.д. в полях Организация и Общее имя сертификата.",
				               		"Указан несуществующий код налоговой в КПП организации, сейчас это",
				               		"Уточните аббревиатуру, должно быть либо ИП, либо ПБОЮЛ.",
				               		"Уточните правовую форму организации (ООО, ЗАО и т.п).",
				               		"Уточните причину смены реального ИНН владельца сертификата на фиктивный на почту help@ca-desk.example",
				               		WelcomeText
				               	});
				// Selects the prompt item, which is the last entry in the list.
				Text = WelcomeText;
			}

			/// <summary>
			/// Removes the prompt on the first drop-down so it cannot be chosen as a reason; later
			/// openings find it gone and do nothing.
			/// </summary>
			protected override void OnDropDown(EventArgs e)
			{
				if (Items.Contains(WelcomeText))
					Items.Remove(WelcomeText);
			}
		}
	}
}
