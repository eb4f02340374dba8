using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvmeDex.Enroll.Client;

namespace EvmeDex.Ui.Wizardry
{

/// <summary>
/// Представляет мастер.
/// </summary>
[DesignerCategory("NotDesignable")]
public abstract class Wizard : UserControl
{
#region Поля

private IWizardButton btnCancel_;
private IWizardButton btnNext_;
private IWizardButton btnBack_;
private IWizardButton btnHelp_;
private IWizardButton btnSettings_;
private Image headerImage_;
private Image welcomeImage_;
private Font headerFont_;
private Font headerTitleFont_;
private Font welcomeFont_;
private Font welcomeTitleFont_;
private bool hideHeaderDescription_;
private WizardPage selectedPage_;

#endregion Поля

#region События

/// <summary>
/// Делегат, представляющий обработчик события, обычно применяемый для событий,
/// которые переключают страницы.
/// </summary>
public delegate void BeforeSwitchPagesEventHandler(object sender, BeforeSwitchPagesEventArgs e);

/// <summary>
/// Делегат, представляющий обработчик события, обычно применяемый для событий,
/// которые переключили страницы.
/// </summary>
public delegate void AfterSwitchPagesEventHandler(object sender, AfterSwitchPagesEventArgs e);

#endregion События

#region Инициализация

/// <summary>
/// Создает экземпляр <see cref="Wizard"/> используя текст отображаемый в кнопках
/// "Отмена" и "Выход" по умолчанию.
/// </summary>
protected Wizard() : this(false, false) { }

/// <summary>
/// Создает экземпляр класса <see cref="Wizard"/> указывая, используются ли ссылки
/// для панели справки и должна ли иконка справки моргать при старте.
/// </summary>
protected Wizard(bool useLinkStyle, bool blinkHelpButtonOnStart)
{
	// Both texts are set before the layout is built, because SetupNavigationPanel reads CancelText
	// for the button's initial text.
	this.ExitText = "&Выход";
	this.CancelText = "&Отмена";

	this.InitControlLayout(useLinkStyle, blinkHelpButtonOnStart);
	this.pages_ = new WizardPagesCollection(this);
}

/// <summary>
/// Запускает элементы управления мастера.
/// </summary>
private void InitControlLayout(bool useLinkStyle, bool blinkHelpButtonOnStart)
{
	this.SuspendLayout();
	this.AutoSize = true;
	this.DoubleBuffered = true;
	this.Dock = DockStyle.Fill;
	this.Margin = Padding.Empty;
	this.Padding = Padding.Empty;

	// Панель для хранения страниц мастера
	this.PagePanel = new Panel
	{
		Parent = this,
		AutoSize = true,
		Dock = DockStyle.Fill,
		Margin = Padding.Empty,
		Padding = Padding.Empty,
	};

	// Панель для хранения элементов в нижней части мастера
	var pnlFooter = new FooterPanel
	{
		Parent = this
	};
	this.SetupNavigationPanel(pnlFooter.NavigationPanel);
	this.SetupHelpPanel(pnlFooter.HelpPanel, useLinkStyle, blinkHelpButtonOnStart);
	this.ResumeLayout(false);
}

private class FooterPanel : Panel
{
	private const int FOOTER_AREA_HEIGHT = 48;

	public Panel HelpPanel { get; private set; }

	public Panel NavigationPanel { get; private set; }

