/*
 * Tests for the automatic exporter's rules. The first class checks these without a host window:
 * saving and reloading export settings through the database, how a logging function's time span
 * grows, and how a format name is matched to a plugin. The second class runs on the started host's
 * database. It checks which objects may be processed for each file action, which parents are
 * recorded and rebuilt when settings reload, and how a tracked entry must match an ancestor before
 * a channel is exported.
 */
using System;
using System.Collections;
using System.IO;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.Export;
using DalleRex.Host;
using DalleRex.PlugIn;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// The rules that the jobs rest on, needing no host window.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// The span is set through UpdateDateTime, and the tests below expect the new function to
		/// carry exactly the given start and end.
		/// </summary>
		private static AutoExportLoggingFunction Function(string strDescription, DateTime dtmStart, DateTime dtmEnd)
		{
			AutoExportLoggingFunction objFunction = new AutoExportLoggingFunction(strDescription);
			objFunction.UpdateDateTime(dtmStart, dtmEnd);
			return objFunction;
		}

		[Fact]
		public void AutoExportConfigIsSavedAndReadBackThroughTheSiteSettings()
		{
			DataBase objDataBase = new DataBase(Harness.NewFolder());
			PWObject objSite = new PWObject("Site A", ObjectType.Site, objDataBase.RootPWObject);
			AutoExportConfig objConfig = new AutoExportConfig("Site A");
			objConfig.ExportFunctions.Add(Function("Flow 1", new DateTime(2026, 1, 1), new DateTime(2026, 1, 2, 3, 4, 5)));
			objConfig.ExportFunctions.Add(Function("Level 2", new DateTime(2026, 2, 1), new DateTime(2026, 2, 2)));
			// Checking that nothing is stored before SetConfigData shows that the later read
			// returns what was saved here.
			Assert.Null(objDataBase.GetConfigData(objSite, typeof(AutoExportConfig)));
			objDataBase.SetConfigData(objConfig);

			AutoExportConfig objLoaded = (AutoExportConfig)objDataBase.GetConfigData(objSite, typeof(AutoExportConfig));
			// ExportFunctions is counted only after Load, which fills the loaded object.
			objLoaded.Load();
			Assert.Equal(2, objLoaded.ExportFunctions.Count);
			// The lookup ignores case, so "FLOW 1" finds "Flow 1". It returns the same instance
			// held in ExportFunctions, not a copy.
			AutoExportLoggingFunction objFlow = objLoaded.GetLoggingFunction("FLOW 1");
			Assert.Same(objLoaded.ExportFunctions[0], objFlow);
			Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), objFlow.EndTime);
			Assert.Equal(new DateTime(2026, 2, 1), objLoaded.GetLoggingFunction("level 2").StartTime);
			// An unknown description gives null rather than throwing.
			Assert.Null(objLoaded.GetLoggingFunction("Flow 3"));
		}

		[Fact]
		public void UpdateDateTimeOnlyWidensTheSpan()
		{
			AutoExportLoggingFunction objFunction = Function("Flow 1", new DateTime(2026, 1, 2), new DateTime(2026, 1, 3));
			// The span is 2 to 3 January. Start moves back to 1 January, and end stays at 3
			// January because 2 January is not later.
			objFunction.UpdateDateTime(new DateTime(2026, 1, 1), new DateTime(2026, 1, 2));
			Assert.Equal(new DateTime(2026, 1, 1), objFunction.StartTime);
			Assert.Equal(new DateTime(2026, 1, 3), objFunction.EndTime);
			// Start stays at 1 January because 5 January is later, while end grows to 9 January.
			objFunction.UpdateDateTime(new DateTime(2026, 1, 5), new DateTime(2026, 1, 9));
			Assert.Equal(new DateTime(2026, 1, 1), objFunction.StartTime);
			Assert.Equal(new DateTime(2026, 1, 9), objFunction.EndTime);
		}

		[Fact]
		public void FormatIgnoresSpacesAndCaseAndIsEmptyWhenNothingMatches()
		{
			AutoExportInterface objAuto = new AutoExportInterface();
			// Setting the plugin list directly means Format is matched against these two formats
			// only.
			objAuto.m_arlExportPlugIns = new ArrayList(new IPlugInFileFormat[] { new TextFileFormat(), new MirrorFormat() });
			// Spaces are removed and the text is upper-cased before matching, so "text file" reads
			// back as "TEXTFILE".
			objAuto.Format = "text file";
			Assert.Equal("TEXTFILE", objAuto.Format);
			// When no plugin matches, Format reads as empty and the selected plugin is cleared to
			// null.
			objAuto.Format = "Comma Separated";
			Assert.Equal("", objAuto.Format);
			Assert.Null(objAuto.m_objFileFormatPlugIn);
		}
	}

	/// <summary>
	/// The automatic exporter's rules, on the started host's database.
	/// </summary>
	public class AutoExportRuleTests : AutoExportTest
	{
		private bool Allowed(PWObject objPWObject, FileAction enAction)
		{
			// AllowedToProcessObject is private, so it is called through the harness by name.
			return (bool)Harness.Call(Auto, "AllowedToProcessObject", objPWObject, enAction);
		}

		[Fact]
		public void ChannelsAreAlwaysProcessedAndContainersOnlyForNewDataWithDataBeneath()
		{
			PWObject objSite = Find("Site A", ObjectType.Site);
			// The channel file and event collection pass even for remove and rename actions.
			Assert.True(Allowed(Find("Flow 1", ObjectType.ChannelFile), FileAction.ExportRemoveObject));
			Assert.True(Allowed(Find("Alarms 3", ObjectType.EventDataCollection), FileAction.RenameExportSingleObject));
			Assert.True(Allowed(objSite, FileAction.ExportNewData));
			Assert.True(Allowed(Find("North Area", ObjectType.FileFolder), FileAction.ExportMultipleObjects));
			// The site passes for ExportNewData but fails for ExportRemoveObject.
			Assert.False(Allowed(objSite, FileAction.ExportRemoveObject));
			// A new logger with nothing beneath it fails even for new data, and so does a trend.
			Assert.False(Allowed(new PWObject("Empty", ObjectType.LoggerFile, m_objHost.DataBase.RootPWObject), FileAction.ExportNewData));
			Assert.False(Allowed(Find("Flow 1 Trend", ObjectType.Trend), FileAction.ExportNewData));
		}

		[Fact]
		public void AddItemRecordsParentsThatLoadSettingsRebuildsWithTheirTypes()
		{
			Track("TEXTFILE", Harness.NewFolder(), Find("Level 2", ObjectType.ChannelFile), Find("Logger 1", ObjectType.LoggerFile),
				Find("Logger 2", ObjectType.LoggerFile), Find("Site A", ObjectType.Site));
			Auto.LoadSettings();
			// Each entry reads as name and type, then parent name and type. Trim drops the
			// trailing space when Parent is null, as for Logger 2 and Site A.
			string[] arrExpected = { "Level 2 ChannelFile Site A Site", "Logger 1 LoggerFile North Area FileFolder", "Logger 2 LoggerFile", "Site A Site" };
			for (int i = 0; i < arrExpected.Length; i++)
			{
				AutoExportObject objI = (AutoExportObject)Auto.AutoExportObjects[i];
				Assert.Equal(arrExpected[i], (objI.Name + " " + objI.ObjectType + " " +
					((objI.Parent != null) ? objI.Parent.Name + " " + objI.Parent.ObjectType : "")).Trim());
			}
		}

		[Fact]
		public void TrackedEntryMatchesAnAncestorByExactNameAndType()
		{
			string strFolder = Harness.NewFolder();
			PWObject objFlow = Find("Flow 1", ObjectType.ChannelFile);
			Auto.Format = "TEXTFILE";
			Auto.Path = strFolder;
			// Neither entry matches: "site a" differs in case, and "Site A" has the wrong type, so
			// no file is written.
			Auto.AutoExportObjects.Add(new AutoExportObject("site a", ObjectType.Site));
			Auto.AutoExportObjects.Add(new AutoExportObject("Site A", ObjectType.LoggerFile));
			Auto.StartExport(objFlow, objFlow.LoggingFunction, objFlow.LoggingFunction, false);
			Assert.Empty(Directory.GetFiles(strFolder));
			// Only after Logger 1 is tracked does exporting Flow 1 produce a file named from the
			// site and channel names.
			Auto.AutoExportObjects.Add(new AutoExportObject("Logger 1", ObjectType.LoggerFile));
			Auto.StartExport(objFlow, objFlow.LoggingFunction, objFlow.LoggingFunction, false);
			Assert.Equal(8, File.ReadAllLines(Path.Combine(strFolder, "Site A - Flow 1.txt")).Length);
		}
	}
}
