/*
 * Runs a page-by-page wizard that collects a certificate usage, a subject name, alternative names,
 * a signature qualification and key options, then generates keys and a certificate request and
 * writes them to disk. Three fields carry the state between pages: certUsage_, dn_ and altNames_.
 * BeforeSwitchPages rebuilds them from the grids and controls of the page being left, and
 * reneweeAltNames_ holds names read from a certificate or request being renewed. AfterSwitchPages
 * prefills the page being entered and, on the finish page, calls GenerateRequest and then
 * GeneratePrivateReqAttrsFile. The usage must be chosen before the alternative names page is
 * reached, because that page is skipped when its grid is empty. A nested combo cell lets the
 * region row accept typed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using log4net;
using EvmeDex.Asn1;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.PInvoke;
using EvmeDex.PInvoke.CryptoApi;
using EvmeDex.Ui.Resources;

namespace EvmeDex.Ui.Enroll
{
	using Wizardry = EvmeDex.Ui.Enroll.ClassicWizardry;
	/// <summary>
	/// All navigation logic hangs off the wizard control's BeforeSwitchPages and AfterSwitchPages
	/// events. Both handlers read and write the shared fields declared below, so their effects
	/// depend on the page order set in InitializeComponent.
	/// </summary>
	public class CreateRequestWizardForm : Form
	{
		/// <summary>
		/// Used only on the finish page, to log the exception when request generation fails.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof (CreateRequestWizardForm));

		/// <summary>
		/// Compared with CryptoApiException.ErrorCode in AfterSwitchPages to choose a specific
		/// finish-page description. The unchecked cast lets a hex literal above Int32.MaxValue be
		/// stored as the negative Int32 that ErrorCode is compared against.
		/// </summary>
		private const Int32 SCARD_W_CANCELLED_BY_USER = unchecked((Int32) 0x8010006E);

		/// <summary>
		/// Matched the same way as the constant above. On a match the finish page gets the long
		/// key-container explanation.
		/// </summary>
		private const Int32 NTE_EXISTS = unchecked((Int32) 0x8009000F);

		/// <summary>
		/// This code gets its own description only when the local machine store box is checked as
		/// well. Otherwise it falls through to the generic handling.
		/// </summary>
		private const Int32 NTE_FAIL = unchecked((Int32) 0x80090020);

		/// <summary>
		/// Shown by the wizard's Help button through wizRequestGenerator_Help.
		/// </summary>
		private readonly HelpProvider helpProvider_;

		/// <summary>
		/// Opened by the wizard's Settings button. The true argument is passed as it stands.
		/// </summary>
		private readonly ISettingsEditor settingsEditor_;

		/// <summary>
		/// The combo cell placed in the State row of the DN grid. InitDnGrid replaces it with a
		/// fresh instance every time the grid is rebuilt.
		/// </summary>
		private RegionDataGridViewComboBoxCell dgcRegion_;

		/// <summary>
		/// The Next caption as InitializeComponent left it. It is restored on every page except the
		/// summary, which shows "&amp;Generate".
		/// </summary>
		private readonly String defaultNextText_;

		/// <summary>
		/// Stays null until the user leaves the usage page or the advanced usage page.
		/// UpdateAltNames, the name policy checks, the summary and GetEnrollmentData dereference it
		/// without a check, so they rely on those pages coming first.
		/// </summary>
		private CertificateUsage certUsage_;

		/// <summary>
		/// Starts as DistinguishedName.Blank. It is replaced when a renewee file is loaded, and
		/// rebuilt from the grid whenever the DN page is left in either direction.
		/// </summary>
		private DistinguishedName dn_;

		/// <summary>
		/// Rebuilt by UpdateAltNames when the usage changes, and from the grid whenever the
		/// alternative names page is left.
		/// </summary>
		private AlternativeNames altNames_;

		/// <summary>
		/// Maps an alternative name OID to the string value read from the renewed certificate or
		/// request. It is consulted only when an empty grid cell is prefilled.
		/// </summary>
		private readonly Dictionary<Oid, String> reneweeAltNames_;

		/// <summary>
		/// Set when the save page is left. It is the base of all three output paths: the request
		/// itself, reqFilename_ + ".html" and reqFilename_ + ".private.xml".
		/// </summary>
		private String reqFilename_;

		/// <summary>
		/// Throws ArgumentNullException for a null helpProvider or settingsEditor.
		/// InitializeComponent must run before the Init methods, because they fill controls it
		/// creates.
		/// </summary>
		public CreateRequestWizardForm(HelpProvider helpProvider, [NotNull] ISettingsEditor settingsEditor, Boolean hideVersionNumber)
		{
			if (helpProvider == null)
				throw new ArgumentNullException("helpProvider");

			if (settingsEditor == null)
				throw new ArgumentNullException("settingsEditor");

			helpProvider_ = helpProvider;

			settingsEditor_ = settingsEditor;

			InitializeComponent();

			Icon = ImageResources.EvmeDexIcon;

			// When the version is hidden, the title gets no suffix at all.
			String versionSuffix = hideVersionNumber ?
				String.Empty :
				String.Format(", v{0}", EvmeDexVersionInfo.Version);

			// Example: with hideVersionNumber false the title ends in ", v" followed by the
			// version. With it true the base title is used alone.
			Text = String.Format("Мастер создания запроса на сертификат{0}", versionSuffix);

			// Must be set before InitDnGrid, which reads it to fill the value cells.
			dn_ = DistinguishedName.Blank;

			altNames_ = new AlternativeNames();

			reneweeAltNames_ = new Dictionary<Oid, String>();

			// Captured before any page switch can change the caption.
			defaultNextText_ = wizRequestGenerator.NextText;

			InitDnGrid();

			InitCertUsageCombo();

			InitCertUsageGrid();

			InitCspCombo();

			InitKeySpecCombo();

			InitSignatureQualificationCombo();

			// The key-spec, strong-key and exportable controls start disabled. Their values come
			// only from defaults or from code.
			cmbxKeySpec.Enabled = false;

			cbxStrongKey.Enabled = false;

			cbxMarkKeyExportable.Enabled = false;
		}

		/// <summary>
		/// Rebuilds the DN grid from dn_, with one row per attribute in the TelnoVik ordering,
		/// whatever dn_ holds. Only attributes in that ordering get a row. When the DN page is
		/// left, dn_ is rebuilt from these rows, so no other attribute of dn_ is carried over.
		/// </summary>
		private void InitDnGrid()
		{
			Int32 maxNameWidth = 0;

			// Cleared first because the method runs again after a renewee file is loaded.
			dgDn.Rows.Clear();

			dgcRegion_ = new RegionDataGridViewComboBoxCell();

			foreach (Oid attrOid in DnAttributesOrdering.TelnoVik)
			{
				// An attribute absent from dn_ shows as an empty cell.
				String attrValue = dn_.HasAttribute(attrOid) ? dn_[attrOid] : String.Empty;

				// An empty Country value defaults to "RU".
				if (attrOid.Equals(KnownDnAttributes.Country) && attrValue.Equals(String.Empty))
					attrValue = "RU";

				// Cells are the hidden OID column, the display name and the value.
				// BeforeSwitchPages reads the OID cell back to know which attribute each row
				// holds.
				dgDn.Rows.Add(attrOid, attrOid.Name, attrValue);

				if (attrOid.Equals(KnownDnAttributes.State))
				{
					// The region list starts with the current value, so the cell shows it even
					// when it is not one of the listed regions.
					dgcRegion_.Items.Clear();

					dgcRegion_.Items.Add(attrValue);

					using (StringReader reader = new StringReader(TextResources.Regions))
					{
						String region;

						// Each line of the resource text becomes one list entry after the current
						// value.
						while ((region = reader.ReadLine()) != null)
							dgcRegion_.Items.Add(region);
					}

					dgcRegion_.Value = dgcRegion_.Items[0];

					// The row just added is the last one, so Count - 1 addresses it. Its plain
					// value cell is swapped for the combo cell.
					dgDn["gcDnAttrValue", dgDn.Rows.Count - 1] = dgcRegion_;
				}

				// Measured with the grid's own font, so the name column fits the widest name as
				// drawn.
				Int32 newNameWidth = TextRenderer.MeasureText(attrOid.Name, dgDn.Font).Width;

				if (newNameWidth > maxNameWidth)
					maxNameWidth = newNameWidth;
			}

			// The 10 pixels of padding keep the widest attribute name from being clipped.
			gcDnAttrName.Width = maxNameWidth + 10;

			// Puts the cursor on the first value cell so typing starts there.
			dgDn.CurrentCell = dgDn["gcDnAttrValue", 0];
		}

		/// <summary>
		/// Fills the usage drop-down with a placeholder followed by every predefined usage.
		/// Selecting index 0 keeps Next disabled through cbxEditCertUsage_CheckedChanged.
		/// </summary>
		private void InitCertUsageCombo()
		{
			// The capacity includes one extra slot for the placeholder entry, which is always at
			// index 0.
			ArrayList combo = new ArrayList(Config.PredefinedCertUsages.Count + 1);

			combo.Add(new KeyValuePair<String, CertificateUsage>("выберите область применения сертификата...", CertificateUsage.Empty));

			// Only pair.Value is used. The text shown comes from the usage's Name, not from the
			// dictionary key.
			foreach (KeyValuePair<String, CertificateUsage> pair in Config.PredefinedCertUsages)
				combo.Add(new KeyValuePair<String, CertificateUsage>(pair.Value.Name, pair.Value));

			// The placeholder makes Count at least 1 here.
			if (combo.Count > 0)
			{
				cmbxCertUsages.DataSource = combo;

				// "Key" and "Value" are the KeyValuePair property names, so the text comes from
				// Key and SelectedValue returns the CertificateUsage.
				cmbxCertUsages.DisplayMember = "Key";

				cmbxCertUsages.ValueMember = "Value";
			}
		}

		/// <summary>
		/// Adds one row for each oid element under the extended-key-usages group of the embedded
		/// OID list. Each row starts unchecked until SyncCertUsageGrid mirrors the chosen usage
		/// into it.
		/// </summary>
		private void InitCertUsageGrid()
		{
			Int32 maxOidWidth = 0;

			ResourceReader reader = new ResourceReader(typeof(Oid).Assembly);

			XPathDocument doc = new XPathDocument(new MemoryStream(reader.ReadResource("EvmeDex.Oid.Oids.xml")));

			// The double slash also matches oid elements nested at any depth inside the group.
			XPathNodeIterator nodes = doc.CreateNavigator().Select("/oids/group[@name='extended-key-usages']//oid");

			while (nodes.MoveNext())
			{
				Oid ekuOid = new Oid(nodes.Current.GetAttribute("value", String.Empty));

				// The OID text in the third cell is what both SyncCertUsageGrid and
				// BeforeSwitchPages turn back into an Oid.
				dgCertUsage.Rows.Add(false, ekuOid.Name, ekuOid.Value);

				Int32 newOidWidth = TextRenderer.MeasureText(ekuOid.Value, dgCertUsage.Font).Width;

				if (newOidWidth > maxOidWidth)
					maxOidWidth = newOidWidth;
			}

			// Same 10-pixel padding as the DN name column.
			gcCertUsageOid.Width = maxOidWidth + 10;
		}

		/// <summary>
		/// Offers three CSPs. The selected Csp supplies the container name length limit in
		/// AfterSwitchPages and the provider for KeyContainerDescriptor in GenerateRequest.
		/// </summary>
		private void InitCspCombo()
		{
			ArrayList csps = new ArrayList(3)
			{
				new KeyValuePair<String, Csp>("КриптоПро ГОСТ 34.10-2001", Csp.CryptoPro2001),
				new KeyValuePair<String, Csp>("Signal-COM ГОСТ 34.10-2001", Csp.SignalCom2001),
				new KeyValuePair<String, Csp>("Microsoft Enhanced Cryptographic Provider v1.0", Csp.MicrosoftEnhanced),
			};

			cmbxCsps.DataSource = csps;

			cmbxCsps.DisplayMember = "Key";

			cmbxCsps.ValueMember = "Value";
		}

		/// <summary>
		/// The constructor disables this combo, so the user cannot change it.
		/// PopulateSummaryTextBox prints the enum name of its SelectedValue.
		/// </summary>
		private void InitKeySpecCombo()
		{
			ArrayList combo = new ArrayList(3)
			{
				new KeyValuePair<String, KeySpec>("Нет",		KeySpec.Both),
				new KeyValuePair<String, KeySpec>("Подпись",		KeySpec.Signature),
				new KeyValuePair<String, KeySpec>("Обмен",		KeySpec.KeyExchange),
			};

			cmbxKeySpec.DataSource = combo;

			cmbxKeySpec.DisplayMember = "Key";

			cmbxKeySpec.ValueMember = "Value";
		}


		/// <summary>
		/// Entry 0 is None. AfterSwitchPages resets to index 0 when FnsRequirementsSupportIsNeeded
		/// is false, and GetSubjectSignatureQualification treats None as a value that takes no
		/// extra flags.
		/// </summary>
		private void InitSignatureQualificationCombo()
		{
			ArrayList combo = new ArrayList(6)
			{
				new KeyValuePair<String, SubjectSignatureQualification>("Не указана", SubjectSignatureQualification.None),
				new KeyValuePair<String, SubjectSignatureQualification>("Руководитель", SubjectSignatureQualification.Executive),
				new KeyValuePair<String, SubjectSignatureQualification>("Руководитель и главный бухгалтер", SubjectSignatureQualification.ExecutiveAndChiefAccountant),
				new KeyValuePair<String, SubjectSignatureQualification>("Главный бухгалтер", SubjectSignatureQualification.ChiefAccountant),
				new KeyValuePair<String, SubjectSignatureQualification>("Индивидуальный предприниматель", SubjectSignatureQualification.SoleProprietor),
				new KeyValuePair<String, SubjectSignatureQualification>("Другое должностное лицо / Наемный сотрудник", SubjectSignatureQualification.ResponsibleExecutor),
			};

			cmbxSignatureQualification.DataSource = combo;

			cmbxSignatureQualification.DisplayMember = "Key";

			cmbxSignatureQualification.ValueMember = "Value";
		}

		/// <summary>
		/// Loads the string-valued alternative names of a renewed certificate or request into
		/// reneweeAltNames_.
		/// </summary>
		private void InitReneweeAltNames(AlternativeNames altNames)
		{
			// Cleared so names from a previously loaded file do not mix with the new one.
			reneweeAltNames_.Clear();

			// Dictionary.Add throws on a duplicate OID. In that case the catch block in
			// BeforeSwitchPages reports the renewee as unreadable.
			foreach (EvmeDex.Enroll.Interfaces.Tuple<Oid, String> tuple in AlternativeNamesExtensions.GetStringAltNames(altNames))
				reneweeAltNames_.Add(tuple.First, tuple.Second);
		}

		private void wizRequestGenerator_Help(Object sender, EventArgs e)
		{
			helpProvider_.ShowHelp();
		}

		private void wizRequestGenerator_Settings(Object sender, EventArgs e)
		{
			settingsEditor_.EditSettings(true);
		}

		/// <summary>
		/// Opens the HTML form that GenerateRequest wrote next to the request. A failure on the
		/// finish page unchecks cbxShowForm, so this does nothing in that case.
		/// </summary>
		private void wizRequestGenerator_Finish(Object sender, EventArgs e)
		{
			if (cbxShowForm.Checked)
				FormViewerForm.ShowModal(reqFilename_ + ".html", this);
		}

		/// <summary>
		/// Runs before every page change. Setting e.Cancel keeps the wizard on the old page, and
		/// the early returns also skip the page-skipping logic at the end. Changing e.NewIndex
		/// redirects the move.
		/// </summary>
		private void wizRequestGenerator_BeforeSwitchPages(Object sender, Wizardry.Wizard.BeforeSwitchPagesEventArgs e)
		{
			var oldPage = wizRequestGenerator.Pages[e.OldIndex];

			// This is the requested page. The skip checks at the end compare against it, not
			// against the page finally shown.
			var newPage = wizRequestGenerator.Pages[e.NewIndex];

			// Renewal data is loaded only when leaving the start page, so the file is read again
			// every time the user passes forward from there.
			if (oldPage == wpStart && cbxRenew.Checked)
			{
				// Next stays disabled while this box is empty and renewal is checked, so a name is
				// normally present here.
				String reneweeFileName = tbxReneweeFileName.Text;

				try
				{
					// Opening the file first means a missing or locked file raises an exception,
					// and the catch below turns it into a warning. The type is decided from the
					// file name passed to DetermineFileType.
					using (FileStream file = File.OpenRead(reneweeFileName))
					{
						switch (PkiFileParser.DetermineFileType(reneweeFileName))
						{
							case PkiFileTypeTag.Certificate:
								Certificate certificate = PkiFactory.CreateCertificate(file);
								// The loaded subject replaces the whole DN, including anything
								// typed earlier on the DN page.
								dn_ = certificate.Subject.Dn;
								// The renewee's alternative names are not used directly. They are
								// kept in reneweeAltNames_ only as fallback values when the names
								// page is filled in.
								altNames_ = new AlternativeNames();
								// altNames_ is reset to empty before the renewee names are stored,
								// so the next usage change finds none of the old grid values to
								// reuse.
								InitReneweeAltNames(AlternativeNamesExtractor.ExtractAlternativeNames(certificate));
								break;

							case PkiFileTypeTag.CertificateRequest:
								CertificateRequest request = PkiFactory.CreateCertificateRequest(file);
								dn_ = request.Subject.Dn;
								altNames_ = new AlternativeNames();
								// Same handling as the certificate case, but using the request's
								// subject and alternative names.
								InitReneweeAltNames(AlternativeNamesExtractor.ExtractAlternativeNames(request));
								break;

							default:
								// This is thrown inside the try block, so an unsupported file type
								// ends up as a warning and the wizard stays on the start page.
								throw new ArgumentException(String.Format("Файл {0} должен содержать сертификат или запрос на сертификат.", reneweeFileName));
						}
					}
				}
				catch (Exception ex)
				{
					ShowWarning(String.Format("Не удалось загрузить информацию из файла {0} для создания запроса на обновление. {1}", reneweeFileName, ex.Message));
					// Cancelling keeps the user on the start page with the renewal box still
					// checked, so they can pick another file.
					e.Cancel = true;
					return;
				}

				// Reached only after a successful load, so the DN grid now shows the loaded
				// subject.
				InitDnGrid();
			}

			// This runs in both directions, so going back from the usage page also replaces
			// certUsage_ and rebuilds both grids. Any alternative name values typed earlier are
			// lost unless GetOtherNameAltName finds them in altNames_.
			if (oldPage == wpCertUsage)
				UpdateCertUsage((CertificateUsage) cmbxCertUsages.SelectedValue);

			if (oldPage == wpCertUsageAdvanced)
			{
				ArrayList ekusList = new ArrayList();

				// Every row was added with false in the checkbox cell, and SyncCertUsageGrid
				// writes only Booleans, so the cast always finds a Boolean.
				foreach (DataGridViewRow ekuRow in dgCertUsage.Rows)
				{
					if (((Boolean) ekuRow.Cells["gcCertUsageCheckedStatus"].Value) == true)
						ekusList.Add(new Oid((String) ekuRow.Cells["gcCertUsageOid"].Value));
				}

				if (ekusList.Count > 0)
					UpdateCertUsage(new CertificateUsage("user-defined", "сформирована пользователем", (Oid[]) ekusList.ToArray(typeof(Oid))));
				else
				{
					// The check blocks only forward moves. Going back with nothing checked leaves
					// certUsage_ as it was.
					if (e.NewIndex > e.OldIndex)
					{
						ShowWarning("Необходимо указать по крайней мере одну область\r\nприменения сертификата");
						e.Cancel = true;
						return;
					}
				}
			}

			if (oldPage == wpDn)
			{
				// The DN is rebuilt from the grid in both directions so that edits survive going
				// back. The name policy is checked only when moving forward.
				DistinguishedNameBuilder dnBuilder = new DistinguishedNameBuilder();

				foreach (DataGridViewRow attrRow in dgDn.Rows)
					dnBuilder.AppendOrReplace((Oid) attrRow.Cells["gcDnAttrOid"].Value, (String) attrRow.Cells["gcDnAttrValue"].Value);

				// dn_ already holds the edits at this point, even if the policy check below
				// cancels the move.
				dn_ = dnBuilder.ToDistinguishedName();

				if (e.NewIndex > e.OldIndex)
				{
					// The policy is chosen by the usage's EKUs and checks only the subject name.
					NamePolicyResult result = GlobalNamePolicyResolver.Instance.Resolve(certUsage_.Ekus).Verify(dn_);

					if (!result.Succeeded)
					{
						ShowWarning(result.ErrorMessage);
						e.Cancel = true;
						return;
					}
				}
			}

			if (oldPage == wpAltNames)
			{
				// altNames_ is rebuilt from the grid on every exit. Rows with empty values are
				// left out, so a blank row adds no name.
				altNames_ = new AlternativeNames();

				foreach (DataGridViewRow attrRow in dgAltNames.Rows)
				{
					Oid type = (Oid) attrRow.Cells["gcAltNameAttrOid"].Value;

					String value = (String) attrRow.Cells["gcAltNameAttrValue"].Value;

					if (!String.IsNullOrEmpty(value))
					{
						// The e-mail row uses the DN e-mail attribute OID, matching the row that
						// SyncAltNamesGrid adds for an empty RFC 822 name.
						if (type.Equals(KnownDnAttributes.EmailAddress))
							altNames_.Rfc822Name = new Rfc822GN(value);
						else
						{
							Type ognType;

							// A row type that is neither e-mail nor a known other-name type throws
							// here. The exception is not caught in this handler.
							if (!GeneralName.KnownOtherNames.TryGetValue(type, out ognType))
								throw new ApplicationException(String.Format("Неизвестный тип Альтернативного Имени: {0}.", type));

							// Every known other-name type is expected to have a public constructor
							// that takes a single String.
							ConstructorInfo ctor = ognType.GetConstructor(new Type[] { typeof (String) });

							// Example: a row whose OID maps to a StringOGN subtype with value
							// "123" yields that subtype built from "123". The object is then added
							// to the new set.
							OtherNameGN on = (OtherNameGN) ctor.Invoke(new Object[] { value });

							altNames_.AddOtherName(on);
						}
					}
				}

				if (e.NewIndex > e.OldIndex)
				{
					// Same policy lookup as on the DN page, applied to the rebuilt alternative
					// names.
					NamePolicyResult result = GlobalNamePolicyResolver.Instance.Resolve(certUsage_.Ekus).Verify(altNames_);

					if (!result.Succeeded)
					{
						ShowWarning(result.ErrorMessage);
						e.Cancel = true;
						return;
					}
				}
			}

			if (oldPage == wpPrivateUserData)
			{
				if (e.NewIndex > e.OldIndex)
				{
					// Checks the complete enrollment data, which also includes the certificate
					// policies derived from the signature qualification.
					NamePolicyResult result = GlobalNamePolicyResolver.Instance.ResolveAndVerify(GetEnrollmentData());

					if (!result.Succeeded)
					{
						ShowWarning(result.ErrorMessage);
						e.Cancel = true;
						return;
					}
				}
			}

			if (oldPage == wpSaveToFile)
			{
				// Taken exactly as typed before the two normalisations below.
				reqFilename_ = tbxRequestFileName.Text;

				// A name with no extension gets ".p10". Relative names are made absolute so that
				// the request, its ".html" form and its ".private.xml" file all sit next to each
				// other.
				if (!Path.HasExtension(reqFilename_))
					reqFilename_ += ".p10";

				if (!Path.IsPathRooted(reqFilename_))
					reqFilename_ = Path.GetFullPath(reqFilename_);
			}

			// Skipping a page is done by moving NewIndex one more step in the direction of travel.
			// The advanced usage grid is shown only when manual editing is checked. The order in
			// the Pages list is wpStart, wpCertUsage, wpCertUsageAdvanced, wpDn, wpAltNames, and
			// so on, so going forward from wpCertUsage lands on wpDn, and going back from wpDn
			// lands on wpCertUsage.
			if (newPage == wpCertUsageAdvanced && !cbxEditCertUsage.Checked)
				e.NewIndex += e.NewIndex > e.OldIndex ? +1 : -1;

			// The alternative names page is skipped when the usage requires no names. The grid was
			// already rebuilt by UpdateCertUsage when the user left a usage page, so this check
			// needs that page to have been left first.
			if (newPage == wpAltNames && dgAltNames.Rows.Count == 0)
				e.NewIndex += e.NewIndex > e.OldIndex ? +1 : -1;
		}

		/// <summary>
		/// Runs after the switch. It prefills and enables controls on the page now shown, and
		/// performs generation on the finish page.
		/// </summary>
		private void wizRequestGenerator_AfterSwitchPages(Object sender, Wizardry.Wizard.AfterSwitchPagesEventArgs e)
		{
			var page = wizRequestGenerator.Pages[e.NewIndex];

			// Page changes do not raise CheckedChanged, so the Next state for this page is
			// recomputed by hand.
			if (page == wpCertUsage)
				cbxEditCertUsage_CheckedChanged(null, null);

			if (page == wpKeyOptions)
				wizRequestGenerator.NextEnabled = !String.IsNullOrEmpty(tbxContainerName.Text);

			if (page == wpSaveToFile)
				wizRequestGenerator.NextEnabled = !String.IsNullOrEmpty(tbxRequestFileName.Text);

			if (page == wpAltNames)
			{
				// Each rule below fills only rows whose OID it matches. Because every rule checks
				// that OID, at most one rule applies to a given row.
				foreach (DataGridViewRow attrRow in dgAltNames.Rows)
				{
					// Only empty cells are prefilled, so values the user typed are never
					// overwritten. Each OID-specific rule fills the cell only when its regex
					// matches. For the client ID the whole UnstructuredName is copied; for the
					// other IDs only the "Id" group of the CN is used.
					if (String.IsNullOrEmpty((String) attrRow.Cells["gcAltNameAttrValue"].Value))
					{
						Oid attrOid = (Oid) attrRow.Cells["gcAltNameAttrOid"].Value;

						// Both subject values are read again for each empty row. The null checks
						// below guard the regex calls.
						String commonName = dn_[KnownDnAttributes.CommonName];

						String unstructuredName = dn_[KnownDnAttributes.UnstructuredName];

						if (attrOid.Equals(KonturExternClientIdOGN.OID) && unstructuredName != null)
						{
							Match match = KeClientIdFormatNPR.Match(unstructuredName);

							if (match.Success)
								attrRow.Cells["gcAltNameAttrValue"].Value = unstructuredName;
						}

						if (attrOid.Equals(KonturExternIfnsIdOGN.OID) && commonName != null)
						{
							Match match = IfnsCnRegexpMatchNPR.Match(commonName);

							// Example: if the common name matches the pattern, only the text
							// captured by the "Id" group goes into the cell, not the whole name.
							if (match.Success)
								attrRow.Cells["gcAltNameAttrValue"].Value = match.Groups["Id"].Value;
						}

						if (attrOid.Equals(KonturExternOpfrIdOGN.OID) && commonName != null)
						{
							Match match = OpfrCnRegexpMatchNPR.Match(commonName);

							if (match.Success)
								attrRow.Cells["gcAltNameAttrValue"].Value = match.Groups["Id"].Value;
						}

						if (attrOid.Equals(KonturExternStatIdOGN.OID) && commonName != null)
						{
							Match match = StatCnRegexpMatchNPR.Match(commonName);

							if (match.Success)
								attrRow.Cells["gcAltNameAttrValue"].Value = match.Groups["Id"].Value;
						}

						if (attrOid.Equals(KonturExternRtnIdOGN.OID) && commonName != null)
						{
							Match match = RtnCnRegexpMatchNPR.Match(commonName);

							if (match.Success)
								attrRow.Cells["gcAltNameAttrValue"].Value = match.Groups["Id"].Value;
						}

						String email = dn_[KnownDnAttributes.EmailAddress];

						// The e-mail row takes the subject's e-mail attribute when it is
						// non-empty.
						if (attrOid.Equals(KnownDnAttributes.EmailAddress) && !String.IsNullOrEmpty(email))
							attrRow.Cells["gcAltNameAttrValue"].Value = email;

						// Values from the renewed certificate or request are used only when none
						// of the rules above produced a value.
						if (String.IsNullOrEmpty((String) attrRow.Cells["gcAltNameAttrValue"].Value) &&
							reneweeAltNames_.ContainsKey(attrOid))
							attrRow.Cells["gcAltNameAttrValue"].Value = reneweeAltNames_[attrOid];
					}
				}
			}

			if (page == wpKeyOptions)
			{
				// This is recomputed every time the page opens, so a change the user made by hand
				// is reset after going back and forward again.
				cbxMarkKeyExportable.Checked = !CertificateUsageTraits.PrivateKeyShouldNotBeExportable(certUsage_);

				if (String.IsNullOrEmpty(tbxContainerName.Text))
				{
					// The same hint and decoration are used for the request file name on the save
					// page.
					String baseName = KeyContainerHelper.SuggestContainerNameHint(dn_);

					String extContName = KeyContainerHelper.DecorateContainerName(baseName);

					// The suggested name is cut to the selected CSP's limit. For example, a
					// 60-character name with a limit of 40 keeps its first 40 characters. A name
					// the user typed is kept as it is.
					Int32 maxNameLen = ((Csp) cmbxCsps.SelectedValue).MaxKeyContainerNameLength;

					tbxContainerName.Text = extContName.Substring(0, Math.Min(extContName.Length, maxNameLen));
				}
			}

			// The request name is suggested only when the box is empty, so a name typed earlier
			// survives later visits.
			if (page == wpSaveToFile && String.IsNullOrEmpty(tbxRequestFileName.Text))
			{
				String baseName = KeyContainerHelper.SuggestContainerNameHint(dn_);

				String extContName = KeyContainerHelper.DecorateContainerName(baseName);

				// The suggested file name is the decorated container hint plus ".p10". On leaving,
				// BeforeSwitchPages then makes it absolute.
				tbxRequestFileName.Text = extContName + ".p10";
			}

			if (page == wpPrivateUserData)
			{
				// This single flag decides whether the qualification combo and the representative
				// checkbox are editable on this page.
				Boolean kontur = CertificateUsageTraits.FnsRequirementsSupportIsNeeded(certUsage_);
				cmbxSignatureQualification.Enabled = kontur;
				cbxAuthorizedRepresentative.Enabled = kontur;

				// When FNS support is not needed, the qualification and the representative flag
				// are forced back to their neutral values, so a choice made earlier under another
				// usage cannot reach the request.
				if (!kontur)
				{
					cmbxSignatureQualification.SelectedIndex = 0;
					cbxAuthorizedRepresentative.Checked = false;
				}
			}

			if (page == wpSummary)
			{
				// Built on every entry, so it reflects any changes made after going back.
				PopulateSummaryTextBox();

				// The Next button reads "Generate" only on the summary page. Every other page gets
				// back the text saved in the constructor.
				wizRequestGenerator.NextText = "&Generate";
			}
			else
				wizRequestGenerator.NextText = defaultNextText_;

			if (page == wpFinish)
			{
				try
				{
					// The request and the form are written before the private attributes file. If
					// generation fails, no private file is written, and the failure is shown on
					// the finish page instead of being thrown.
					GenerateRequest();
					GeneratePrivateReqAttrsFile();

					// The text names both files written by GenerateRequest.
					StringBuilder description = new StringBuilder();
					description.AppendLine("Запрос был сохранен в файл " + reqFilename_);
					description.AppendLine();
					description.AppendLine("Бланк запроса был сохранен в файл " + reqFilename_ + ".html");

					wpFinish.Title = "Мастер успешно завершил работу";
					wpFinish.Description = description.ToString();

					// The checkbox is shown only after success. It stays checked unless the user
					// clears it, and the Finish handler then opens the form.
					cbxShowForm.Visible = true;
				}
				catch (Exception ex)
				{
					wpFinish.Title = "Работа мастера была прервана из-за ошибки";

					// The "show form" option is unchecked after a failure so that the Finish
					// handler does not try to open a form that was never written.
					cbxShowForm.Checked = false;

					// The as cast yields null for any other exception type, and those keep the
					// default description.
					CryptoApiException cae = ex as CryptoApiException;

					if (cae != null)
					{
						// Only these three error codes get a specific description. Any other error
						// keeps the page's default text, with details shown in the error dialog.
						if (cae.ErrorCode == SCARD_W_CANCELLED_BY_USER)
							wpFinish.Description = "Действие было отменено пользователем.";
						else if (cae.ErrorCode == NTE_EXISTS)
							wpFinish.Description = "Не удалось создать ключевой контейнер с автоматически \r\n\t\t\t\t\t\t\t\tсформированным именем, несмотря на то, что в процессе \r\n\t\t\t\t\t\t\t\tего выбора ключевых контейнеров с таким именем в системе \r\n\t\t\t\t\t\t\t\tобнаружено не было. Эта ошибка может быть вызвана тем, \r\n\t\t\t\t\t\t\t\tчто в реестре был сохранен пароль на ключевой контейнер, \r\n\t\t\t\t\t\t\t\tрасположенный на съемном носителе, с таким же именем. \r\n\t\t\t\t\t\t\t\tУдалите сохраненные пароли при помощи оснастки \r\n\t\t\t\t\t\t\t\tКриптоПро и повторите попытку формирования запроса.";
						else if (cae.ErrorCode == NTE_FAIL && cbxUseLocalMachineStore.Checked)
							wpFinish.Description = "Не удалось создать ключевой контейнер в хранилище \r\n\t\t\t\t\t\t\t\tкомпьютера. Возможно, у вас недостатчно прав \r\n\t\t\t\t\t\t\t\tдля выполнения этой операции.";
					}

					// Every failure is logged and shown in the error dialog, whether or not a
					// specific description was chosen.
					Log.Error("В процессе формирования запроса произошла ошибка:", ex);

					ErrorInfoForm.ShowException("В процессе формирования запроса произошла ошибка:", ex, this);
				}
			}
		}

		private void btnSelectRenewee_Click(Object sender, EventArgs e)
		{
			// Only a confirmed dialog changes the text. The TextChanged handler then recomputes
			// Next.
			if (ofdRenewee.ShowDialog() == DialogResult.OK)
				tbxReneweeFileName.Text = ofdRenewee.FileName;
		}

		private void cbxRenew_CheckedChanged(Object sender, EventArgs e)
		{
			// Example: unchecked gives Next enabled. Checked with an empty box gives it disabled.
			// Checked with "a.cer" gives it enabled.
			tbxReneweeFileName.Visible = btnSelectRenewee.Visible = cbxRenew.Checked;

			// Next stays disabled until a file is named, but only while renewal is checked.
			wizRequestGenerator.NextEnabled = !cbxRenew.Checked ||
				(cbxRenew.Checked && !String.IsNullOrEmpty(tbxReneweeFileName.Text));
		}

		private void tbxReneweeFileName_TextChanged(Object sender, EventArgs e)
		{
			wizRequestGenerator.NextEnabled = !cbxRenew.Checked ||
				(cbxRenew.Checked && !String.IsNullOrEmpty(tbxReneweeFileName.Text));
		}

		private void btnOpenFileDialog_Click(Object sender, EventArgs e)
		{
			if (sfdRequest.ShowDialog() == DialogResult.OK)
				tbxRequestFileName.Text = sfdRequest.FileName;
		}

		/// <summary>
		/// Also wired to cmbxCertUsages.SelectedIndexChanged, so both the checkbox and the
		/// drop-down recompute Next.
		/// </summary>
		private void cbxEditCertUsage_CheckedChanged(Object sender, EventArgs e)
		{
			// Index 0 is the placeholder entry, so Next is enabled only once a real usage is
			// chosen or manual editing is on.
			wizRequestGenerator.NextEnabled = cbxEditCertUsage.Checked || cmbxCertUsages.SelectedIndex != 0;
		}

		/// <summary>
		/// Any non-empty text enables Next. BeforeSwitchPages normalises the name later.
		/// </summary>
		private void tbxRequestFileName_TextChanged(Object sender, EventArgs e)
		{
			wizRequestGenerator.NextEnabled = !String.IsNullOrEmpty(tbxRequestFileName.Text);
		}

		private void tbxContainerName_TextChanged(Object sender, EventArgs e)
		{
			wizRequestGenerator.NextEnabled = !String.IsNullOrEmpty(tbxContainerName.Text);
		}

		/// <summary>
		/// The order matters. UpdateAltNames must run while altNames_ still holds the previous set,
		/// so that existing values can be reused. SyncAltNamesGrid must run after it, so the grid
		/// shows the new set.
		/// </summary>
		private void UpdateCertUsage(CertificateUsage certUsage)
		{
			certUsage_ = certUsage;

			SyncCertUsageGrid();

			UpdateAltNames();

			SyncAltNamesGrid();
		}

		/// <summary>
		/// Brings the advanced grid's checkboxes in line with certUsage_, so the advanced page
		/// opens on the preset selection.
		/// </summary>
		private void SyncCertUsageGrid()
		{
			if (certUsage_ != null)
			{
				// Each checkbox mirrors whether the chosen usage contains that row's EKU, so the
				// advanced page starts from the preset selection.
				foreach (DataGridViewRow ekuRow in dgCertUsage.Rows)
					ekuRow.Cells["gcCertUsageCheckedStatus"].Value = certUsage_.Ekus.Contains(new Oid((String) ekuRow.Cells["gcCertUsageOid"].Value));

				// Forces a repaint so the new check states show at once.
				dgCertUsage.Update();
			}
		}

		/// <summary>
		/// Returns the existing name object of the given type from altNames_, or a new one built
		/// from an empty string. The type must have a public static OID field holding an Oid and a
		/// public constructor that takes one String.
		/// </summary>
		private StringOGN GetOtherNameAltName(Type ognType)
		{
			FieldInfo oidField = ognType.GetField("OID", BindingFlags.Public | BindingFlags.Static);

			// Any value already present in altNames_ for this type is reused, so switching to a
			// usage that needs the same name keeps what the user entered. This only works while
			// altNames_ still holds the old set, which is why UpdateAltNames assigns the new set
			// last.
			StringOGN on = altNames_.FindOtherName((Oid) oidField.GetValue(null)) as StringOGN;

			if (on == null)
			{
				ConstructorInfo ctor = ognType.GetConstructor(new Type[] { typeof (String) });

				on = (StringOGN) ctor.Invoke(new Object[] { String.Empty });
			}

			return on;
		}

		/// <summary>
		/// Builds a fresh set with one entry per name kind that the usage's EKUs call for. The RFC
		/// 822 name starts with an empty value so the grid shows an e-mail row to fill in.
		/// </summary>
		private void UpdateAltNames()
		{
			AlternativeNames altNames = new AlternativeNames();

			if (certUsage_.Ekus.Contains(KnownEkus.EmailProtection))
				altNames.Rfc822Name = new Rfc822GN(String.Empty);

			if (certUsage_.Ekus.Contains(KnownEkus.SmartCardLogon))
				altNames.AddOtherName(GetOtherNameAltName(typeof (PrincipalNameOGN)));
			
			// Either EKU leads to the same client ID name, so it is added once even when both are
			// present.
			if (certUsage_.Ekus.Contains(KnownEkus.KeClient) || certUsage_.Ekus.Contains(KnownEkus.Fst))
				altNames.AddOtherName(GetOtherNameAltName(typeof (KonturExternClientIdOGN)));

			if (certUsage_.Ekus.Contains(KnownEkus.KeIfns))
				altNames.AddOtherName(GetOtherNameAltName(typeof (KonturExternIfnsIdOGN)));

			if (certUsage_.Ekus.Contains(KnownEkus.KeOpfr))
				altNames.AddOtherName(GetOtherNameAltName(typeof (KonturExternOpfrIdOGN)));

			if (certUsage_.Ekus.Contains(KnownEkus.KeStat))
				altNames.AddOtherName(GetOtherNameAltName(typeof (KonturExternStatIdOGN)));

			if (certUsage_.Ekus.Contains(KnownEkus.KeRtn))
				altNames.AddOtherName(GetOtherNameAltName(typeof (KonturExternRtnIdOGN)));

			if (certUsage_.Ekus.Contains(KnownEkus.TrustPortalService))
				altNames.AddOtherName(GetOtherNameAltName(typeof (TrustPortalServiceIdOGN)));

			// Assigned last, because every GetOtherNameAltName call above reads the previous
			// altNames_.
			altNames_ = altNames;
		}

		/// <summary>
		/// Rebuilds the alternative names grid from altNames_. An empty grid makes
		/// BeforeSwitchPages skip the page.
		/// </summary>
		private void SyncAltNamesGrid()
		{
			Int32 maxNameWidth = 0;

			dgAltNames.Rows.Clear();

			List<EvmeDex.Enroll.Interfaces.Tuple<Oid, String>> entries = new List<EvmeDex.Enroll.Interfaces.Tuple<Oid, String>>();

			// An empty RFC 822 name is added explicitly with an empty value so that an e-mail row
			// appears for the user to fill in.
			if (altNames_.Rfc822Name != null && String.IsNullOrEmpty(altNames_.Rfc822Name.Name))
				entries.Add(new EvmeDex.Enroll.Interfaces.Tuple<Oid, String>(KnownDnAttributes.EmailAddress, String.Empty));

			entries.AddRange(AlternativeNamesExtensions.GetStringAltNames(altNames_));

			foreach (EvmeDex.Enroll.Interfaces.Tuple<Oid, String> tuple in entries)
			{
				Oid altNameOid = tuple.First;

				// Cells are the hidden OID, the display name and the value. BeforeSwitchPages
				// reads them back in the same order.
				dgAltNames.Rows.Add(altNameOid, altNameOid.Name, tuple.Second);

				Int32 newNameWidth = TextRenderer.MeasureText(altNameOid.Name, dgAltNames.Font).Width;

				if (newNameWidth > maxNameWidth)
					maxNameWidth = newNameWidth;
			}

			// Example: a widest name of 60 pixels gives 70, so the column keeps its minimum width
			// of 100 set in InitializeComponent.
			gcAltNameAttrName.Width = Math.Max(gcAltNameAttrName.MinimumWidth, maxNameWidth + 10);

			// An empty grid has no cell to focus, hence the guard.
			if (dgAltNames.RowCount > 0)
				dgAltNames.CurrentCell = dgAltNames["gcAltNameAttrValue", 0];
		}

		private void ShowWarning(String msg)
		{
			// The form's title is used as the caption.
			MessageBox.Show(this, msg, Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		/// <summary>
		/// Assembles the summary from the fields and controls. reqFilename_ is already normalised
		/// because the save page comes right before the summary.
		/// </summary>
		private void PopulateSummaryTextBox()
		{
			StringBuilder summary = new StringBuilder();
			
			summary.Append("Владелец сертификата: ");
			summary.Append(dn_.ToDirectoryString(DistinguishedName.RepresentationStyle.Default));
			summary.Append(Environment.NewLine);

			// The passport and phrase sections appear only when their boxes hold text, and each is
			// preceded by a blank line.
			if (!tbxPspData.Text.Equals(String.Empty))
			{
				summary.Append(Environment.NewLine);
				summary.Append("Паспортные данные: ");
				summary.Append(tbxPspData.Text);
				summary.Append(Environment.NewLine);
			}

			if (!tbxSecretPhrase.Text.Equals(String.Empty))
			{
				summary.Append(Environment.NewLine);
				summary.Append("Кодовая фраза: ");
				summary.Append(tbxSecretPhrase.Text);
				summary.Append(Environment.NewLine);
			}

			summary.Append(Environment.NewLine);

			summary.Append("Область применения сертификата: ");

			foreach (Oid eku in certUsage_.Ekus)
				summary.Append(eku.ToString(true) + ", ");

			// This drops the ", " left after the last EKU.
			summary.Remove(summary.Length - 2, 2);

			summary.Append(Environment.NewLine);
			summary.Append(Environment.NewLine);

			// The qualification shown includes the flags GetSubjectSignatureQualification adds, so
			// it matches what goes into the request.
			summary.Append(String.Format("Квалификация подписи владельца сертификата: {0}", SubjectSignatureQualificationTranscripter.Transcript(GetSubjectSignatureQualification())));

			summary.Append(Environment.NewLine);
			summary.Append(Environment.NewLine);

			summary.Append("Криптопровайдер: ");
			summary.Append(((Csp)cmbxCsps.SelectedValue).Name);
			summary.Append(Environment.NewLine);
			summary.Append("Имя ключевого контейнера: ");
			summary.Append(tbxContainerName.Text);
			summary.Append(Environment.NewLine);
			summary.Append("Дополнительные параметры ключа: ");
			StringBuilder descriptionList = new StringBuilder();
			descriptionList.Append(cbxMarkKeyExportable.Checked ? "Разрешить экспорт ключа, " : String.Empty);
			descriptionList.Append(cbxStrongKey.Checked ? "Дополнительная защита ключа, " : String.Empty);
			descriptionList.Append(cbxUseLocalMachineStore.Checked ? "Использовать системный реестр, " : String.Empty);
			// This drops the trailing ", ". If no option is checked, the summary shows "Нет"
			// instead.
			summary.Append(descriptionList.Length > 0 ? descriptionList.ToString(0, descriptionList.Length - 2) : "Нет");
			summary.Append(Environment.NewLine);
			summary.Append("Ограничения на использование ключа: ");
			// Prints the enum member name of the selected key spec.
			summary.Append(cmbxKeySpec.SelectedValue.ToString());
			summary.Append(Environment.NewLine);
			summary.Append(Environment.NewLine);

			summary.Append("Имя файла с запросом на сертификат: ");
			summary.Append(reqFilename_);

			rtbxSummary.Text = summary.ToString();
		}


		/// <summary>
		/// Forms a certificate request in accordance with user-specified options
		/// </summary>
		private void GenerateRequest()
		{
			// The descriptor combines the chosen CSP, the container name and whether the local
			// machine store is used.
			KeyContainerDescriptor keyCont = new KeyContainerDescriptor((Csp) cmbxCsps.SelectedValue, tbxContainerName.Text, cbxUseLocalMachineStore.Checked);

			// Uses the same GetEnrollmentData that the private data page verified, so the request
			// matches the data that passed the policy check.
			CertificateRequest request = Config.DefaultCertificateEnrollment.GenerateRequest(GetEnrollmentData(), keyCont);

			// File.WriteAllText replaces an existing file of the same name. The form is written
			// only if this write succeeds.
			File.WriteAllText(reqFilename_, request.Base64Encoding);

			// The HTML form is built from the request and the phrase typed on the private data
			// page.
			File.WriteAllText(reqFilename_ + ".html", PkiFormGenerator.CreateForm(request, tbxSecretPhrase.Text));
		}

		/// <summary>
		/// Combines the current usage, subject and alternative names with the list of EKUs and
		/// policies derived from the usage and the signature qualification.
		/// </summary>
		private RawEnrollmentData GetEnrollmentData()
		{
			IEnumerable<Oid> ekusAndPolicies = EnrollmentDataConversions.PrepareCertificatePoliciesList(certUsage_, GetSubjectSignatureQualification());

			return new RawEnrollmentData(certUsage_, dn_, altNames_, ekusAndPolicies);
		}

		/// <summary>
		/// Example: Executive with the representative box checked returns Executive |
		/// AuthorizedRepresentative | ResponsibleExecutor. Choosing ResponsibleExecutor alone
		/// returns it unchanged, because OR-ing the same flag has no effect.
		/// </summary>
		private SubjectSignatureQualification GetSubjectSignatureQualification()
		{
			SubjectSignatureQualification qualificationOption = (SubjectSignatureQualification) cmbxSignatureQualification.SelectedValue;

			// None is returned without any extra flags. Every other choice gets the
			// ResponsibleExecutor flag, plus AuthorizedRepresentative when that box is checked.
			if (qualificationOption == SubjectSignatureQualification.None)
				return qualificationOption;

			if (cbxAuthorizedRepresentative.Checked)
				qualificationOption |= SubjectSignatureQualification.AuthorizedRepresentative;

			qualificationOption |= SubjectSignatureQualification.ResponsibleExecutor;

			return qualificationOption;
		}

		/// <summary>
		/// Writes a privaterequestattributes root element with passport and secret children next to
		/// the request. It runs only after GenerateRequest succeeds.
		/// </summary>
		private void GeneratePrivateReqAttrsFile()
		{
			XmlWriter private_req_attrs = XmlWriter.Create(reqFilename_ + ".private.xml", Config.XmlWriterSettings);
			private_req_attrs.WriteStartElement("privaterequestattributes");
			private_req_attrs.WriteElementString("passport", tbxPspData.Text);
			private_req_attrs.WriteElementString("secret", tbxSecretPhrase.Text);
			private_req_attrs.WriteEndElement();
			// Close flushes the buffered XML and releases the file.
			private_req_attrs.Close();
		}

		/// <summary>
		/// For text cells the cast yields null and nothing changes. Only the region cell has a
		/// ComboBox editor.
		/// </summary>
		private void dgDn_EditingControlShowing(Object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			// The DropDown style allows free text, so a region that is not in the list can be
			// typed in.
			ComboBox combo = e.Control as ComboBox;

			if (combo != null)
				combo.DropDownStyle = ComboBoxStyle.DropDown;
		}

		private void dgDn_CellValidating(Object sender, DataGridViewCellValidatingEventArgs e)
		{
			// CurrentCell is the cell being validated, so the cast succeeds only for the region
			// cell.
			RegionDataGridViewComboBoxCell currentComboBoxCell = dgDn.CurrentCell as RegionDataGridViewComboBoxCell;

			if (currentComboBoxCell != null)
			{
				// Typed text is added to the items before validation completes, because the combo
				// cell rejects values that are not in its item list. The text is held in NewValue
				// until CellValidated applies it.
				if (!currentComboBoxCell.Items.Contains(e.FormattedValue))
					currentComboBoxCell.Items.Add(e.FormattedValue);

				currentComboBoxCell.NewValue = e.FormattedValue;
			}
		}

		private void dgDn_CellValidated(Object sender, DataGridViewCellEventArgs e)
		{
			// Applies the text stored by CellValidating. Without this step a typed region would
			// not stay in the cell.
			RegionDataGridViewComboBoxCell currentComboBoxCell = dgDn.CurrentCell as RegionDataGridViewComboBoxCell;

			if (currentComboBoxCell != null)
				currentComboBoxCell.Value = currentComboBoxCell.NewValue;
		}

		/// <summary>
		/// components is null unless the form's initialisation assigns it, hence the check.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Creates the controls, adds the pages to the wizard and wires the events. The order of
		/// Pages.AddRange sets the indexes that BeforeSwitchPages compares to tell forward from
		/// back and uses to skip pages; the order of Controls.Add does not affect them.
		/// </summary>
		private void InitializeComponent()
		{
			DataGridViewCellStyle gcAltNameAttrNameDefaultCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle gcDnAttrNameDefaultCellStyle = new DataGridViewCellStyle();
			sfdRequest = new SaveFileDialog();
			ofdRenewee = new OpenFileDialog();
			wizRequestGenerator = new Wizardry.Wizard();
			wpStart = new Wizardry.WizardPage();
			cbxRenew = new CheckBox();
			btnSelectRenewee = new Button();
			tbxReneweeFileName = new TextBox();
			wpFinish = new Wizardry.WizardPage();
			cbxShowForm = new CheckBox();
			wpSummary = new Wizardry.WizardPage();
			rtbxSummary = new RichTextBox();
			wpSaveToFile = new Wizardry.WizardPage();
			btnOpenFileDialog = new Button();
			tbxRequestFileName = new TextBox();
			lblRequestFileName = new Label();
			wpKeyOptions = new Wizardry.WizardPage();
			lblKeySpec = new Label();
			cmbxKeySpec = new ComboBox();
			cbxUseLocalMachineStore = new CheckBox();
			cbxMarkKeyExportable = new CheckBox();
			tbxContainerName = new TextBox();
			lblContainerName = new Label();
			lblCsp = new Label();
			cmbxCsps = new ComboBox();
			cbxStrongKey = new CheckBox();
			wpPrivateUserData = new Wizardry.WizardPage();
			tbxSecretPhrase = new TextBox();
			lblSecretPhrase = new Label();
			tbxPspData = new TextBox();
			lblPspData = new Label();
			cbxAuthorizedRepresentative = new CheckBox();
			cmbxSignatureQualification = new ComboBox();
			lblSignatureQualification = new Label();
			wpAltNames = new Wizardry.WizardPage();
			dgAltNames = new DataGridView();
			gcAltNameAttrOid = new DataGridViewTextBoxColumn();
			gcAltNameAttrName = new DataGridViewTextBoxColumn();
			gcAltNameAttrValue = new DataGridViewTextBoxColumn();
			wpDn = new Wizardry.WizardPage();
			dgDn = new DataGridView();
			gcDnAttrOid = new DataGridViewTextBoxColumn();
			gcDnAttrName = new DataGridViewTextBoxColumn();
			gcDnAttrValue = new DataGridViewTextBoxColumn();
			wpCertUsageAdvanced = new Wizardry.WizardPage();
			dgCertUsage = new DataGridView();
			gcCertUsageCheckedStatus = new DataGridViewCheckBoxColumn();
			gcCertUsageName = new DataGridViewTextBoxColumn();
			gcCertUsageOid = new DataGridViewTextBoxColumn();
			wpCertUsage = new Wizardry.WizardPage();
			lblCertUsages = new Label();
			cmbxCertUsages = new ComboBox();
			cbxEditCertUsage = new CheckBox();
			wizRequestGenerator.SuspendLayout();
			wpStart.SuspendLayout();
			wpFinish.SuspendLayout();
			wpSummary.SuspendLayout();
			wpSaveToFile.SuspendLayout();
			wpKeyOptions.SuspendLayout();
			wpPrivateUserData.SuspendLayout();
			wpAltNames.SuspendLayout();
			((ISupportInitialize)dgAltNames).BeginInit();
			wpDn.SuspendLayout();
			((ISupportInitialize)dgDn).BeginInit();
			wpCertUsageAdvanced.SuspendLayout();
			((ISupportInitialize)dgCertUsage).BeginInit();
			wpCertUsage.SuspendLayout();
			SuspendLayout();
			// 
			// sfdRequest
			// 
			sfdRequest.DefaultExt = "p10";
			sfdRequest.Filter = "Файлы запросов на сертификат|*.p10|Все файлы|*.*";
			// 
			// ofdRenewee
			// 
			ofdRenewee.DefaultExt = "cer";
			ofdRenewee.Filter = "Файлы сертификатов и запросов|*.cer;*.p10|Все файлы|*.*";
			ofdRenewee.Title = "Выберите сертификат или запрос на сертификат для обновления";
			// 
			// wizRequestGenerator
			// 
			wizRequestGenerator.Controls.Add(wpStart);
			wizRequestGenerator.Controls.Add(wpFinish);
			wizRequestGenerator.Controls.Add(wpSummary);
			wizRequestGenerator.Controls.Add(wpSaveToFile);
			wizRequestGenerator.Controls.Add(wpKeyOptions);
			wizRequestGenerator.Controls.Add(wpPrivateUserData);
			wizRequestGenerator.Controls.Add(wpAltNames);
			wizRequestGenerator.Controls.Add(wpDn);
			wizRequestGenerator.Controls.Add(wpCertUsageAdvanced);
			wizRequestGenerator.Controls.Add(wpCertUsage);
			wizRequestGenerator.HeaderImage = ImageResources.RequestWizardHeaderImage;
			wizRequestGenerator.Location = new Point(0, 0);
			wizRequestGenerator.Name = "wizRequestGenerator";
			wizRequestGenerator.Pages.AddRange(new Wizardry.WizardPage[] { wpStart, wpCertUsage, wpCertUsageAdvanced, wpDn, wpAltNames, wpPrivateUserData, wpKeyOptions, wpSaveToFile, wpSummary, wpFinish });
			wizRequestGenerator.Size = new Size(516, 378);
			wizRequestGenerator.TabIndex = 0;
			wizRequestGenerator.WelcomeImage = ImageResources.RequestWizardWelcomeImage;
			wizRequestGenerator.HelpVisible = true;
			wizRequestGenerator.SettingsVisible = true;
			wizRequestGenerator.Help += wizRequestGenerator_Help;
			wizRequestGenerator.Settings += wizRequestGenerator_Settings;
			wizRequestGenerator.Finish += wizRequestGenerator_Finish;
			wizRequestGenerator.AfterSwitchPages += wizRequestGenerator_AfterSwitchPages;
			wizRequestGenerator.BeforeSwitchPages += wizRequestGenerator_BeforeSwitchPages;
			// 
			// wpStart
			// 
			wpStart.Controls.Add(cbxRenew);
			wpStart.Controls.Add(btnSelectRenewee);
			wpStart.Controls.Add(tbxReneweeFileName);
			wpStart.Description = "Генерирует ключи и создает запрос на сертификат";
			wpStart.Location = new Point(0, 0);
			wpStart.Name = "wpStart";
			wpStart.Size = new Size(516, 330);
			wpStart.Style = Wizardry.WizardPageStyle.Welcome;
			wpStart.TabIndex = 10;
			wpStart.Title = "Мастер Создания Запросов на Сертификаты";
			// 
			// cbxRenew
			// 
			cbxRenew.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			cbxRenew.AutoSize = true;
			cbxRenew.BackColor = SystemColors.Window;
			cbxRenew.Location = new Point(174, 275);
			cbxRenew.Name = "cbxRenew";
			cbxRenew.Size = new Size(185, 17);
			cbxRenew.TabIndex = 1;
			cbxRenew.Text = "Создать запрос на обновление";
			cbxRenew.UseVisualStyleBackColor = false;
			cbxRenew.CheckedChanged += cbxRenew_CheckedChanged;
			// 
			// btnSelectRenewee
			// 
			btnSelectRenewee.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnSelectRenewee.Location = new Point(480, 295);
			btnSelectRenewee.Name = "btnSelectRenewee";
			btnSelectRenewee.Size = new Size(24, 23);
			btnSelectRenewee.TabIndex = 3;
			btnSelectRenewee.Text = "...";
			btnSelectRenewee.UseVisualStyleBackColor = true;
			btnSelectRenewee.Visible = false;
			btnSelectRenewee.Click += btnSelectRenewee_Click;
			// 
			// tbxReneweeFileName
			// 
			tbxReneweeFileName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			tbxReneweeFileName.Location = new Point(174, 298);
			tbxReneweeFileName.Name = "tbxReneweeFileName";
			tbxReneweeFileName.Size = new Size(300, 20);
			tbxReneweeFileName.TabIndex = 2;
			tbxReneweeFileName.Visible = false;
			tbxReneweeFileName.TextChanged += tbxReneweeFileName_TextChanged;
			// 
			// wpFinish
			// 
			wpFinish.Controls.Add(cbxShowForm);
			wpFinish.Location = new Point(0, 0);
			wpFinish.Name = "wpFinish";
			wpFinish.Size = new Size(516, 330);
			wpFinish.Style = Wizardry.WizardPageStyle.Finish;
			wpFinish.TabIndex = 12;
			wpFinish.Title = "Идет Формирование Запроса";
			// 
			// cbxShowForm
			// 
			cbxShowForm.AutoSize = true;
			cbxShowForm.BackColor = Color.Transparent;
			cbxShowForm.Checked = true;
			cbxShowForm.CheckState = CheckState.Checked;
			cbxShowForm.Location = new Point(177, 300);
			cbxShowForm.Name = "cbxShowForm";
			cbxShowForm.Size = new Size(231, 17);
			cbxShowForm.TabIndex = 0;
			cbxShowForm.Text = "Показать бланк запроса на сертификат";
			cbxShowForm.UseVisualStyleBackColor = false;
			cbxShowForm.Visible = false;
			// 
			// wpSummary
			// 
			wpSummary.Controls.Add(rtbxSummary);
			wpSummary.Description = "Проверьте приведенные ниже сведения перед запуском процедуры формирования ключей и запроса на сертификат";
			wpSummary.Location = new Point(0, 0);
			wpSummary.Name = "wpSummary";
			wpSummary.Size = new Size(428, 208);
			wpSummary.TabIndex = 18;
			wpSummary.Title = "Формирование Ключей и Запроса на Сертификат";
			// 
			// rtbxSummary
			// 
			rtbxSummary.Location = new Point(12, 78);
			rtbxSummary.Name = "rtbxSummary";
			rtbxSummary.ReadOnly = true;
			rtbxSummary.Size = new Size(492, 238);
			rtbxSummary.TabIndex = 0;
			rtbxSummary.Text = "";
			// 
			// wpSaveToFile
			// 
			wpSaveToFile.Controls.Add(btnOpenFileDialog);
			wpSaveToFile.Controls.Add(tbxRequestFileName);
			wpSaveToFile.Controls.Add(lblRequestFileName);
			wpSaveToFile.Location = new Point(0, 0);
			wpSaveToFile.Name = "wpSaveToFile";
			wpSaveToFile.Size = new Size(428, 208);
			wpSaveToFile.TabIndex = 17;
			wpSaveToFile.Title = "Имя Файла с Запросом";
			// 
			// btnOpenFileDialog
			// 
			btnOpenFileDialog.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnOpenFileDialog.Location = new Point(392, 137);
			btnOpenFileDialog.Name = "btnOpenFileDialog";
			btnOpenFileDialog.Size = new Size(24, 23);
			btnOpenFileDialog.TabIndex = 8;
			btnOpenFileDialog.Text = "...";
			btnOpenFileDialog.UseVisualStyleBackColor = true;
			btnOpenFileDialog.Click += btnOpenFileDialog_Click;
			// 
			// tbxRequestFileName
			// 
			tbxRequestFileName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tbxRequestFileName.Location = new Point(12, 139);
			tbxRequestFileName.Name = "tbxRequestFileName";
			tbxRequestFileName.Size = new Size(374, 20);
			tbxRequestFileName.TabIndex = 6;
			tbxRequestFileName.TextChanged += tbxRequestFileName_TextChanged;
			// 
			// lblRequestFileName
			// 
			lblRequestFileName.AutoSize = true;
			lblRequestFileName.Location = new Point(9, 123);
			lblRequestFileName.Name = "lblRequestFileName";
			lblRequestFileName.Size = new Size(67, 13);
			lblRequestFileName.TabIndex = 7;
			lblRequestFileName.Text = "Имя файла:";
			// 
			// wpKeyOptions
			// 
			wpKeyOptions.Controls.Add(lblKeySpec);
			wpKeyOptions.Controls.Add(cmbxKeySpec);
			wpKeyOptions.Controls.Add(cbxUseLocalMachineStore);
			wpKeyOptions.Controls.Add(cbxMarkKeyExportable);
			wpKeyOptions.Controls.Add(tbxContainerName);
			wpKeyOptions.Controls.Add(lblContainerName);
			wpKeyOptions.Controls.Add(lblCsp);
			wpKeyOptions.Controls.Add(cmbxCsps);
			wpKeyOptions.Controls.Add(cbxStrongKey);
			wpKeyOptions.Location = new Point(0, 0);
			wpKeyOptions.Name = "wpKeyOptions";
			wpKeyOptions.Size = new Size(428, 208);
			wpKeyOptions.TabIndex = 13;
			wpKeyOptions.Title = "Параметры Ключа";
			// 
			// lblKeySpec
			// 
			lblKeySpec.AutoSize = true;
			lblKeySpec.Location = new Point(9, 280);
			lblKeySpec.Name = "lblKeySpec";
			lblKeySpec.Size = new Size(206, 13);
			lblKeySpec.TabIndex = 8;
			lblKeySpec.Text = "Ограничения на использование ключа:";
			// 
			// cmbxKeySpec
			// 
			cmbxKeySpec.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbxKeySpec.FormattingEnabled = true;
			cmbxKeySpec.Location = new Point(12, 297);
			cmbxKeySpec.MinimumSize = new Size(200, 0);
			cmbxKeySpec.Name = "cmbxKeySpec";
			cmbxKeySpec.Size = new Size(203, 21);
			cmbxKeySpec.TabIndex = 7;
			// 
			// cbxUseLocalMachineStore
			// 
			cbxUseLocalMachineStore.AutoSize = true;
			cbxUseLocalMachineStore.Location = new Point(12, 250);
			cbxUseLocalMachineStore.Name = "cbxUseLocalMachineStore";
			cbxUseLocalMachineStore.Size = new Size(416, 17);
			cbxUseLocalMachineStore.TabIndex = 5;
			cbxUseLocalMachineStore.Text = "Использовать хранилище компьютера (необходимы права администратора)";
			cbxUseLocalMachineStore.UseVisualStyleBackColor = true;
			// 
			// cbxMarkKeyExportable
			// 
			cbxMarkKeyExportable.AutoSize = true;
			cbxMarkKeyExportable.Checked = true;
			cbxMarkKeyExportable.CheckState = CheckState.Checked;
			cbxMarkKeyExportable.Location = new Point(12, 227);
			cbxMarkKeyExportable.Name = "cbxMarkKeyExportable";
			cbxMarkKeyExportable.Size = new Size(160, 17);
			cbxMarkKeyExportable.TabIndex = 4;
			cbxMarkKeyExportable.Text = "Разрешить экспорт ключа";
			cbxMarkKeyExportable.UseVisualStyleBackColor = true;
			// 
			// tbxContainerName
			// 
			tbxContainerName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tbxContainerName.Location = new Point(12, 163);
			tbxContainerName.MaxLength = 54;
			tbxContainerName.Name = "tbxContainerName";
			tbxContainerName.Size = new Size(404, 20);
			tbxContainerName.TabIndex = 2;
			tbxContainerName.TextChanged += tbxContainerName_TextChanged;
			// 
			// lblContainerName
			// 
			lblContainerName.AutoSize = true;
			lblContainerName.Location = new Point(9, 147);
			lblContainerName.Name = "lblContainerName";
			lblContainerName.Size = new Size(151, 13);
			lblContainerName.TabIndex = 6;
			lblContainerName.Text = "Имя ключевого контейнера:";
			// 
			// lblCsp
			// 
			lblCsp.AutoSize = true;
			lblCsp.Location = new Point(9, 91);
			lblCsp.Name = "lblCsp";
			lblCsp.Size = new Size(100, 13);
			lblCsp.TabIndex = 5;
			lblCsp.Text = "Криптопровайдер:";
			// 
			// cmbxCsps
			// 
			cmbxCsps.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			cmbxCsps.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbxCsps.FormattingEnabled = true;
			cmbxCsps.Location = new Point(12, 108);
			cmbxCsps.MinimumSize = new Size(320, 0);
			cmbxCsps.Name = "cmbxCsps";
			cmbxCsps.Size = new Size(404, 21);
			cmbxCsps.TabIndex = 1;
			// 
			// cbxStrongKey
			// 
			cbxStrongKey.AutoSize = true;
			cbxStrongKey.Location = new Point(12, 204);
			cbxStrongKey.Name = "cbxStrongKey";
			cbxStrongKey.Size = new Size(187, 17);
			cbxStrongKey.TabIndex = 3;
			cbxStrongKey.Text = "Дополнительная защита ключа";
			cbxStrongKey.UseVisualStyleBackColor = true;
			// 
			// wpPrivateUserData
			// 
			wpPrivateUserData.Controls.Add(tbxSecretPhrase);
			wpPrivateUserData.Controls.Add(lblSecretPhrase);
			wpPrivateUserData.Controls.Add(tbxPspData);
			wpPrivateUserData.Controls.Add(lblPspData);
			wpPrivateUserData.Controls.Add(cbxAuthorizedRepresentative);
			wpPrivateUserData.Controls.Add(cmbxSignatureQualification);
			wpPrivateUserData.Controls.Add(lblSignatureQualification);
			wpPrivateUserData.Location = new Point(0, 0);
			wpPrivateUserData.Name = "wpPrivateUserData";
			wpPrivateUserData.Size = new Size(428, 208);
			wpPrivateUserData.TabIndex = 16;
			wpPrivateUserData.Title = "Владелец Сертификата (Квалификация Подписи и\r\nКодовая Фраза)";
			// 
			// tbxSecretPhrase
			// 
			tbxSecretPhrase.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tbxSecretPhrase.Location = new Point(12, 107);
			tbxSecretPhrase.Name = "tbxSecretPhrase";
			tbxSecretPhrase.Size = new Size(404, 20);
			tbxSecretPhrase.TabIndex = 1;
			// 
			// lblSecretPhrase
			// 
			lblSecretPhrase.AutoSize = true;
			lblSecretPhrase.Location = new Point(9, 91);
			lblSecretPhrase.Name = "lblSecretPhrase";
			lblSecretPhrase.Size = new Size(88, 13);
			lblSecretPhrase.TabIndex = 6;
			lblSecretPhrase.Text = "Кодовая фраза:";
			// 
			// tbxPspData
			// 
			tbxPspData.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tbxPspData.Location = new Point(12, 163);
			tbxPspData.Name = "tbxPspData";
			tbxPspData.Size = new Size(404, 20);
			tbxPspData.TabIndex = 2;
			tbxPspData.TabStop = false;
			tbxPspData.Visible = false;
			// 
			// lblPspData
			// 
			lblPspData.AutoSize = true;
			lblPspData.Location = new Point(9, 147);
			lblPspData.Name = "lblPspData";
			lblPspData.Size = new Size(114, 13);
			lblPspData.TabIndex = 4;
			lblPspData.Text = "Паспортные данные:";
			lblPspData.Visible = false;
			// 
			// lblSignatureQualification
			// 
			lblSignatureQualification.AutoSize = true;
			lblSignatureQualification.Location = new Point(9, 203);
			lblSignatureQualification.Name = "lblSignatureQualification";
			lblSignatureQualification.Size = new Size(120, 13);
			lblSignatureQualification.TabIndex = 5;
			lblSignatureQualification.Text = "Квалификация подписи владельца сертификата:";
			// 
			// cmbxSignatureQualification
			// 
			cmbxSignatureQualification.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			cmbxSignatureQualification.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbxSignatureQualification.FormattingEnabled = true;
			cmbxSignatureQualification.Location = new Point(12, 219);
			cmbxSignatureQualification.MinimumSize = new Size(320, 0);
			cmbxSignatureQualification.Name = "cmbxSignatureQualification";
			cmbxSignatureQualification.Size = new Size(404, 21);
			cmbxSignatureQualification.TabIndex = 3;
			// 
			// cbxAuthorizedRepresentative
			// 
			cbxAuthorizedRepresentative.AutoSize = true;
			cbxAuthorizedRepresentative.Location = new Point(12, 247);
			cbxAuthorizedRepresentative.Name = "cbxAuthorizedRepresentative";
			cbxAuthorizedRepresentative.Size = new Size(416, 17);
			cbxAuthorizedRepresentative.TabIndex = 5;
			cbxAuthorizedRepresentative.Text = "Ваша организация подключена к системе Контур-Экстерн по тарифу обслуживающей\r\nбухгалтерии (оказывает другим организациям услуги по представлению отчетности \r\nв налоговые органы или отправляет отчетность за свои обособленные подразделения \r\nи филиалы).";
			cbxAuthorizedRepresentative.UseVisualStyleBackColor = true;
			cbxAuthorizedRepresentative.CheckAlign = ContentAlignment.TopLeft;
			// 
			// wpAltNames
			// 
			wpAltNames.Controls.Add(dgAltNames);
			wpAltNames.Location = new Point(0, 0);
			wpAltNames.Name = "wpAltNames";
			wpAltNames.Size = new Size(428, 208);
			wpAltNames.TabIndex = 19;
			wpAltNames.Title = "Владелец Сертификата (Список Альтернативных Имен)";
			// 
			// dgAltNames
			// 
			dgAltNames.AllowUserToAddRows = false;
			dgAltNames.AllowUserToDeleteRows = false;
			dgAltNames.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			dgAltNames.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dgAltNames.Columns.AddRange(new DataGridViewColumn[] { gcAltNameAttrOid, gcAltNameAttrName, gcAltNameAttrValue });
			dgAltNames.Location = new Point(12, 78);
			dgAltNames.Name = "dgAltNames";
			dgAltNames.RowHeadersVisible = false;
			dgAltNames.RowTemplate.Height = 18;
			dgAltNames.RowTemplate.Resizable = DataGridViewTriState.False;
			dgAltNames.Size = new Size(404, 116);
			dgAltNames.TabIndex = 0;
			// 
			// gcAltNameAttrOid
			// 
			gcAltNameAttrOid.Frozen = true;
			gcAltNameAttrOid.HeaderText = "Oid";
			gcAltNameAttrOid.MinimumWidth = 2;
			gcAltNameAttrOid.Name = "gcAltNameAttrOid";
			gcAltNameAttrOid.ReadOnly = true;
			gcAltNameAttrOid.Visible = false;
			gcAltNameAttrOid.Width = 2;
			// 
			// gcAltNameAttrName
			// 
			gcAltNameAttrNameDefaultCellStyle.BackColor = Color.LightGray;
			gcAltNameAttrName.DefaultCellStyle = gcAltNameAttrNameDefaultCellStyle;
			gcAltNameAttrName.Frozen = true;
			gcAltNameAttrName.HeaderText = "Тип Идентификатора";
			gcAltNameAttrName.MinimumWidth = 100;
			gcAltNameAttrName.Name = "gcAltNameAttrName";
			gcAltNameAttrName.ReadOnly = true;
			gcAltNameAttrName.SortMode = DataGridViewColumnSortMode.NotSortable;
			gcAltNameAttrName.Width = 200;
			// 
			// gcAltNameAttrValue
			// 
			gcAltNameAttrValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			gcAltNameAttrValue.HeaderText = "Значение";
			gcAltNameAttrValue.MinimumWidth = 100;
			gcAltNameAttrValue.Name = "gcAltNameAttrValue";
			gcAltNameAttrValue.SortMode = DataGridViewColumnSortMode.NotSortable;
			// 
			// wpDn
			// 
			wpDn.Controls.Add(dgDn);
			wpDn.Description = "Введите идентификационные данные владельца сертификата";
			wpDn.Location = new Point(0, 0);
			wpDn.Name = "wpDn";
			wpDn.Size = new Size(428, 208);
			wpDn.TabIndex = 11;
			wpDn.Title = "Владелец Сертификата";
			// 
			// dgDn
			// 
			dgDn.AllowUserToAddRows = false;
			dgDn.AllowUserToDeleteRows = false;
			dgDn.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			dgDn.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dgDn.Columns.AddRange(new DataGridViewColumn[] { gcDnAttrOid, gcDnAttrName, gcDnAttrValue });
			dgDn.Location = new Point(12, 78);
			dgDn.Name = "dgDn";
			dgDn.RowHeadersVisible = false;
			dgDn.RowTemplate.Height = 19;
			dgDn.RowTemplate.Resizable = DataGridViewTriState.False;
			dgDn.Size = new Size(404, 116);
			dgDn.TabIndex = 0;
			dgDn.CellValidated += dgDn_CellValidated;
			dgDn.CellValidating += dgDn_CellValidating;
			dgDn.EditingControlShowing += dgDn_EditingControlShowing;
			// 
			// gcDnAttrOid
			// 
			gcDnAttrOid.Frozen = true;
			gcDnAttrOid.HeaderText = "Oid";
			gcDnAttrOid.MinimumWidth = 2;
			gcDnAttrOid.Name = "gcDnAttrOid";
			gcDnAttrOid.ReadOnly = true;
			gcDnAttrOid.Visible = false;
			gcDnAttrOid.Width = 2;
			// 
			// gcDnAttrName
			// 
			gcDnAttrNameDefaultCellStyle.BackColor = Color.LightGray;
			gcDnAttrName.DefaultCellStyle = gcDnAttrNameDefaultCellStyle;
			gcDnAttrName.Frozen = true;
			gcDnAttrName.HeaderText = "Компонента Имени";
			gcDnAttrName.MinimumWidth = 100;
			gcDnAttrName.Name = "gcDnAttrName";
			gcDnAttrName.ReadOnly = true;
			gcDnAttrName.SortMode = DataGridViewColumnSortMode.NotSortable;
			gcDnAttrName.Width = 200;
			// 
			// gcDnAttrValue
			// 
			gcDnAttrValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			gcDnAttrValue.HeaderText = "Значение";
			gcDnAttrValue.MinimumWidth = 100;
			gcDnAttrValue.Name = "gcDnAttrValue";
			gcDnAttrValue.SortMode = DataGridViewColumnSortMode.NotSortable;
			// 
			// wpCertUsageAdvanced
			// 
			wpCertUsageAdvanced.Controls.Add(dgCertUsage);
			wpCertUsageAdvanced.Location = new Point(0, 0);
			wpCertUsageAdvanced.Name = "wpCertUsageAdvanced";
			wpCertUsageAdvanced.Size = new Size(428, 208);
			wpCertUsageAdvanced.TabIndex = 15;
			wpCertUsageAdvanced.Title = "Область Применения Сертификата (Тонкая Настройка)";
			// 
			// dgCertUsage
			// 
			dgCertUsage.AllowUserToAddRows = false;
			dgCertUsage.AllowUserToDeleteRows = false;
			dgCertUsage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			dgCertUsage.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dgCertUsage.Columns.AddRange(new DataGridViewColumn[] { gcCertUsageCheckedStatus, gcCertUsageName, gcCertUsageOid });
			dgCertUsage.Location = new Point(12, 78);
			dgCertUsage.Name = "dgCertUsage";
			dgCertUsage.RowHeadersVisible = false;
			dgCertUsage.RowTemplate.Height = 18;
			dgCertUsage.RowTemplate.Resizable = DataGridViewTriState.False;
			dgCertUsage.Size = new Size(404, 116);
			dgCertUsage.TabIndex = 1;
			// 
			// gcCertUsageCheckedStatus
			// 
			gcCertUsageCheckedStatus.Frozen = true;
			gcCertUsageCheckedStatus.HeaderText = "";
			gcCertUsageCheckedStatus.MinimumWidth = 25;
			gcCertUsageCheckedStatus.Name = "gcCertUsageCheckedStatus";
			gcCertUsageCheckedStatus.Resizable = DataGridViewTriState.False;
			gcCertUsageCheckedStatus.SortMode = DataGridViewColumnSortMode.Automatic;
			gcCertUsageCheckedStatus.Width = 25;
			// 
			// gcCertUsageName
			// 
			gcCertUsageName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			gcCertUsageName.HeaderText = "Название";
			gcCertUsageName.MinimumWidth = 200;
			gcCertUsageName.Name = "gcCertUsageName";
			gcCertUsageName.ReadOnly = true;
			gcCertUsageName.Resizable = DataGridViewTriState.True;
			// 
			// gcCertUsageOid
			// 
			gcCertUsageOid.HeaderText = "Идентификатор";
			gcCertUsageOid.MinimumWidth = 100;
			gcCertUsageOid.Name = "gcCertUsageOid";
			gcCertUsageOid.ReadOnly = true;
			gcCertUsageOid.Width = 150;
			// 
			// wpCertUsage
			// 
			wpCertUsage.Controls.Add(lblCertUsages);
			wpCertUsage.Controls.Add(cmbxCertUsages);
			wpCertUsage.Controls.Add(cbxEditCertUsage);
			wpCertUsage.Location = new Point(0, 0);
			wpCertUsage.Name = "wpCertUsage";
			wpCertUsage.Size = new Size(428, 208);
			wpCertUsage.TabIndex = 14;
			wpCertUsage.Title = "Область Применения Сертификата";
			// 
			// lblCertUsages
			// 
			lblCertUsages.AutoSize = true;
			lblCertUsages.Location = new Point(9, 123);
			lblCertUsages.Name = "lblCertUsages";
			lblCertUsages.Size = new Size(288, 13);
			lblCertUsages.TabIndex = 2;
			lblCertUsages.Text = "Список известных областей применения сертификата:";
			// 
			// cmbxCertUsages
			// 
			cmbxCertUsages.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			cmbxCertUsages.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbxCertUsages.FormattingEnabled = true;
			cmbxCertUsages.Location = new Point(12, 140);
			cmbxCertUsages.MaxDropDownItems = 10;
			cmbxCertUsages.MinimumSize = new Size(320, 0);
			cmbxCertUsages.Name = "cmbxCertUsages";
			cmbxCertUsages.Size = new Size(404, 21);
			cmbxCertUsages.TabIndex = 1;
			cmbxCertUsages.SelectedIndexChanged += cbxEditCertUsage_CheckedChanged;
			// 
			// cbxEditCertUsage
			// 
			cbxEditCertUsage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			cbxEditCertUsage.AutoSize = true;
			cbxEditCertUsage.Location = new Point(12, 177);
			cbxEditCertUsage.Name = "cbxEditCertUsage";
			cbxEditCertUsage.Size = new Size(491, 17);
			cbxEditCertUsage.TabIndex = 2;
			cbxEditCertUsage.Text = "Отредактировать область применения сертификата вручную (для опытных пользователей)";
			cbxEditCertUsage.UseVisualStyleBackColor = true;
			cbxEditCertUsage.CheckedChanged += cbxEditCertUsage_CheckedChanged;
			// 
			// CreateRequestWizardForm
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(516, 378);
			Controls.Add(wizRequestGenerator);
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(524, 412);
			Name = "CreateRequestWizardForm";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Мастер Создания Запроса на Сертификат";
			wizRequestGenerator.ResumeLayout(false);
			wpStart.ResumeLayout(false);
			wpStart.PerformLayout();
			wpFinish.ResumeLayout(false);
			wpFinish.PerformLayout();
			wpSummary.ResumeLayout(false);
			wpSaveToFile.ResumeLayout(false);
			wpSaveToFile.PerformLayout();
			wpKeyOptions.ResumeLayout(false);
			wpKeyOptions.PerformLayout();
			wpPrivateUserData.ResumeLayout(false);
			wpPrivateUserData.PerformLayout();
			wpAltNames.ResumeLayout(false);
			((ISupportInitialize)dgAltNames).EndInit();
			wpDn.ResumeLayout(false);
			((ISupportInitialize)dgDn).EndInit();
			wpCertUsageAdvanced.ResumeLayout(false);
			((ISupportInitialize)dgCertUsage).EndInit();
			wpCertUsage.ResumeLayout(false);
			wpCertUsage.PerformLayout();
			ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Disposed in Dispose when not null.
		/// </summary>
		private IContainer components = null;
		/// <summary>
		/// Its Pages list sets the navigation order that both switch handlers depend on.
		/// </summary>
		private Wizardry.Wizard wizRequestGenerator;
		private Wizardry.WizardPage wpDn;
		private Wizardry.WizardPage wpStart;
		private Wizardry.WizardPage wpFinish;
		private DataGridView dgDn;
		private Wizardry.WizardPage wpCertUsage;
		private CheckBox cbxEditCertUsage;
		private Wizardry.WizardPage wpCertUsageAdvanced;
		private Wizardry.WizardPage wpKeyOptions;
		private Label lblCertUsages;
		private ComboBox cmbxCertUsages;
		private DataGridView dgCertUsage;
		private DataGridViewCheckBoxColumn gcCertUsageCheckedStatus;
		private DataGridViewTextBoxColumn gcCertUsageName;
		private DataGridViewTextBoxColumn gcCertUsageOid;
		private Wizardry.WizardPage wpPrivateUserData;
		private TextBox tbxSecretPhrase;
		private Label lblSecretPhrase;
		/// <summary>
		/// Hidden and removed from tab order in InitializeComponent. Its text still feeds the
		/// summary and the private XML file.
		/// </summary>
		private TextBox tbxPspData;
		private Label lblPspData;
		private CheckBox cbxAuthorizedRepresentative;
		private ComboBox cmbxSignatureQualification;
		private Label lblSignatureQualification;
		private TextBox tbxContainerName;
		private Label lblContainerName;
		private Label lblCsp;
		private ComboBox cmbxCsps;
		private CheckBox cbxStrongKey;
		private CheckBox cbxUseLocalMachineStore;
		private CheckBox cbxMarkKeyExportable;
		private Wizardry.WizardPage wpSaveToFile;
		private Button btnOpenFileDialog;
		private TextBox tbxRequestFileName;
		private Label lblRequestFileName;
		private SaveFileDialog sfdRequest;
		private Wizardry.WizardPage wpSummary;
		private RichTextBox rtbxSummary;
		/// <summary>
		/// Hidden until generation succeeds, and unchecked on failure.
		/// </summary>
		private CheckBox cbxShowForm;
		private Wizardry.WizardPage wpAltNames;
		private DataGridView dgAltNames;
		private DataGridViewTextBoxColumn gcDnAttrOid;
		private DataGridViewTextBoxColumn gcDnAttrName;
		private DataGridViewTextBoxColumn gcDnAttrValue;
		private DataGridViewTextBoxColumn gcAltNameAttrOid;
		private DataGridViewTextBoxColumn gcAltNameAttrName;
		private DataGridViewTextBoxColumn gcAltNameAttrValue;
		private Label lblKeySpec;
		/// <summary>
		/// Disabled by the constructor. Its selection is shown only in the summary.
		/// </summary>
		private ComboBox cmbxKeySpec;
		private CheckBox cbxRenew;
		private Button btnSelectRenewee;
		private TextBox tbxReneweeFileName;
		private OpenFileDialog ofdRenewee;

		/// <summary>
		/// Combo cell for the region row. NewValue carries the validated text from CellValidating
		/// to CellValidated, where it becomes the cell's Value.
		/// </summary>
		private class RegionDataGridViewComboBoxCell : DataGridViewComboBoxCell
		{
			public RegionDataGridViewComboBoxCell()
			{
				// With this display style, the drop-down button is drawn only while the cell is
				// being edited.
				DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;

				FlatStyle = FlatStyle.Popup;

				// Up to 20 regions are shown at once in the open list.
				MaxDropDownItems = 20;
			}

			public override Type EditType
			{
				get
				{
					// The editing control type is fixed to the standard combo box control, which
					// the EditingControlShowing handler then switches to DropDown style.
					return typeof (DataGridViewComboBoxEditingControl);
				}
			}

			/// <summary>
			/// Holds the text of the last validation until CellValidated copies it into Value.
			/// </summary>
			public Object NewValue { get; set; }
		}
	}
}