	public FooterPanel()
	{
		// 48 px minus 10 px top and bottom padding leaves 28 px for the buttons.
		Height = FOOTER_AREA_HEIGHT;
		Padding = new Padding(10, 10, 8, 10);
		Dock = DockStyle.Bottom;

		this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		this.SetStyle(ControlStyles.DoubleBuffer, true);
		// ResizeRedraw repaints the whole footer on resize, which keeps the etched top line across
		// the full width.
		this.SetStyle(ControlStyles.ResizeRedraw, true);
		this.SetStyle(ControlStyles.UserPaint, true);

		this.SuspendLayout();

		// Макет: двухколоночная таблица
		var mainPanel = new Panel { Parent = this, Dock = DockStyle.Fill };

		var rightPanel = new Panel { Parent = this, AutoSize = true, Dock = DockStyle.Right };
		var leftPanel = new Panel { Parent = this, AutoSize = true, Dock = DockStyle.Left };

		// Right-to-left flow puts the first button added at the far right. Cancel, Next and Back
		// are added in that order, so they appear as Back, Next, Cancel, and tabbing goes Next
		// (1), Cancel (2), Back (3).
		NavigationPanel = new FlowLayoutPanel
		{
			Parent = rightPanel,
			AutoSize = true,
			AutoSizeMode = AutoSizeMode.GrowAndShrink,
			FlowDirection = FlowDirection.RightToLeft,
		};
		HelpPanel = new FlowLayoutPanel
		{
			Parent = leftPanel,
			AutoSize = true,
			AutoSizeMode = AutoSizeMode.GrowAndShrink,
			FlowDirection = FlowDirection.LeftToRight,
		};

		this.ResumeLayout(false);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Etched, Border3DSide.Top);
	}
}

/// <summary>
/// Устанавливает кнопки навигации нижней части мастера.
/// </summary>
private void SetupNavigationPanel(Control pnlNavigation)
{

	// Инициализация кнопки "Отмена"
	this.btnCancel_ = new WizardButton(pnlNavigation, this.CancelText, 2)
	{
		DialogResult = DialogResult.Cancel,
	};
	// The extra 10 px on the left separates Cancel from Next.
	this.btnCancel_.Margin += new Padding(10, 0, 0, 0);
	this.btnCancel_.Click += (sender, e) =>
	{
		// One button serves as both Cancel and Exit. ActivatePage sets DialogResult to OK on the
		// last page and to Cancel elsewhere, and this check chooses Finish or Cancel from that
		// value.
		if (this.btnCancel_.DialogResult == DialogResult.Cancel)
		{
			this.OnCancel(new CancelEventArgs());
		}
		else if (this.btnCancel_.DialogResult == DialogResult.OK)
		{
			this.OnFinish(EventArgs.Empty);
		}
	};

	// Инициализация кнопки "Далее"
	this.btnNext_ = new WizardButton(pnlNavigation, "&Далее >", 1);
	this.btnNext_.Click += (sender, e) => this.Next();

	// Инициализация кнопки "Назад"
	this.btnBack_ = new WizardButton(pnlNavigation, "< &Назад", 3);
	this.btnBack_.Click += (sender, e) => this.Back();
}

/// <summary>
/// Устанавливает кнопки панели справки нижней части мастера.
/// </summary>
private void SetupHelpPanel(Control parent, bool useLinkStyle,
	bool blinkHelpButtonOnStart)
{

	// Инициализация кнопки "Справка"
	this.btnHelp_ = CreateWizardButton(parent, "&Справка", 4, useLinkStyle,
		blinkHelpButtonOnStart);
	// Help and Settings start hidden, which matches DefaultValue(false) on HelpVisible and
	// SettingsVisible.
	this.btnHelp_.Visible = false;
	this.btnHelp_.Click += (sender, e) => this.OnHelp(EventArgs.Empty);

	// Инициализация кнопки "Настройки"
	this.btnSettings_ = CreateWizardButton(parent, "Нас&тройки", 5, useLinkStyle, false);
	this.btnSettings_.Visible = false;
	this.btnSettings_.Click += (sender, e) => this.OnSettings(EventArgs.Empty);
}

/// <summary>
/// Интерфейс, определяющий общие характеристики предоставляемые
/// <see cref="WizardButton"/> и <see cref="WizardLinkButton"/>.
/// </summary>
private interface IWizardButton
{
	string Text { get; set; }

	bool Enabled { get; set; }

	bool Visible { get; set; }

	int Height { get; }

	int Width { get; }

	Padding Margin { get; set; }

	Image Image { get; set; }

	DialogResult DialogResult { get; set; }

	event EventHandler Click;
}

private class WizardButton : Button, IWizardButton
{
	public WizardButton(Control parent, string text, int tabIndex)
	{
		this.Parent = parent;
		this.AutoSize = true;
		this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.FlatStyle = FlatStyle.System;
		this.TabIndex = tabIndex;
		this.Text = text;
	}

	bool IWizardButton.Enabled
	{
		get { return this.Enabled; }
		set { this.Enabled = value; }
	}

	bool IWizardButton.Visible
	{
		get { return this.Visible; }
		set { this.Visible = value; }
	}

	int IWizardButton.Height
	{
		get { return this.Height; }
	}

	int IWizardButton.Width
	{
		get { return this.Width; }
	}

	Padding IWizardButton.Margin
	{
		get { return this.Margin; }
		set { this.Margin = value; }
	}

	Image IWizardButton.Image
	{
		get { return this.Image; }
		set { this.Image = value; }
	}

