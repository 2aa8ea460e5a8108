/*
 * Drives the automatic exporter through the started host. Each test gets a fresh host and sample
 * database from HostTest, sets up auto export either with Track or through the dialog's controls,
 * and then checks the saved database settings, the exported files or the messages that
 * ModalAnswers records. Exports happen on the exporter's worker thread, so tests that wait on
 * files poll with Harness.WaitFor. Any click that shows a modal box runs inside a ModalAnswers
 * block, because ShowDialog would otherwise wait on the test's own thread.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.Export;
using Valmebex.Utilities;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// The jobs of the automatic exporter, run through the host.
	/// </summary>
	public class AutoExportJobTests : AutoExportTest
	{
		/// <summary>
		/// Opens the dialog the way a user would, through the Import/Export menu, then takes the
		/// newest open AutoExportForm. Harness.Open returns null if the click showed no such form.
		/// </summary>
		private AutoExportForm OpenFromMenu()
		{
			ClickMenu("Auto Export...");
			return Harness.Open<AutoExportForm>();
		}

		[Fact]
		public void RegistersItsMenuItemAndAContextItemOnlyForPerObjectFormats()
		{
			// The menu item is expected second under the second top menu, after the generic
			// exporter's item. A site's context menu holds one item until TEXTFILE is chosen,
			// which adds a second entry. MIRROR, the format the other tests use for whole-database
			// export, adds none.
			Assert.Equal("AutoExport", ((DalleRex.PlugIn.IPlugBI)Auto).PlugID);
			Assert.Equal("Auto Export...", ((ToolStripMenuItem)m_objHost.MainMenuStrip.Items[1]).DropDownItems[1].Text);
			PWObject objSite = Find("Site A", ObjectType.Site);
			Assert.Equal(1, m_objHost.BuildContextMenu(objSite).Items.Count);
			Auto.Format = "TEXTFILE";
			Assert.Equal("Auto Export...", m_objHost.BuildContextMenu(objSite).Items[1].Text);
			Auto.Format = "MIRROR";
			Assert.Equal(1, m_objHost.BuildContextMenu(objSite).Items.Count);
		}

		[Fact]
		public void DialogShowsTheStoredSettingsAndReportsMissingObjects()
		{
			string strFolder = Harness.NewFolder();
			Auto.TextEncoding = Encoding.Unicode;
			// The entry named Gone matches no database object. Track saves it along with Site A,
			// so reopening after RebuildDatabase is expected to report it in a message box that
			// ModalAnswers closes with OK.
			Auto.AutoExportObjects.Add(new AutoExportObject("Gone", ObjectType.Site));
			Track("TEXTFILE", strFolder, Find("Site A", ObjectType.Site));
			m_objHost.RebuildDatabase();
			AutoExportForm frmAuto;
			using (ModalAnswers objAnswers = new ModalAnswers())
			{
				frmAuto = OpenFromMenu();
				Assert.Equal(new string[] { "Gone\nwas not found in the database." }, objAnswers.Texts);
			}
			Assert.Equal("Auto Export", frmAuto.Text);
			Assert.True(Harness.Find<Button>(frmAuto, "btnOk").Width > 0);
			// The stored folder, format, encoding and enabled flag are expected back in the
			// controls, and the grid is expected to hold Site A alone.
			Assert.Equal(strFolder, Harness.Find<TextBox>(frmAuto, "txtPath").Text);
			Assert.Equal("TEXTFILE", Harness.Find<ComboBox>(frmAuto, "cmbNative").SelectedValue);
			Assert.Equal(Encoding.Unicode, Harness.Find<ComboBox>(frmAuto, "cmbEncoding").SelectedItem);
			Assert.True(Harness.Find<CheckBox>(frmAuto, "chkEnabled").Checked);
			Assert.Single(Harness.Find<SamRange.SampleGridControl>(frmAuto, "samRange").Items);
		}

		[Fact]
		public void OkWithoutAFolderSaysSoAndSavesNothing()
		{
			// With auto export checked but no folder typed, OK is expected to refuse with a
			// message and to write no AutoExport element to the database's settings file.
			AutoExportForm frmAuto = OpenFromMenu();
			Harness.Find<CheckBox>(frmAuto, "chkEnabled").Checked = true;
			using (ModalAnswers objAnswers = new ModalAnswers())
			{
				Harness.Find<Button>(frmAuto, "btnOk").PerformClick();
				Assert.Equal(new string[] { "Choose a folder to export to." }, objAnswers.Texts);
			}
			Assert.Null(DatabaseSettings().GetXMLElement("AutoExport"));
		}

		[Fact]
		public void OkWithAFolderSavesTheSettingsAndTrackedObjects()
		{
			string strFolder = Harness.NewFolder();
			AutoExportForm frmAuto = OpenFromMenu();
			frmAuto.AddItem(Find("Level 2", ObjectType.ChannelFile));
			frmAuto.AddItem(Find("Logger 1", ObjectType.LoggerFile));
			Harness.Find<CheckBox>(frmAuto, "chkEnabled").Checked = true;
			Harness.Find<TextBox>(frmAuto, "txtPath").Text = strFolder;
			Harness.Find<ComboBox>(frmAuto, "cmbEncoding").SelectedItem = Encoding.UTF32;
			using (ModalAnswers objAnswers = new ModalAnswers())
			{
				Harness.Find<Button>(frmAuto, "btnOk").PerformClick();
				Assert.Equal(new string[] { "Auto export is on." }, objAnswers.Texts);
			}
			// Added items are expected as ExportObject children, in the order they were added,
			// each with its name, its type and its parent's name. The encoding is stored by its
			// web name, here utf-32.
			XmlElement objSettings = DatabaseSettings().GetXMLElement("AutoExport");
			Assert.Equal(strFolder, objSettings.GetAttribute("path"));
			Assert.Equal("TEXTFILE", objSettings.GetAttribute("format"));
			Assert.Equal("True", objSettings.GetAttribute("enabled"));
			Assert.Equal("utf-32", objSettings.GetAttribute("encoding"));
			Assert.Equal("<ExportObject description=\"Level 2\" type=\"ChannelFile\" parentName=\"Site A\" />" +
				"<ExportObject description=\"Logger 1\" type=\"LoggerFile\" parentName=\"North Area\" />", objSettings.InnerXml);
		}

		[Fact]
		public void ExportAllFormatAsksToExportTheWholeDatabaseNow()
		{
			string strFolder = Harness.NewFolder();
			AutoExportForm frmAuto = OpenFromMenu();
			Harness.Find<CheckBox>(frmAuto, "chkEnabled").Checked = true;
			Harness.Find<TextBox>(frmAuto, "txtPath").Text = strFolder;
			// Choosing MIRROR and answering Yes is expected to export the whole sample database at
			// once, which for this database means six files.
			Harness.Find<ComboBox>(frmAuto, "cmbNative").SelectedValue = "MIRROR";
			using (ModalAnswers objAnswers = new ModalAnswers(DialogResult.Yes))
			{
				Harness.Find<Button>(frmAuto, "btnOk").PerformClick();
				Assert.Equal(new string[] { "Export the whole database now?" }, objAnswers.Texts);
			}
			Assert.Equal(6, Directory.GetFiles(strFolder).Length);
		}

		[Fact]
		public void ClosingWithAutoExportOffClearsTheTrackedObjects()
		{
			Track("TEXTFILE", Harness.NewFolder(), Find("Site A", ObjectType.Site));
			AutoExportForm frmAuto = OpenFromMenu();
			// Cancel closes the dialog. With the box unchecked, the settings are still expected to
			// be saved, as disabled and with no tracked objects.
			Harness.Find<CheckBox>(frmAuto, "chkEnabled").Checked = false;
			Harness.Find<Button>(frmAuto, "btnCancel").PerformClick();
			XmlElement objSettings = DatabaseSettings().GetXMLElement("AutoExport");
			Assert.Equal("False", objSettings.GetAttribute("enabled"));
			Assert.False(objSettings.HasChildNodes);
		}

		[Fact]
		public void SentObjectOpensTheDialogModallyHoldingIt()
		{
			// Clicking the second context item sends Site B to the plug-in. The dialog is expected
			// to open modally, so ModalAnswers sees it, lets Inspect check that its grid holds
			// only that site, and closes it with Cancel. The recorded text is the form's caption
			// because the form is not a message box.
			Auto.Format = "TEXTFILE";
			PWObject objSite = Find("Site B", ObjectType.Site);
			using (ModalAnswers objAnswers = new ModalAnswers(DialogResult.Cancel))
			{
				objAnswers.Inspect = delegate(Form frmAuto)
				{
					Assert.Equal(new object[] { objSite }, Harness.Find<SamRange.SampleGridControl>(frmAuto, "samRange").Items.ToArray());
				};
				m_objHost.BuildContextMenu(objSite).Items[1].PerformClick();
				Assert.Equal(new string[] { "Auto Export" }, objAnswers.Texts);
			}
		}

		[Fact]
		public void ArrivingDataUnderATrackedObjectIsExportedOnceFromTheLastExportOn()
		{
			string strFolder = Harness.NewFolder();
			string strFile = Path.Combine(strFolder, "Site A - Flow 1.txt");
			PWObject objFlow = Find("Flow 1", ObjectType.ChannelFile);
			Track("TEXTFILE", strFolder, Find("Site A", ObjectType.Site));
			// New data for Site B's Flow 1 must write nothing, because only Site A is tracked. The
			// arrival for the Flow 1 that Find returns then writes a single file of four lines,
			// which the test waits for because the export runs on the worker.
			m_objHost.AddNewData(m_objHost.DataBase.FindObject("Flow 1", ObjectType.ChannelFile, Find("Site B", ObjectType.Site), true));
			LoggingFunction objNewData = m_objHost.AddNewData(objFlow);
			Harness.WaitFor(delegate { return File.Exists(strFile); });
			Assert.Single(Directory.GetFiles(strFolder));
			Assert.Equal(4, File.ReadAllLines(strFile).Length);

			// The first new data is merged into the channel before more arrives. The second export
			// is therefore expected to start after the last one and append four lines rather than
			// rewrite the file. The sleep gives any duplicate export time to show up as extra
			// lines before eight is checked.
			m_objHost.DataBase.AddData(objFlow, objNewData);
			m_objHost.AddNewData(objFlow);
			Harness.WaitFor(delegate { return File.ReadAllLines(strFile).Length > 4; });
			Thread.Sleep(200);
			Assert.Equal(8, File.ReadAllLines(strFile).Length);
			// The exporter's per-channel config data is expected to remember the channel's logging
			// function by its name.
			Assert.NotNull(((AutoExportConfig)m_objHost.DataBase.GetConfigData(objFlow, typeof(AutoExportConfig))).GetLoggingFunction("Flow 1"));
		}

		[Fact]
		public void ExportAllFormatExportsEveryArrivingChannel()
		{
			string strFolder = Harness.NewFolder();
			// Under MIRROR no objects are tracked: any arriving channel is exported, here to a
			// twelve-line file named after its site and its channel.
			Track("MIRROR", strFolder);
			m_objHost.AddNewData(Find("Pressure 2", ObjectType.ChannelFile));
			Harness.WaitFor(delegate { return File.Exists(Path.Combine(strFolder, "Site B - Pressure 2.txt")); });
			Assert.Equal(12, File.ReadAllLines(Path.Combine(strFolder, "Site B - Pressure 2.txt")).Length);
		}

		[Fact]
		public void WithTheFormatNoLongerLoadedArrivalsAndRemovalsAreSkippedAndTheWorkerGoesOn()
		{
			string strFolder = Harness.NewFolder();
			// GONE names a format the host does not offer, so the arrival and the removal are
			// expected to be skipped without writing. The sleep lets the worker pass over them,
			// and the later TEXTFILE arrival shows the worker is still exporting.
			Track("GONE", strFolder, Find("Site A", ObjectType.Site));
			m_objHost.AddNewData(Find("Flow 1", ObjectType.ChannelFile));
			m_objHost.DataBase.Remove(Find("Level 2", ObjectType.ChannelFile));
			Thread.Sleep(200);
			Auto.Format = "TEXTFILE";
			m_objHost.AddNewData(Find("Flow 1", ObjectType.ChannelFile));
			Harness.WaitFor(delegate { return File.Exists(Path.Combine(strFolder, "Site A - Flow 1.txt")); });
		}

		[Fact]
		public void QueuedArrivalIsExportedWithItsOwnActionAfterALaterRemoval()
		{
			string strFolder = Harness.NewFolder();
			// These settings are set without SaveSettings. The file is expected only after the
			// removal, and it must be written as an arrival rather than under the removal's
			// action.
			Auto.Format = "MIRROR";
			Auto.Path = strFolder;
			Auto.Enabled = true;
			m_objHost.AddNewData(Find("Flow 1", ObjectType.ChannelFile));
			// The removal saves the settings, which starts the worker on the queued arrival.
			m_objHost.DataBase.Remove(Find("Level 3", ObjectType.ChannelFile));
			Harness.WaitFor(delegate { return File.Exists(Path.Combine(strFolder, "Site A - Flow 1.txt")); });
		}

		[Fact]
		public void MissingFolderIsCreatedAndOneThatCannotBeWrittenIsReported()
		{
			// The export folder does not exist yet and is expected to be created on the first
			// export.
			string strFolder = Path.Combine(Harness.NewFolder(), "new");
			Track("MIRROR", strFolder);
			m_objHost.AddNewData(Find("Level 3", ObjectType.ChannelFile));
			Harness.WaitFor(delegate { return File.Exists(Path.Combine(strFolder, "Site B - Level 3.txt")); });

			string strFile = Path.Combine(strFolder, "Site B - Level 3.txt");
			// Pointing Path at an exported file leaves nothing that can be opened as a folder. The
			// worker is expected to report this in a message box, so the test waits until
			// ModalAnswers has caught it.
			Auto.Path = strFile;
			using (ModalAnswers objAnswers = new ModalAnswers())
			{
				m_objHost.AddNewData(Find("Level 3", ObjectType.ChannelFile));
				Harness.WaitFor(delegate { return objAnswers.Texts.Count > 0; });
				Assert.Equal(new string[] { "The auto export folder cannot be opened or written." }, objAnswers.Texts);
			}
		}

		[Fact]
		public void RenamingFollowsTheTrackedEntriesOrTheExportedFiles()
		{
			PWObject objSite = Find("Site A", ObjectType.Site);
			Track("TEXTFILE", Harness.NewFolder(), objSite);
			// Renaming a tracked site is expected to update its saved entry's description at once.
			m_objHost.DataBase.Rename(objSite, "Site Z");
			Assert.Equal("Site Z", DatabaseSettings().GetXMLElement("AutoExport")["ExportObject"].GetAttribute("description"));

			string strFolder = Harness.NewFolder();
			PWObject objFlow = Find("Flow 1", ObjectType.ChannelFile);
			Track("MIRROR", strFolder);
			m_objHost.AddNewData(objFlow);
			Harness.WaitFor(delegate { return File.Exists(Path.Combine(strFolder, "Site Z - Flow 1.txt")); });
			// Under MIRROR, renaming an exported channel is expected to rename its file, so only
			// the new name remains in the folder. The site part of the name is still Site Z from
			// the first rename.
			m_objHost.DataBase.Rename(objFlow, "Flow 9");
			Assert.Equal(new string[] { Path.Combine(strFolder, "Site Z - Flow 9.txt") }, Directory.GetFiles(strFolder));
		}

		[Fact]
		public void RemovingDropsTheTrackedEntriesOrTheExportedFiles()
		{
			Track("TEXTFILE", Harness.NewFolder(), Find("Site A", ObjectType.Site), Find("Site B", ObjectType.Site));
			// Removing one of two tracked sites is expected to leave one saved entry. Under
			// MIRROR, removing an exported channel deletes its file and leaves the folder empty.
			m_objHost.DataBase.Remove(Find("Site B", ObjectType.Site));
			Assert.Equal(1, DatabaseSettings().GetXMLChildNodes("AutoExport").Count);

			string strFolder = Harness.NewFolder();
			PWObject objFlow = Find("Flow 1", ObjectType.ChannelFile);
			Track("MIRROR", strFolder);
			m_objHost.AddNewData(objFlow);
			Harness.WaitFor(delegate { return File.Exists(Path.Combine(strFolder, "Site A - Flow 1.txt")); });
			m_objHost.DataBase.Remove(objFlow);
			Assert.Empty(Directory.GetFiles(strFolder));
		}

		[Fact]
		public void RebuildReloadsTheSettingsAndExitEndsTheWorker()
		{
			ConfigFile objSettings = DatabaseSettings();
			// Settings written straight into the database's settings file take effect on
			// RebuildDatabase. With enabled set, the worker thread is expected to run; the test
			// reads it by reflection from the field threadAutoExport.
			objSettings.SetString("AutoExport", "format", "TEXTFILE");
			objSettings.SetBoolean("AutoExport", "enabled", true);
			m_objHost.RebuildDatabase();
			Assert.Equal("TEXTFILE", Auto.Format);
			Thread objWorker = Harness.Field<Thread>(Auto, "threadAutoExport");
			Assert.True(objWorker.IsAlive);

			// Disabling and rebuilding is expected only to set m_Exit. The thread is expected to
			// end once the host closes, which the test waits for.
			objSettings.SetBoolean("AutoExport", "enabled", false);
			m_objHost.RebuildDatabase();
			Assert.True(Harness.Field<bool>(Auto, "m_Exit"));
			m_objHost.Close();
			Harness.WaitFor(delegate { return !objWorker.IsAlive; });
		}

		[Fact]
		public void LoadingFormShowsWhileTheDatabaseRebuilds()
		{
			bool blnShown = false;
			// The handler runs as the rebuild starts, so it sees the loading form while it is
			// shown. After RebuildDatabase returns, the form must be hidden again.
			m_objHost.DataBase.OnBuildDatabaseStartEventHandler += delegate
			{
				blnShown = m_objHost.LoadingForm.Visible && m_objHost.LoadingForm.Controls[0].Text == "Loading objects, please wait...";
			};
			m_objHost.RebuildDatabase();
			Assert.True(blnShown);
			Assert.False(m_objHost.LoadingForm.Visible);
		}
	}
}
