/*
 * Shows a Windows Forms control that lists a CSP's key containers. Each container is paired with a
 * certificate taken from the container itself, from the personal store or from files the user
 * uploaded, and the user can install the checked ones. KeyContainerListItem works out each
 * container's status once, when it is constructed. KeyContainersList rebuilds the tree from fresh
 * items on every refresh: each good node carries its item in Tag, and containers that threw get a
 * marked node with a null Tag. Refresh runs once shortly after load, and again on the refresh
 * button, the registry checkbox, every upload attempt and any successful install.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using EvmeDex.Asn1;
using EvmeDex.Enroll;
using EvmeDex.PInvoke.CryptoApi;
using EvmeDex.Ui.Resources;
using log4net;

namespace EvmeDex.Ui.Enroll
{
	/// <summary>
	/// Snapshot of one container's certificate status, computed in the constructor and changed
	/// afterwards only by InstallCertificate.
	/// </summary>
	internal class KeyContainerListItem
	{
		private readonly KeyContainerDescriptor keyContainer_;

		public KeyContainerListItem(
			KeyContainerDescriptor keyContainer,
			IEnumerable<Certificate> certsInMyStore, IEnumerable<Certificate> additionalCerts)
		{
			if (keyContainer == null)
				throw new ArgumentNullException("keyContainer");

			keyContainer_ = keyContainer;

			// The container's own certificate wins; only when it has none are the store and
			// uploaded certificates searched for one matching the container. When nothing is
			// found, CertificateIsInMyStore stays false.
			var certInContainer = Config.DefaultCertificateEnrollment.ExtractCertificate(keyContainer);
			CertificateIsInContainer = certInContainer != null;
			SuitableCertificate = certInContainer
				?? Config.DefaultCertificateEnrollment
					.FindCertificateMatchingKeyContainer(keyContainer, certsInMyStore.Concat(additionalCerts));
			if (SuitableCertificate != null)
			{
				var lookupValue = SuitableCertificate.Base64Encoding;
				// Matching is by exact Base64 encoding, so a certificate from the container or an
				// uploaded file counts as in the store only if the same encoding is among
				// certsInMyStore.
				CertificateIsInMyStore = certsInMyStore.FirstOrDefault(c => c.Base64Encoding.Equals(lookupValue)) != null;
			}
		}

		public Certificate SuitableCertificate { get; private set; }

		public bool CertificateIsInContainer { get; private set; }

		public bool CertificateIsInMyStore { get; private set; }

		public string ContainerName
		{
			get { return keyContainer_.ShortName; }
		}

		public bool IsContainerFromRegistry
		{
			get
			{
				// Case-insensitive substring test on either name, so any name containing
				// "registry" in any casing qualifies; such containers are skipped during refresh
				// unless the registry checkbox is on.
				return keyContainer_.Fqcn.IndexOf("REGISTRY", StringComparison.OrdinalIgnoreCase) >= 0
					|| (keyContainer_.UniqueName.IndexOf("REGISTRY", StringComparison.OrdinalIgnoreCase) >= 0);
			}
		}

		public bool IsInstalled
		{
			get
			{
				// Requires both flags, so a certificate found only in the store or only in the
				// container still counts as not installed and can be installed.
				return CertificateIsInContainer && CertificateIsInMyStore;
			}
		}

		public override string ToString()
		{
			// Both store-status texts are 13 characters, so in the monospace font the columns line
			// up. The leading space also keeps this text from starting with the five-space
			// damaged-node prefix.
			return string.Format(" {0} | {1} | {2}",
					(CertificateIsInMyStore ? "   Установлен" : "Не установлен"),
					(CertificateIsInContainer ? "Есть сертификат" : "Нет сертификата"),
					ContainerName);
		}

		public void InstallCertificate()
		{
			// Both guards run before any enrollment call, so a refused install changes nothing.
			if (IsInstalled)
				throw new InvalidOperationException(string.Format("Для контейнера '{0}' сертификат уже установлен.", ContainerName));
			if (SuitableCertificate == null)
				throw new InvalidOperationException(string.Format("Для контейнера '{0}' отсутствует подходящий сертификат.", ContainerName));

			Config.DefaultCertificateEnrollment.InstallCertificate(SuitableCertificate, keyContainer_);
			// The flags are set locally after success instead of being re-read, so the item reads
			// as installed until the list is rebuilt.
			CertificateIsInContainer = true;
			CertificateIsInMyStore = true;
		}
	}

	[DesignerCategory("NotDesignable")]
	internal class KeyContainersList : UserControl
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(KeyContainersList));
		/// <summary>
		/// OnDrawTreeNode recognises damaged-container nodes purely by this text prefix.
		/// </summary>
		private const string badContainerTreeNodeTextPrefix_ = "     Поврежден ";

		#region UI components

		private readonly TreeView twContainers_;
		private readonly CheckBox cbxShowRegistryContainers_;
		private readonly Button btnRefresh_, btnInstallCertificates_, btnUploadCertificates_;
		private readonly ErrorProvider needMoreCertsErrorProvider_;

		#endregion

		/// <summary>
		/// Empty delegates let the refresh code raise these events without a null check.
		/// </summary>
		private EventHandler beforeRefresh_ = delegate { };
		private EventHandler afterRefresh_ = delegate { };

		/// <summary>
		/// Certificates loaded from files. The list is never cleared, so every upload adds to the
		/// pool searched on each later refresh.
		/// </summary>
		private readonly List<Certificate> additionalCerts_ = new List<Certificate>();

		public KeyContainersList()
		{
			SuspendLayout();
			Margin = Padding.Empty;
			Padding = Padding.Empty;

			Dock = DockStyle.Fill;

			var layout = new StretchedTableLayoutPanel(1, 2) { Parent = this };
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28)); // Fixed bottom bar height.

			twContainers_ = new TreeView
			{
				Parent = layout,
				Margin = Padding.Empty,
				Dock = DockStyle.Fill,
				Scrollable = true,
				CheckBoxes = true,
				ShowLines = false,
				ShowPlusMinus = false,
				ShowRootLines = false,
				FullRowSelect = true,
				HideSelection = true,
				Font = new Font(FontFamily.GenericMonospace, 8.25f),
				DrawMode = TreeViewDrawMode.OwnerDrawText
			};
			twContainers_.DrawNode += OnDrawTreeNode;
			// Any check change re-evaluates the buttons and the missing-certificate warning.
			twContainers_.AfterCheck += delegate { UpdateButtonsState(); };
			twContainers_.BeforeCheck += delegate(object sender, TreeViewCancelEventArgs args)
			{
				// Nodes without an item, the damaged containers, cannot be checked.
				if (args.Node.Tag == null)
					args.Cancel = true;
			};
			twContainers_.NodeMouseDoubleClick += delegate(object sender, TreeNodeMouseClickEventArgs args)
			{
				var item = args.Node.Tag as KeyContainerListItem;
				if (item != null && item.SuitableCertificate != null)
				{
					// Only nodes that have a suitable certificate react to a double-click; its DER
					// bytes are wrapped just for the system certificate dialog.
					X509Certificate2UI.DisplayCertificate(new X509Certificate2(item.SuitableCertificate.DerEncoding), Handle);
				}
			};

			// The first column stretches and holds the buttons; the second autosizes to the
			// registry checkbox.
			var bottomToolbar = new StretchedTableLayoutPanel(2, 1) { Parent = layout };
			bottomToolbar.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			bottomToolbar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

			var buttons = new FlowLayoutPanel
			{
				Parent = bottomToolbar,
				AutoSize = true,
				Margin = Padding.Empty,
				Padding = Padding.Empty,
				FlowDirection = FlowDirection.LeftToRight
			};

			btnRefresh_ = new Button
			{
				Parent = buttons,
				AutoSize = true,
				Margin = new Padding(0, 4, 0, 0),
				Anchor = AnchorStyles.Left,
				Text = "Обновить"
			};
			btnRefresh_.Click += delegate { RefreshKeyContainersList(); };

			btnInstallCertificates_ = new Button
			{
				Parent = buttons,
				AutoSize = true,
				Margin = new Padding(4, 4, 0, 0),
				Anchor = AnchorStyles.Left,
				Text = "Установить"
			};
			btnInstallCertificates_.Click += delegate { InstallSelectedCertificates(); };

			btnUploadCertificates_ = new Button
			{
				Parent = buttons,
				AutoSize = true,
				Margin = new Padding(4, 4, 20, 0),
				Anchor = AnchorStyles.Left,
				Text = "Загрузить сертификат"
			};
			btnUploadCertificates_.Click += delegate { UploadAdditionalCertificates(); };

			needMoreCertsErrorProvider_ = new ErrorProvider(this);

			cbxShowRegistryContainers_ = new CheckBox
			{
				Parent = bottomToolbar,
				AutoSize = true,
				Margin = Padding.Empty,
				Anchor = AnchorStyles.Right,
				CheckAlign = ContentAlignment.MiddleRight,
				Text = "Показывать контейнеры из реестра"
			};
			// The registry filter is applied while the nodes are built, so toggling it needs a
			// full rebuild.
			cbxShowRegistryContainers_.CheckedChanged += delegate { RefreshKeyContainersList(); };

			ResumeLayout();
		}

		protected override void OnLoad(EventArgs e)
		{
			// One-shot timer: it stops itself on the first tick, so the first enumeration runs 500
			// ms after load, not inside OnLoad.
			var timer = new Timer { Enabled = true, Interval = 500 };
			timer.Tick += delegate
			{
				timer.Stop();
				RefreshKeyContainersList();
			};
		}

		public event EventHandler BeforeRefresh
		{
			add { lock(this) beforeRefresh_ += value; }
			remove { lock(this) beforeRefresh_ -= value; }
		}

		public event EventHandler AfterRefresh
		{
			add {lock(this) afterRefresh_ += value; }
			remove { lock(this) afterRefresh_ -= value; }
		}

		/// <summary>
		/// Called before slow operations; UpdateButtonsState is what re-enables the controls.
		/// </summary>
		private void DisableButtons()
		{
			btnRefresh_.Enabled = false;
			btnUploadCertificates_.Enabled = false;
			btnInstallCertificates_.Enabled = false;
			cbxShowRegistryContainers_.Enabled = false;
		}

		private void UpdateButtonsState()
		{
			btnRefresh_.Enabled = true;
			cbxShowRegistryContainers_.Enabled = true;

			// Enabled when at least one checked, tagged node is not installed. A missing
			// certificate does not disable it; that case is flagged by the error provider below.
			btnInstallCertificates_.Enabled = twContainers_.Nodes.Cast<TreeNode>()
				.FirstOrDefault(tn => tn.Checked && (tn.Tag != null) && !((KeyContainerListItem)tn.Tag).IsInstalled) != null;

			// Enabled when any listed container lacks a suitable certificate, whether or not it is
			// checked.
			btnUploadCertificates_.Enabled = twContainers_.Nodes.Cast<TreeNode>()
				.FirstOrDefault(tn => tn.Tag != null && ((KeyContainerListItem)tn.Tag).SuitableCertificate == null) != null;

			needMoreCertsErrorProvider_.Clear();
			// One warning suffices, so the loop stops at the first checked, uninstalled item that
			// has no certificate.
			foreach (TreeNode node in twContainers_.Nodes)
			{
				if (node.Checked)
				{
					var listItem = (KeyContainerListItem) node.Tag;
					if (listItem != null && !listItem.IsInstalled && listItem.SuitableCertificate == null)
					{
						var message =
							string.Format("Не для всех выбранных контейнеров доступны сертификаты для установки. Нажмите кнопку '{0}'.",
											btnUploadCertificates_.Text);
						needMoreCertsErrorProvider_.SetIconPadding(btnUploadCertificates_, 2);
						needMoreCertsErrorProvider_.SetError(btnUploadCertificates_, message);
						break;
					}
				}
			}
		}

		private void RefreshKeyContainersList()
		{
			// BeforeRefresh fires first and AfterRefresh fires in finally, so subscribers always
			// receive the pair, even when building fails.
			beforeRefresh_(this, null);

			DisableButtons();
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				twContainers_.Nodes.Clear();

				// The personal store is read once per refresh and shared by every item.
				var certList = Config.DefaultCertificateEnrollment.GetPersonalCertificatesList(false);

				var badNodes = new List<KeyContainerDescriptor>();
				foreach (var keyContainer in Config.DefaultCertificateEnrollment.GetKeyContainersList(Config.DefaultCsp, false))
				{
					var messagePrefix = string.Format("Ошибка при формировании элемента списка ключевых контейнеров {0}.", keyContainer);
					try
					{
						// The registry filter is checked only after construction succeeds, so a
						// registry container that throws still shows up as a damaged node even
						// when registry containers are hidden.
						var item = new KeyContainerListItem(keyContainer, certList, additionalCerts_);
						if (item.IsContainerFromRegistry && !cbxShowRegistryContainers_.Checked)
							continue;

						// Pre-checked only when the container still needs installing and a
						// certificate is available.
						var tn = new TreeNode(item.ToString()) {Tag = item, Checked = !item.IsInstalled && item.SuitableCertificate != null};
						twContainers_.Nodes.Add(tn);
					}
					catch (CertificateEnrollmentException ex)
					{
						// Only these two exception types mark a container as damaged. Any other
						// exception leaves the loop, keeps the nodes added so far and goes to the
						// outer catch.
						badNodes.Add(keyContainer);
						Log.Error(messagePrefix, ex);
					}
					catch (CryptoApiException ex)
					{
						badNodes.Add(keyContainer);
						Log.Error(messagePrefix, ex);
					}
				}
				// Damaged nodes are appended after all good ones, with a null Tag so they cannot
				// be checked or installed.
				foreach (var keyContainer in badNodes)
				{
					var tnText = string.Format("{0}| Нет сертификата | {1}", badContainerTreeNodeTextPrefix_, keyContainer.ShortName);
					var tn = new TreeNode(tnText) { Tag = null };
					twContainers_.Nodes.Add(tn);
				}
			}
			catch (Exception ex)
			{
				// Restores the cursor before the modal error dialog; finally resets it again.
				Cursor.Current = Cursors.Default;
				Log.Error("Произошла ошибка при построении списка сертификатов для установки:", ex);
				ErrorInfoForm.ShowException("Произошла ошибка при построении списка сертификатов для установки:", ex, this);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
				UpdateButtonsState();
				afterRefresh_(this, null);
			}
		}
		private void InstallSelectedCertificates()
		{
			var certsCounter = 0;
			// Each failed install reports its own error, and the loop moves on to the next checked
			// node.
			foreach (TreeNode node in twContainers_.Nodes)
			{
				var listItem = (KeyContainerListItem) node.Tag;
				if (node.Checked && listItem != null && !listItem.IsInstalled && InstallSelectedCertificate(listItem))
				{
					// The text is updated at once, though any success triggers a full rebuild
					// below anyway.
					node.Text = listItem.ToString();
					certsCounter += 1;
				}
			}

			// When nothing succeeded, the list and its checks are left as they were.
			if (certsCounter > 0)
				RefreshKeyContainersList();
		}

		private bool InstallSelectedCertificate(KeyContainerListItem listItem)
		{
			DisableButtons();
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				listItem.InstallCertificate();
				return true;
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				Log.Error("Произошла ошибка при установке сертификата:", ex);
				ErrorInfoForm.ShowException("Произошла ошибка при установке сертификата:", ex, this);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
				UpdateButtonsState();
			}
			// Reached only after an exception was caught and shown.
			return false;
		}

		private void UploadAdditionalCertificates()
		{
			var dlg = new OpenFileDialog
			{
				DefaultExt = "cer",
				Filter = "Файлы сертификатов|*.cer;*.crt|Все файлы|*.*",
				Title = @"Выберите сертификат для установки"
			};
			if (dlg.ShowDialog() != DialogResult.OK)
				return;

			try
			{
				// The stream is closed once parsing ends; if parsing fails, nothing is added.
				using (var fs = System.IO.File.OpenRead(dlg.FileName))
					additionalCerts_.Add(PkiFactory.CreateCertificate(fs));
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				Log.Error("Произошла ошибка при загрузке сертификата:", ex);
				ErrorInfoForm.ShowException("Произошла ошибка при загрузке сертификата:", ex, this);
			}
			finally
			{
				// Runs after both a successful and a failed load, but not when the dialog is
				// cancelled, because that return comes before the try.
				RefreshKeyContainersList();
			}
		}

		#region OwnerDraw

		private void OnDrawTreeNode(object sender, DrawTreeNodeEventArgs e)
		{
			var font = e.Node.TreeView.Font;
			// With OwnerDrawText the control leaves the text area to this handler, so the
			// selection highlight is filled here by hand.
			var selected = (e.State & TreeNodeStates.Selected) != 0;
			if (selected)
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
			if (!e.Node.Text.StartsWith(badContainerTreeNodeTextPrefix_))
			{
				e.Graphics.DrawString(e.Node.Text, font,
					selected ? SystemBrushes.HighlightText : SystemBrushes.WindowText, e.Bounds);
			}
			else
			{
				// The checkbox is stripped again on every paint of a damaged node.
				HideCheckBox(e.Node);
				// Text is shifted 13 pixels to the right of the node bounds, and the prefix is
				// painted red there.
				var bounds = new Rectangle {
					X = e.Bounds.X + 13,
					Y = e.Bounds.Y,
					Width = e.Bounds.Width - 13,
					Height = e.Bounds.Height
				};
				e.Graphics.DrawString(badContainerTreeNodeTextPrefix_, font, Brushes.Red, bounds);

				var nodeText = e.Node.Text.Substring(badContainerTreeNodeTextPrefix_.Length);
				// The rest of the text starts at the measured prefix width plus a 3-pixel gap, in
				// gray unless selected.
				var prefixLen = e.Graphics.MeasureString(badContainerTreeNodeTextPrefix_, font).Width + 3;
				e.Graphics.DrawString(nodeText, font,
					selected ? SystemBrushes.HighlightText : SystemBrushes.GrayText, bounds.Left + prefixLen, bounds.Top);
			}
		}

		[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
		private struct TreeViewItem
		{
			public int mask;
			public IntPtr hItem;
			public int state;
			public int stateMask;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpszText;
			public int cchTextMax;
			public int iImage;
			public int iSelectedImage;
			public int cChildren;
			public IntPtr lParam;
		}

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(
			IntPtr hWnd,
			uint msg,
			IntPtr wParam,
			IntPtr lParam);

		private const int TVIF_STATE = 0x8;
		private const int TVIS_STATEIMAGEMASK = 0xF000;
		private const int TV_FIRST = 0x1100;
		private const int TVM_SETITEM = TV_FIRST + 63;

		/// <summary>
		/// Only the state-image bits are touched, and they are set to zero. State image index 0
		/// means no image, so the checkbox disappears for this node alone.
		/// </summary>
		private void HideCheckBox(TreeNode treeNode)
		{
			var tvi = new TreeViewItem {
				mask = TVIF_STATE,
				hItem = treeNode.Handle,
				state = 0,
				stateMask = TVIS_STATEIMAGEMASK
			};

			// SendMessage is synchronous, so the unmanaged buffer can be freed as soon as it
			// returns.
			var lParam = Marshal.AllocHGlobal(Marshal.SizeOf(tvi));
			try
			{
				Marshal.StructureToPtr(tvi, lParam, false);
				SendMessage(twContainers_.Handle, TVM_SETITEM, IntPtr.Zero, lParam);
			}
			finally
			{
				Marshal.FreeHGlobal(lParam);
			}
		}

		#endregion
	}
}