	event EventHandler IWizardButton.Click
	{
		add { this.Click += value; }
		remove { this.Click -= value; }
	}
}

private class WizardLinkButton : FlowLayoutPanel, IWizardButton
{
	private readonly LinkLabel lblLink_;
	private readonly PictureBox pbIcon_;

	public WizardLinkButton(Control parent, string text, int tabIndex,
		bool blinkHelpButtonOnStart)
	{
		this.Parent = parent;
		this.AutoSize = true;
		this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.Margin = Padding.Empty;
		this.Padding = Padding.Empty;

		// Панель для ссылки и иконки
		var pnlLink = new Panel
		{
			Parent = this,
			Padding = Padding.Empty,
			Margin = Padding.Empty,
			Size = new Size(16, 16),
			Anchor = AnchorStyles.Left,
		};

		this.pbIcon_ = new PictureBox
		{
			Parent = pnlLink,
			Dock = DockStyle.Fill,
			Padding = Padding.Empty,
			Margin = Padding.Empty,
			SizeMode = PictureBoxSizeMode.CenterImage,
		};

		this.lblLink_ = new LinkLabel
		{
			Parent = this,
			Size = new Size(75, 23),
			Padding = Padding.Empty,
			Margin = Padding.Empty,
			Text = text,
			Anchor = AnchorStyles.Left,
			TextAlign = ContentAlignment.MiddleLeft,
			LinkBehavior = LinkBehavior.AlwaysUnderline,
			TabIndex = tabIndex,
		};
		// A link click is forwarded as this panel's Click so callers subscribe the same way as
		// with a Button.
		this.lblLink_.LinkClicked += (sender, args) => this.Click(sender, args);

		// The icon toggles every 500 ms and stops after 10 ticks, which is about 5 seconds.
		// Visibility is then forced on, and the counter is reset for any restart.
		if (blinkHelpButtonOnStart)
		{
			int blinkCounter = 0;
			var iconBlinkTimer = new Timer
			{
				Enabled = false,
				Interval = 500
			};
			iconBlinkTimer.Tick += delegate
			{
				this.pbIcon_.Visible = !this.pbIcon_.Visible;
				if (++blinkCounter % 10 != 0)
				{
					return;
				}

				blinkCounter = 0;
				iconBlinkTimer.Stop();
				this.pbIcon_.Visible = true;
			};
			iconBlinkTimer.Start();
		}
	}

	#region IWizardButton members and their implementations

	/// <summary>
	/// This hides Control.Click and implements IWizardButton.Click, so subscribers through the
	/// interface are raised only by the link. The empty delegate means it is never null when
	/// raised.
	/// </summary>
	public new event EventHandler Click = delegate { };

	bool IWizardButton.Enabled
	{
		get { return this.Enabled; }
		set { this.Enabled = value; }
	}

	bool IWizardButton.Visible
	{
		get { return this.Visible; }
		set { this.Visible = value; }
	}

	int IWizardButton.Height
	{
		get { return this.Height; }
	}

	int IWizardButton.Width
	{
		get { return this.Width; }
	}

	Padding IWizardButton.Margin
	{
		get { return this.Margin; }
		set { this.Margin = value; }
	}

	public override string Text
	{
		get { return this.lblLink_.Text; }
		set { this.lblLink_.Text = value; }
	}

	public Image Image
	{
		get { return this.pbIcon_.Image; }
		set { pbIcon_.Image = value; }
	}

	/// <summary>
	/// Link-style buttons always report None, and setting the value throws. Only Help and Settings
	/// are built through CreateWizardButton, so Cancel is always a WizardButton and can take
	/// DialogResult.
	/// </summary>
	public DialogResult DialogResult
	{
		get { return DialogResult.None; }
		set { throw new NotSupportedException("Для кнопок в стиле ссылок свойство DialogResult не поддерживается."); }
	}

