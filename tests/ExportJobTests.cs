/*
 * Drives the generic exporter through the started host. Tests open its dialog from the
 * Import/Export menu or from an object's context menu, then set format, folder and encoding
 * through the dialog's controls or directly on the selected format. They check the files written,
 * the messages ModalAnswers records, and the values saved under Export in the application
 * settings.
 */
using System.IO;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.Export;
using DalleRex.PlugIn;
using Valmebex.Utilities;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// The jobs of the generic exporter, run through the host.
	/// </summary>
	public class ExportJobTests : HostTest
	{
		/// <summary>
		/// The generic exporter's item is expected first in the context menu, and the new dialog is
		/// taken as the last matching form among the open ones.
		/// </summary>
		private ExportDataForm OpenFromContextMenu(PWObject objPWObject)
		{
			ContextMenuStrip mnuContext = m_objHost.BuildContextMenu(objPWObject);
			Assert.Equal("Export Data...", mnuContext.Items[0].Text);
			mnuContext.Items[0].PerformClick();
			return Harness.Open<ExportDataForm>();
		}

		/// <summary>
		/// The entries of the format list are the format objects themselves, so a test can set the
		/// selected one's output path directly.
		/// </summary>
		private IPlugInFileFormat Format(ExportDataForm frmExport)
		{
			return (IPlugInFileFormat)Harness.Find<ComboBox>(frmExport, "cmbNative").SelectedItem;
		}

		[Fact]
		public void RegistersItsMenuItemsAndAnswersOnlySentObjects()
		{
			// The plug-in is first in the host's list. Exec is expected to return false for a
			// command it does not handle.
			IPlugBI objPlugIn = m_objHost.PlugIns[0];
			Assert.Equal("Export", objPlugIn.PlugID);
			Assert.Equal("Import/Export", m_objHost.MainMenuStrip.Items[1].Text);
			Assert.Equal("Export Data...", ((ToolStripMenuItem)m_objHost.MainMenuStrip.Items[1]).DropDownItems[0].Text);
			Assert.False(objPlugIn.Exec(new PlugCmd(null, "Export", "other", null)));
		}

		[Fact]
		public void MenuOpensTheDialogWithTheHintAndExportDisabled()
		{
			ClickMenu("Export Data...");
			ExportDataForm frmExport = Harness.Open<ExportDataForm>();
			Assert.Equal("Export Data", frmExport.Text);
			Button btnExport = Harness.Find<Button>(frmExport, "btnExport");
			Assert.True(btnExport.Width > 0);
			// A dialog opened empty has Export disabled and shows its hint in a second status bar
			// panel. Adding one object enables Export, and closing the dialog removes the panel
			// again.
			Assert.False(btnExport.Enabled);
			StatusBar sbrStatus = Harness.Find<StatusBar>(m_objHost, "sbrStatus");
			Assert.Equal("Drag objects from the database onto the list to export them.", sbrStatus.Panels[1].Text);
			frmExport.AddItem(Find("Level 3", ObjectType.ChannelFile));
			Assert.True(btnExport.Enabled);
			frmExport.Close();
			Assert.Equal(1, sbrStatus.Panels.Count);
		}

		[Fact]
		public void SentObjectOpensTheDialogHoldingItOnce()
		{
			ExportDataForm frmExport = OpenFromContextMenu(Find("Site A", ObjectType.Site));
			Assert.Single(Harness.Find<SamRange.SampleGridControl>(frmExport, "samRange").Items);
		}

		[Fact]
		public void ExportWritesAFilePerChannelAndReports()
		{
			string strFolder = Harness.NewFolder();
			ExportDataForm frmExport = OpenFromContextMenu(Find("Site A", ObjectType.Site));
			// A site is offered two formats, and the first, left selected, writes one file per
			// channel named by site and channel. Two files are expected for Site A, with eight
			// lines for Flow 1.
			Assert.Equal(2, Harness.Find<ComboBox>(frmExport, "cmbNative").Items.Count);
			Format(frmExport).OutputPath = strFolder;
			using (ModalAnswers objAnswers = new ModalAnswers())
			{
				Harness.Find<Button>(frmExport, "btnExport").PerformClick();
				Assert.Equal(new string[] { "2 files exported." }, objAnswers.Texts);
			}
			Assert.Equal(8, File.ReadAllLines(Path.Combine(strFolder, "Site A - Flow 1.txt")).Length);
			Assert.True(File.Exists(Path.Combine(strFolder, "Site A - Level 2.txt")));
		}

		[Fact]
		public void OnlyFormatsSupportingOneOfTheListedTypesAreOffered()
		{
			// An event collection is supported only by MIRROR, so that is the one format offered.
			ExportDataForm frmExport = OpenFromContextMenu(Find("Alarms 3", ObjectType.EventDataCollection));
			Assert.Equal("MIRROR", ((IPlugInFileFormat)Harness.Find<ComboBox>(frmExport, "cmbNative").Items[0]).FormatID);
			Assert.Single(Harness.Find<ComboBox>(frmExport, "cmbNative").Items);
		}

		[Fact]
		public void ExportWithNoFolderShowsTheError()
		{
			// An empty path saved under Export leaves the dialog with no folder, so Export is
			// expected to show the error instead of writing.
			new ConfigFile().SetString("Export", "path", "");
			ExportDataForm frmExport = OpenFromContextMenu(Find("Flow 1", ObjectType.ChannelFile));
			using (ModalAnswers objAnswers = new ModalAnswers())
			{
				Harness.Find<Button>(frmExport, "btnExport").PerformClick();
				Assert.Equal(new string[] { "Error: No export folder has been chosen." }, objAnswers.Texts);
			}
		}

		[Fact]
		public void FormatFolderAndEncodingComeBackWhenTheDialogOpensAgain()
		{
			string strFolder = Harness.NewFolder();
			ExportDataForm frmExport = OpenFromContextMenu(Find("Site A", ObjectType.Site));
			Harness.Find<ComboBox>(frmExport, "cmbNative").SelectedIndex = 1;
			Harness.Find<ComboBox>(frmExport, "cmbEncoding").SelectedItem = System.Text.Encoding.Unicode;
			Format(frmExport).OutputPath = strFolder;
			using (new ModalAnswers())
			{
				Harness.Find<Button>(frmExport, "btnExport").PerformClick();
			}
			// After one export with MIRROR, Unicode and a folder, the format's path is blanked in
			// memory. Reopening from the menu must still show the folder, format and encoding,
			// which shows they come back from the saved settings.
			IPlugInFileFormat objFormat = Format(frmExport);
			frmExport.Close();
			objFormat.OutputPath = "";

			ClickMenu("Export Data...");
			frmExport = Harness.Open<ExportDataForm>();
			frmExport.AddItem(Find("Site B", ObjectType.Site));
			Assert.Equal("MIRROR", Format(frmExport).FormatID);
			Assert.Equal(strFolder, Harness.Find<TextBox>(frmExport, "txtPath").Text);
			Assert.Equal(System.Text.Encoding.Unicode, Harness.Find<ComboBox>(frmExport, "cmbEncoding").SelectedItem);
		}

		[Fact]
		public void AdvancedOptionsAreSavedUnderTheFormat()
		{
			ExportDataForm frmExport = OpenFromContextMenu(Find("Site A", ObjectType.Site));
			using (ModalAnswers objAnswers = new ModalAnswers())
			{
				// The advanced options box opens modally. Inspect types a semicolon as the
				// separator before ModalAnswers closes it with OK, and the value is expected under
				// a TEXTFILE child of the Export element.
				objAnswers.Inspect = delegate(Form frmOptions) { Harness.Find<TextBox>(frmOptions, "txtSeparator").Text = ";"; };
				Harness.Find<Button>(frmExport, "btnAdvanced").PerformClick();
			}
			Assert.Equal(";", new ConfigFile().GetXMLElement("Export")["TEXTFILE"].GetAttribute("separator"));
		}
	}
}
