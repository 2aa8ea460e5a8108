// Stand-in for the host application's database library (namespace DalleRex.DataBaseLibrary), which can't be had:
// the tree of objects, the per-site settings kept in the database folder, and the events the host raises as
// data arrives and objects are renamed, removed or rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.DataBaseLibrary
{
	public class DataBaseBuildEventArgs : EventArgs
	{
	}

	public class PWObjectEventArgs : EventArgs
	{
		public PWObject PWObject;
	}

	public class RenamePWObjectEventArgs : PWObjectEventArgs
	{
		public string OldName;
	}

	public class UpdatePWObjectEventArgs : PWObjectEventArgs
	{
		public bool Update;
		public LoggingFunction m_ExistingLoggingFunction;
		public LoggingFunction m_NewData;
	}

	public delegate void BuildDatabaseStartEventHandler(object sender, DataBaseBuildEventArgs e);
	public delegate void BuildDatabaseFinishEventHandler(object sender, DataBaseBuildEventArgs e);
	public delegate void RenamePWObjectEventHandler(object sender, RenamePWObjectEventArgs e);
	public delegate void RemovePWObjectEventHandler(object sender, PWObjectEventArgs e);
	public delegate void RemovingPWObjectEventHandler(object sender, PWObjectEventArgs e);
	public delegate void ExportDataPostPWObjectCreationEventHandler(object sender, UpdatePWObjectEventArgs e);

	public class DataBase
	{
		public static bool Initialising;

		public readonly PWObject RootPWObject = new PWObject("Database", ObjectType.SpreadSheetFolder, null);
		public readonly string DataBaseLocation;

		public event BuildDatabaseStartEventHandler OnBuildDatabaseStartEventHandler;
		public event BuildDatabaseFinishEventHandler OnBuildDatabaseFinishEventHandler;
		public event RenamePWObjectEventHandler OnRenamePWObjectEventHandler;
		public event RemovePWObjectEventHandler OnRemovePWObjectEventHandler;
		public event RemovingPWObjectEventHandler OnRemovingPWObjectEventHandler;
		public event ExportDataPostPWObjectCreationEventHandler OnExportDataPostPWObjectCreationEventHandler;

		public DataBase(string strLocation)
		{
			DataBaseLocation = strLocation;
			Directory.CreateDirectory(strLocation);
		}

		#region Queries
		/// <summary>
		/// The first object of that name (case ignored unless blnMatchCase) and type under objParent, or
		/// anywhere when objParent is null.
		/// </summary>
		public PWObject FindObject(string strName, ObjectType enType, PWObject objParent, bool blnMatchCase)
		{
			return (objParent ?? RootPWObject).RecurseObjects(delegate(PWObject objI, object objData)
			{
				bool blnName = string.Compare(objI.Name, strName, !blnMatchCase) == 0;
				return (blnName && objI.DataObjectType == enType) ? objI : null;
			}, null);
		}

		public EventData GetEventData(PWObject objPWObject)
		{
			return new EventData(objPWObject.LoggingFunction);
		}

		/// <summary>
		/// The saved config of that type of the object's site (its logger when it lies in none), or null.
		/// </summary>
		public LoggerConfig GetConfigData(PWObject objPWObject, Type objType)
		{
			PWObject objSite = GetAssociatedSite(objPWObject) ?? objPWObject.Parent;
			LoggerConfig objConfig = (LoggerConfig)Activator.CreateInstance(objType, objSite.Name);
			objConfig.FileName = ConfigFileName(objSite.Name, false);
			return objConfig.Load() ? objConfig : null;
		}

		public void SetConfigData(LoggerConfig objConfig)
		{
			SetConfigData(objConfig, false);
		}

		public void SetConfigData(LoggerConfig objConfig, bool blnVirtual)
		{
			objConfig.FileName = ConfigFileName(objConfig.SiteName, blnVirtual);
			objConfig.Save();
		}

		private string ConfigFileName(string strSiteName, bool blnVirtual)
		{
			return Path.Combine(DataBaseLocation, strSiteName + (blnVirtual ? ".virtual.setup.xml" : ".setup.xml"));
		}

		public static bool ContainsLoggingFunctions(PWObject objPWObject, IHostBI objHost)
		{
			return objPWObject.RecurseObjects(delegate(PWObject objI, object objData)
			{
				return objI.LoggingFunction != null ? objI : null;
			}, null) != null;
		}

		/// <summary>
		/// The site the object lies in (itself for a site), or null.
		/// </summary>
		public static PWObject GetAssociatedSite(PWObject objPWObject)
		{
			while (objPWObject != null && objPWObject.DataObjectType != ObjectType.Site)
			{
				objPWObject = objPWObject.Parent;
			}
			return objPWObject;
		}

		/// <summary>
		/// The number that ends a description such as "Channel 2", or 0.
		/// </summary>
		public static int GetChannelNumberFromDescription(string strDescription)
		{
			string strDigits = strDescription.Substring(strDescription.TrimEnd("0123456789".ToCharArray()).Length);
			return strDigits.Length > 0 ? int.Parse(strDigits) : 0;
		}
		#endregion

		#region Changes, as the host makes them
		/// <summary>
		/// Appends readings to a channel or event collection, then tells the exporters.
		/// </summary>
		public void AddData(PWObject objPWObject, LoggingFunction objNewData)
		{
			foreach (KeyValuePair<DateTime, double> objReading in objNewData.Readings)
			{
				objPWObject.LoggingFunction.Readings[objReading.Key] = objReading.Value;
			}
			UpdatePWObjectEventArgs e = new UpdatePWObjectEventArgs();
			e.PWObject = objPWObject;
			e.m_ExistingLoggingFunction = objPWObject.LoggingFunction;
			e.m_NewData = objNewData;
			if (OnExportDataPostPWObjectCreationEventHandler != null)
			{
				OnExportDataPostPWObjectCreationEventHandler(this, e);
			}
		}

		public void Rename(PWObject objPWObject, string strNewName)
		{
			RenamePWObjectEventArgs e = new RenamePWObjectEventArgs();
			e.PWObject = objPWObject;
			e.OldName = objPWObject.Name;
			objPWObject.Name = strNewName;
			if (OnRenamePWObjectEventHandler != null)
			{
				OnRenamePWObjectEventHandler(this, e);
			}
		}

		public void Remove(PWObject objPWObject)
		{
			PWObjectEventArgs e = new PWObjectEventArgs();
			e.PWObject = objPWObject;
			if (OnRemovingPWObjectEventHandler != null)
			{
				OnRemovingPWObjectEventHandler(this, e);
			}
			objPWObject.Parent.Children.Remove(objPWObject);
			if (OnRemovePWObjectEventHandler != null)
			{
				OnRemovePWObjectEventHandler(this, e);
			}
		}

		/// <summary>
		/// Rebuilds the database: the tree is held in memory, so only the build events are raised.
		/// </summary>
		public void Build()
		{
			Initialising = true;
			if (OnBuildDatabaseStartEventHandler != null)
			{
				OnBuildDatabaseStartEventHandler(this, new DataBaseBuildEventArgs());
			}
			Initialising = false;
			if (OnBuildDatabaseFinishEventHandler != null)
			{
				OnBuildDatabaseFinishEventHandler(this, new DataBaseBuildEventArgs());
			}
		}
		#endregion
	}
}