	#endregion IWizardButton members  and their implementations
}

/// <summary>
/// Создает одну из кнопок навигации нижней части мастера в зависимости
/// от значения <paramref name="useLinkStyle"/>.
/// </summary>
private static IWizardButton CreateWizardButton(Control parent, string text,
	int tabIndex, bool useLinkStyle, bool blinkHelpButtonOnStart)
{
	if (useLinkStyle)
	{
		return new WizardLinkButton(parent, text, tabIndex, blinkHelpButtonOnStart);
	}

	return new WizardButton(parent, text, tabIndex);
}

#endregion Инициализация

#region Свойства

/// <summary>
/// Получает панель мастера, в которой хранятся его страницы.
/// </summary>
public Panel PagePanel { get; private set; }

/// <summary>
/// Получает коллекцию страниц мастера.
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
[Description("Gets the collection of wizard pages in this tab control.")]
[Category("Wizard")]
public WizardPagesCollection Pages
{
	get { return this.pages_; }
}

/// <summary>
/// Получает или устанавливает текущую страницу мастера.
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public WizardPage SelectedPage
{
	get { return this.selectedPage_; }
	set { this.ActivatePage(value); }
}

/// <summary>
/// Получает или устанавливает индекс текущей страницы мастера.
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
internal int SelectedIndex
{
	get { return this.pages_.IndexOf(this.selectedPage_); }
	set
	{
		// With no pages any value is accepted and nothing is activated.
		if (this.pages_.Count == 0)
		{
			this.ActivatePage(-1);
			return;
		}

		// The value -1 passes this check, but ActivatePage(int) ignores it, so the current page
		// stays. For 3 pages, 0..2 select a page, -1 does nothing and 3 throws.
		if (value < -1 || value >= this.pages_.Count)
		{
			throw new ArgumentOutOfRangeException("SelectedIndex", value,
				"The page index must be between 0 and " + Convert.ToString(
				this.pages_.Count - 1));
		}

		this.ActivatePage(value);
	}
}

/// <summary>
/// Получает или устанавливает изображение для регулярных страниц мастера.
/// </summary>
/// <seealso cref="WelcomeImage"/>
[Category("Wizard")]
[DefaultValue(null)]
[Description("Gets or sets the image displayed on the header of the " +
	"standard pages.")]
public Image HeaderImage
{
	get { return this.headerImage_; }
	set
	{
		// The comparison is by reference, so assigning the same instance again skips the repaint.
		if (this.headerImage_ == value)
		{
			return;
		}

		this.headerImage_ = value;
		this.Invalidate();
	}
}

/// <summary>
/// Получает или устанавливает изображение для первой и последней страниц мастера.
/// </summary>
/// <seealso cref="HeaderImage"/>
[Category("Wizard")]
[DefaultValue(null)]
[Description("Gets or sets the image displayed on the welcome and " +
	"finish pages.")]
public Image WelcomeImage
{
	get { return this.welcomeImage_; }
	set
	{
		if (this.welcomeImage_ == value)
		{
			return;
		}

		this.welcomeImage_ = value;
		this.Invalidate();
	}
}

/// <summary>
/// Получает или устанавливает изображение кнопки справки.
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public Image HelpImage
{
	// With link style this sets the icon in the PictureBox; otherwise it sets the button's image.
	get { return this.btnHelp_.Image; }
	set { this.btnHelp_.Image = value; }
}

/// <summary>
/// Получает или устанавливает изображение кнопки настроек.
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public Image SettingsImage
{
	get { return this.btnSettings_.Image; }
	set { this.btnSettings_.Image = value; }
}

/// <summary>
/// Получает или устанавливает шрифт, которым отображается описание страницы
/// мастера (стандартной страницы (<see cref="WizardPage.Description"/> или
/// страницы приветствия (<see cref="WelcomeWizard.WelcomeText"/>).
/// </summary>
[Category("Appearance")]
[Description("Gets or sets the font used to display the description " +
	"of a standard page.")]
public Font HeaderFont
{
	// When unset, this follows the control's Font and tracks changes to it.
	get { return this.headerFont_ ?? this.Font; }
	set
	{
		if (this.headerFont_ == value)
		{
			return;
		}

		this.headerFont_ = value;
		this.Invalidate();
	}
}

/// <summary>
/// Определяет, следует ли сохранить свойство <see cref="HeaderFont"/> в конструкторе.
/// </summary>
protected bool ShouldSerializeHeaderFont()
{
	// This returns true only for an explicitly set font, so the designer never stores the value
	// derived from Font.
	return this.headerFont_ != null;
}

/// <summary>
/// Получает или устанавливает шрифт, которым отображается заголовок страницы
/// мастера (стандартной страницы (<see cref="WizardPage.Title"/> или
/// страницы приветствия (<see cref="WelcomeWizard.WelcomeTitle"/>).
/// </summary>
[Category("Appearance")]
[Description("Gets or sets the font used to display the title " +
	"of a standard page.")]
public Font HeaderTitleFont
{
	// When unset, each call creates a new Font from the control's font. For example, 8.25 pt gives
	// 10.25 pt bold here, and WelcomeTitleFont adds 10 to give 18.25 pt bold.
	get
	{ return this.headerTitleFont_ ?? new Font(this.Font.FontFamily,
		this.Font.Size + 2.0F, FontStyle.Bold); }
	set
	{
		if (this.headerTitleFont_ == value)
		{
			return;
		}

		this.headerTitleFont_ = value;
		this.Invalidate();
	}
}

/// <summary>
/// Определяет, следует ли сохранить свойство <see cref="HeaderTitleFont"/>
/// в конструкторе.
/// </summary>
protected bool ShouldSerializeHeaderTitleFont()
{
	return this.headerTitleFont_ != null;
}

/// <summary>
/// Получает или устанавливает, должно ли быть скрыто описание страниц мастера.
/// </summary>
[Category("Appearance")]
[Description("Gets or sets whether the description of a standard " +
	"page should be hidden.")]
public bool HideHeaderDescription
{
	get { return this.hideHeaderDescription_; }
	set
	{
		if (this.hideHeaderDescription_ == value)
		{
			return;
		}

		this.hideHeaderDescription_ = value;
		this.Invalidate();
	}
}

/// <summary>
/// Получает или устанавливает шрифт, которым отображается описание первой и последней
/// страниц мастера.
/// </summary>
[Category("Appearance")]
[Description("Gets or sets the font used to display the description " +
	"of a welcome of finish page.")]
public Font WelcomeFont
{
	get { return this.welcomeFont_ ?? this.Font; }
	set
	{
		if (this.welcomeFont_ == value)
		{
			return;
		}

		this.welcomeFont_ = value;
		this.Invalidate();
	}
}

/// <summary>
/// Определяет, следует ли сохранить свойство <see cref="WelcomeFont"/>
/// в конструкторе.
/// </summary>
protected bool ShouldSerializeWelcomeFont()
{
	return this.welcomeFont_ != null;
}

/// <summary>
/// Получает или устанавливает шрифт, которым отображается заголовок первой и последней
/// страниц мастера.
/// </summary>
[Category("Appearance")]
[Description("Gets or sets the font used to display the title " +
	"of a welcome of finish page.")]
public Font WelcomeTitleFont
{
	get
	{ return this.welcomeTitleFont_ ?? new Font(this.Font.FontFamily,
		this.Font.Size + 10.0F, FontStyle.Bold); }
	set
	{
		if (this.welcomeTitleFont_ == value)
		{
			return;
		}

		this.welcomeTitleFont_ = value;
		this.Invalidate();
	}
}

/// <summary>
/// Определяет, следует ли сохранить свойство <see cref="WelcomeTitleFont"/>
/// в конструкторе.
/// </summary>
protected bool ShouldSerializeWelcomeTitleFont()
{
	return this.welcomeTitleFont_ != null;
}

/// <summary>
/// Получает или устанавливает, включена ли  кнопка "Далее"
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public bool NextEnabled
{
	get { return this.btnNext_.Enabled; }
	set { this.btnNext_.Enabled = value; }
}

/// <summary>
/// Получает или устанавливает, включена ли кнопка "Назад".
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public bool BackEnabled
{
	get { return this.btnBack_.Enabled; }
	set { this.btnBack_.Enabled = value; }
}

/// <summary>
/// Получает или устанавливает, включена ли кнопка "Отмена" / "Выход".
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public bool CancelEnabled
{
	get { return this.btnCancel_.Enabled; }
	set { this.btnCancel_.Enabled = value; }
}

/// <summary>
/// Получает или устанавливает, видима ли кнопка "Справка".
/// </summary>
[Category("Behavior")]
[DefaultValue(false)]
[Description("Gets or sets the visible state of the Help button.")]
public bool HelpVisible
{
	get { return this.btnHelp_.Visible; }
	set { this.btnHelp_.Visible = value; }
}

/// <summary>
/// Получает или устанавливает, видима ли кнопка "Настройки".
/// </summary>
[Category("Behavior")]
[DefaultValue(false)]
[Description("Gets or sets the visible state of the Settings button.")]
public bool SettingsVisible
{
	get { return this.btnSettings_.Visible; }
	set { this.btnSettings_.Visible = value; }
}

/// <summary>
/// Получает или устанавливает текст кнопки "Далее".
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public string NextText
{
	// A new value changes the button at once, and ActivatePage never resets it.
	get { return this.btnNext_.Text; }
	set { this.btnNext_.Text = value; }
}

/// <summary>
/// Получает или устанавливает текст кнопки "Назад".
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public string BackText
{
	get { return this.btnBack_.Text; }
	set { this.btnBack_.Text = value; }
}

/// <summary>
/// Получает или устанавливает текст кнопки "Отмена".
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public string CancelText { get; set; }

/// <summary>
/// Получает или устанавливает текст кнопки "Выход".
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public string ExitText { get; set; }

/// <summary>
/// Получает или устанавливает текст кнопки "Справка".
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public string HelpText
{
	get { return this.btnHelp_.Text; }
	set { this.btnHelp_.Text = value; }
}

/// <summary>
/// Получает или устанавливает текст кнопки "Настройки".
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public string SettingsText
{
	get { return this.btnSettings_.Text; }
	set { this.btnSettings_.Text = value; }
}

[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
[Browsable(false)]
public IGatewayProxyFactory GatewayProxyFactory { get; set; }

#endregion Свойства

#region Метод. Страницы и навигация

/// <summary>
/// Сменяет текущую страницу на следующую.
/// </summary>
public void Next()
{
	// On the last page this does nothing. With no pages, SelectedIndex and Count - 1 are compared
	// directly, and Next does nothing when they are equal.
	if(this.SelectedIndex != this.pages_.Count - 1)
	{
		this.OnBeforeSwitchPages(new BeforeSwitchPagesEventArgs(this.SelectedIndex,
			this.SelectedIndex + 1));
	}
}

/// <summary>
/// Сменяет текущую страницу на предыдущую.
/// </summary>
public void Back()
{
	// On the first page this does nothing.
	if (this.SelectedIndex != 0)
	{
		this.OnBeforeSwitchPages(new BeforeSwitchPagesEventArgs(
			this.SelectedIndex, this.SelectedIndex - 1));
	}
}

/// <summary>
/// Показывает страницу мастера с заданным индексом и скрывает текущую.
/// Индекс вне диапазона страниц игнорируется.
/// </summary>
private void ActivatePage(int index)
{
	if (index < 0 || index >= this.pages_.Count)
	{
		return;
	}

	this.ActivatePage(this.pages_[index]);
}

/// <summary>
/// Показывает заданную страницу мастера и скрывает текущую.
/// Страница должна принадлежать мастеру.
/// </summary>
private void ActivatePage(WizardPage page)
{
	// A null page or a page from another wizard throws, so the SelectedPage setter rejects null.
	if (page == null || !this.pages_.Contains(page))
	{
		throw new ArgumentException("Попытки активировать не принадлежащие " +
			"мастеру страницы пресекаются.");
	}

	// Скрыть текущую страницу и отобразить указанную
	if (this.selectedPage_ != null)
	{
		this.selectedPage_.Visible = false;
	}

	this.selectedPage_ = page;

	// Не фанат "волшебных состояний", но не знаю, как сделать строго лучше
	if (this.SelectedIndex == this.pages_.Count - 1)
	{
		this.btnCancel_.Text = this.ExitText;
		this.btnCancel_.DialogResult = DialogResult.OK;
	}
	else
	{
		this.btnCancel_.Text = this.CancelText;
		this.btnCancel_.DialogResult = DialogResult.Cancel;
	}

	// The page is made visible before it is focused, because CanFocus is false for a hidden
	// control and nothing inside the page would be chosen.
	this.selectedPage_.Visible = true;
	// This places the page above its siblings so it is the one drawn.
	this.selectedPage_.BringToFront();

	// Сфокусировать первый контрол согласно TabIndex
	FocusFirstTabIndex(selectedPage_);

	// This is read after selectedPage_ is assigned, so it is the new page's index.
	int index = this.SelectedIndex;

	// Back is enabled only after the first page, and Next only before the last. For 3 pages, index
	// 0 gives Back off and Next on, and index 2 gives Next off.
	this.btnBack_.Enabled = index > 0;
	this.btnNext_.Enabled = index < this.pages_.Count - 1;

	// On the last page Back is disabled at run time, so a finished wizard cannot step back. The
	// designer still allows it, so every page can be edited there.
	if (index == this.pages_.Count - 1 && !this.DesignMode)
	{
		this.btnBack_.Enabled = false;
	}

	this.selectedPage_.Refresh();
}

/// <summary>
/// Only direct children of the container are searched, so a control nested inside a panel is never
/// chosen. When TabIndex values tie, the first one in Controls order wins because the comparison is
/// strict. If nothing can take focus, the container itself takes it.
/// </summary>
private static void FocusFirstTabIndex(Control container)
{
	Control topCtrl = null;

	foreach (Control ctrl in container.Controls)
	{
		// Ничего не делать, если контрол не может получить фокус
		if (!ctrl.CanFocus)
		{
			continue;
		}

		// Установить первый контрол в topCtrl или если TabIndex
		//  первого контрола больше чем TabIndex текущего
		if ((topCtrl == null) || (topCtrl.TabIndex > ctrl.TabIndex))
		{
			topCtrl = ctrl;
		}
	}

	if (topCtrl != null)
	{
		topCtrl.Focus();
	}
	else
	{
		// Фокусируем на странице, если ничего не найдено
		container.Focus();
	}
}

#endregion Методы. Страницы и навигация

#region Класс WizardPagesCollection

/// <summary>
/// Представляет коллекцию страниц мастера.
/// </summary>
private readonly WizardPagesCollection pages_;

/// <summary>
/// Типизированная коллекция страниц мастера. Добавленная страница получает мастера
/// владельцем и становится текущей.
/// </summary>
public class WizardPagesCollection : System.Collections.CollectionBase
{
	private readonly Wizard owner_;

	internal WizardPagesCollection(Wizard owner)
	{
		this.owner_ = owner;
	}

	public WizardPage this[int index]
	{
		get { return (WizardPage)this.List[index]; }
	}

	public int Add(WizardPage page)
	{
		return this.List.Add(page);
	}

	public void AddRange(WizardPage[] pages)
	{
		foreach (WizardPage page in pages)
		{
			this.Add(page);
		}
	}

	public int IndexOf(WizardPage page)
	{
		return this.List.IndexOf(page);
	}

	public bool Contains(WizardPage page)
	{
		return this.List.Contains(page);
	}

	protected override void OnInsertComplete(int index, object value)
	{
		base.OnInsertComplete(index, value);
		((WizardPage)value).Owner = this.owner_;
		this.owner_.SelectedIndex = index;
	}
}

#endregion Класс WizardPagesCollection

#region Классы аргументов событий

/// <summary>
/// Обеспечивает доступ к данным событий, которые вызывают обработчики события,
/// обычно применяемые для событий, которые переключают страницы.
/// </summary>
public class BeforeSwitchPagesEventArgs : AfterSwitchPagesEventArgs
{
	internal BeforeSwitchPagesEventArgs(int oldIndex, int newIndex) :
		base(oldIndex, newIndex) { this.Cancel = false; }

	public bool Cancel { get; set; }
	
	/// <summary>
	/// Получает или задает индекс страницы, которая должна быть открыта при
	/// возникновении события.
	/// </summary>
	public new int NewIndex
	{
		get { return base.NewIndex; }
		set { base.NewIndex = value; }
	}
}

/// <summary>
/// Обеспечивает доступ к данным событий, которые вызывают обработчики события,
/// обычно применяемые для событий, которые переключили страницы.
/// </summary>
public class AfterSwitchPagesEventArgs : EventArgs
{
	internal AfterSwitchPagesEventArgs(int oldIndex, int newIndex)
	{
		this.OldIndex = oldIndex;
		this.NewIndex = newIndex;
	}

	/// <summary>
	/// Получает индекс страницы, отображаемой до возникновения события.
	/// </summary>
	public int OldIndex { get; private set; }
	
	/// <summary>
	/// Получает индекс страницы, отображаемой при возникновении события.
	/// </summary>
	public int NewIndex { get; protected set; }
}

#endregion Классы аргументов событий

#region События

/// <summary>
/// Происходит перед сменой страницы мастера.
/// </summary>
[Category("Wizard")]
[Description("Occurs before the wizard pages are switched, " 
	+ "giving the user a chance to validate.")]
public event BeforeSwitchPagesEventHandler BeforeSwitchPages =
	delegate(object sender, BeforeSwitchPagesEventArgs e) { };

/// <summary>
/// Происходит после смены страницы мастера.
/// </summary>
[Category("Wizard")]
[Description("Occurs after the wizard pages are switched, "
	+ "giving the user a chance to setup the new page.")]
public event AfterSwitchPagesEventHandler AfterSwitchPages =
	delegate(object sender, AfterSwitchPagesEventArgs e) { };

/// <summary>
/// Происходит, когда мастер отменен.
/// </summary>
[Category("Wizard")]
[Description("Occurs when wizard is canceled, " +
	"giving the user a chance to validate.")]
public event CancelEventHandler Cancel = delegate(object sender, CancelEventArgs e) { };

/// <summary>
/// Происходит, когда мастер завершился.
/// </summary>
[Category("Wizard")]
[Description("Occurs when wizard is finished, " +
	"giving the user a chance to do extra stuff.")]
public event EventHandler Finish = delegate(object sender, EventArgs e) { };

/// <summary>
/// Происходит, когда пользователь нажимает кнопку справки.
/// </summary>
[Category("Wizard")]
[Description("Occurs when the user clicks the Help button.")]
public event EventHandler Help = delegate(object sender, EventArgs e) { };

/// <summary>
/// Происходит, когда пользователь нажимает кнопку настроек.
/// </summary>
[Category("Wizard")]
[Description("Occurs when the user clicks the Settings button.")]
public event EventHandler Settings = delegate(object sender, EventArgs e) { };

/// <summary>
/// Вызывает событие <see cref="BeforeSwitchPages"/>
/// </summary>
protected virtual void OnBeforeSwitchPages(BeforeSwitchPagesEventArgs e)
{
	// The order is: the current page, then the wizard's handlers, then activation, then the After
	// events. Any stage can set Cancel, and every later stage is then skipped, including a stage
	// reached with arguments already cancelled.
	if(e.Cancel) return;

	// Вызвать событие для страницы
	if(this.SelectedPage != null)
	{
		this.SelectedPage.OnBeforeSwitchPages(e);
		if(e.Cancel) return;
	}

	// Вызов события специфичного для мастера
	this.BeforeSwitchPages(this, e);
	if(e.Cancel) return;

	// NewIndex is read after the handlers have run, so a handler can redirect to another page, for
	// example to skip one. ActivatePage(int) ignores an index outside 0..Count-1, which leaves the
	// current page shown.
	this.ActivatePage(e.NewIndex);

	// Activation has already happened here, so SelectedPage in OnAfterSwitchPages is the new page.
	this.OnAfterSwitchPages(e);
}

/// <summary>
/// Вызывает событие <see cref="AfterSwitchPages"/>.
/// </summary>
protected virtual void OnAfterSwitchPages(AfterSwitchPagesEventArgs e)
{
	// Вызов события, специфичного для мастера.
	this.AfterSwitchPages(this, e);

	// Вызвать событие для страницы.
	if(this.SelectedPage != null)
	{
		// The page's After handler runs after the wizard's handlers, which is the reverse of the
		// Before order.
		this.SelectedPage.OnAfterSwitchPages(e);
	}
}

/// <summary>
/// Вызывает событие <see cref="Cancel"/>.
/// </summary>
protected virtual void OnCancel(CancelEventArgs e)
{
	// Вызов события, специфичного для мастера.
	this.Cancel(this, e);

	// Handlers can set e.Cancel to keep the wizard open. The button carries DialogResult.Cancel,
	// and on a modal form a click with that result would close the form, so the result is reset to
	// None. This assumes the wizard sits on a form, because ParentForm is null otherwise.
	if(e.Cancel)
	{
		// Сбросить свойство DialogResult
		this.ParentForm.DialogResult = DialogResult.None;
	}
	else
	{
		// Закрыть родительскую форму
		this.ParentForm.Close();
	}
}

/// <summary>
/// Вызывает событие <see cref="Finish"/>.
/// </summary>
protected virtual void OnFinish(EventArgs e)
{
	// Вызов события, специфичного для мастера
	this.Finish(this, e);

	// Finish cannot be cancelled, and the form closes after the handlers return.
	this.ParentForm.Close();
}

/// <summary>
/// Вызывает событие <see cref="Help"/>.
/// </summary>
protected virtual void OnHelp(EventArgs e)
{
	this.Help(this, e);
}

/// <summary>
/// Вызывает событие <see cref="Settings"/>.
/// </summary>
protected virtual void OnSettings(EventArgs e)
{
	this.Settings(this, e);
}

/// <summary>
/// Вызывает событие <see cref="UserControl.Load"/>.
/// </summary>
protected override void OnLoad(EventArgs e)
{
	base.OnLoad(e);

	// The first page is activated on load rather than in the constructor, because pages are added
	// after construction. With no pages nothing is selected.
	if(this.pages_.Count > 0)
	{
		this.ActivatePage(0);
	}
}

#endregion События
}
}
