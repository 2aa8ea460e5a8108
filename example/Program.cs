using System;
using System.IO;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.Export;
using DalleRex.Host;
using DalleRex.PlugIn;

namespace DalleRex.Example
{
	/// <summary>
	/// The start: a small sample database, both plug-ins and the stand-in host window.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string strFolder = (args.Length > 0) ? args[0] :
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalleRex", "Sample Database");
			Application.Run(CreateHost(strFolder));
		}

		/// <summary>
		/// The host window with the sample database in strFolder, its two export formats and both plug-ins.
		/// </summary>
		public static HostForm CreateHost(string strFolder)
		{
			HostForm objHost = new HostForm(CreateSampleDatabase(strFolder),
				new IPlugInFileFormat[] { new TextFileFormat(), new MirrorFormat() },
				new IPlugBI[] { new ExportInterface(), new AutoExportInterface() });
			objHost.LoadingForm = new LoadingObjectsForm();
			return objHost;
		}

		/// <summary>
		/// A folder holding a logger with one site, a logger directly under the root with another,
		/// and an event collection.
		/// </summary>
		public static DataBase CreateSampleDatabase(string strFolder)
		{
			DataBase objDataBase = new DataBase(strFolder);
			PWObject objFolder = new PWObject("North Area", ObjectType.FileFolder, objDataBase.RootPWObject);
			PWObject objLogger = new PWObject("Logger 1", ObjectType.LoggerFile, objFolder);
			AddSite(objLogger, "Site A", "Flow 1", "Level 2");
			AddChannel(new PWObject("Alarms 3", ObjectType.EventDataCollection, objLogger), 0);
			objLogger = new PWObject("Logger 2", ObjectType.LoggerFile, objDataBase.RootPWObject);
			AddSite(objLogger, "Site B", "Flow 1", "Pressure 2", "Level 3");
			return objDataBase;
		}

		private static void AddSite(PWObject objLogger, string strSite, params string[] arrChannels)
		{
			PWObject objSite = new PWObject(strSite, ObjectType.Site, objLogger);
			for (int i = 0; i < arrChannels.Length; i++)
			{
				PWObject objChannel = new PWObject(arrChannels[i], ObjectType.ChannelFile, objSite);
				new PWObject(arrChannels[i] + " Trend", ObjectType.Trend, objChannel);
				AddChannel(objChannel, 10 * (i + 1));
			}
		}

		/// <summary>
		/// Eight readings a quarter of an hour apart from the start of 2026.
		/// </summary>
		private static void AddChannel(PWObject objChannel, double dblBase)
		{
			objChannel.LoggingFunction = new LoggingFunction();
			for (int i = 0; i < 8; i++)
			{
				objChannel.LoggingFunction.Readings.Add(new DateTime(2026, 1, 1).AddMinutes(15 * i), dblBase + i);
			}
		}
	}
}
