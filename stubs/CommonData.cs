// Stand-in for the host application's data library (namespace DalleRex.CommonData), which can't be had:
// the objects of the database tree, their readings, and the per-site settings files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DalleRex.CommonData
{
	/// <summary>
	/// Kinds of database object. Containers come before sites, and sites before the data types.
	/// </summary>
	[Flags]
	public enum ObjectType
	{
		None = 0,
		SpreadSheetFolder = 1,
		FileFolder = 2,
		LoggerFile = 4,
		Site = 8,
		ChannelFile = 16,
		EventDataCollection = 32,
		Trend = 64,
		AutoExportPoints = 128,
		ePlugInData = 256,
	}

	public enum EventDataBlockTypes
	{
		None,
		Alarm,
	}

	/// <summary>
	/// A node of the database tree. Channels and event collections hold their readings in
	/// LoggingFunction.
	/// </summary>
	public class PWObject
	{
		public delegate PWObject RecurseObjectsHandler(PWObject objPWObject, object objData);

		public string Name;
		public ObjectType DataObjectType;
		public PWObject Parent;
		public ArrayList Children = new ArrayList();
		public Hashtable CustomValues = new Hashtable();
		public DateTime SelectedDataStart;
		public DateTime SelectedDataEnd;
		public LoggingFunction LoggingFunction;

		public PWObject(string strName, ObjectType enObjectType, PWObject objParent)
		{
			Name = strName;
			DataObjectType = enObjectType;
			Parent = objParent;
			if (objParent != null)
			{
				objParent.Children.Add(this);
			}
		}

		/// <summary>
		/// Visits this object and its descendants, and returns the first non-null answer.
		/// </summary>
		public PWObject RecurseObjects(RecurseObjectsHandler objHandler, object objData)
		{
			PWObject objResult = objHandler(this, objData);
			for (int i = 0; objResult == null && i < Children.Count; i++)
			{
				objResult = ((PWObject)Children[i]).RecurseObjects(objHandler, objData);
			}
			return objResult;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Readings of a channel, in time order.
	/// </summary>
	public class LoggingFunction
	{
		public TimeSpan DataInterval = TimeSpan.FromMinutes(15);
		public SortedList<DateTime, double> Readings = new SortedList<DateTime, double>();

		public DateTime DataStart
		{
			get { return Readings.Count > 0 ? Readings.Keys[0] : DateTime.MinValue; }
		}

		public DateTime DataFinish
		{
			get { return Readings.Count > 0 ? Readings.Keys[Readings.Count - 1] : DateTime.MinValue; }
		}
	}

	/// <summary>
	/// The readings of an event collection.
	/// </summary>
	public class EventData
	{
		private LoggingFunction m_objEvents;

		public EventData(LoggingFunction objEvents)
		{
			m_objEvents = objEvents;
		}

		public LoggingFunction CreateNonDerivedLoggingFunction(EventDataBlockTypes enType, int intChannel)
		{
			LoggingFunction objResult = new LoggingFunction();
			objResult.DataInterval = m_objEvents.DataInterval;
			foreach (KeyValuePair<DateTime, double> objReading in m_objEvents.Readings)
			{
				objResult.Readings.Add(objReading.Key, objReading.Value);
			}
			return objResult;
		}
	}

	/// <summary>
	/// A site's settings of one kind, kept as a section of the site's setup file.
	/// </summary>
	public abstract class LoggerConfig
	{
		public string SiteName;
		public string FileName = "";
		public XmlDocument XMLDocument = new XmlDocument();

		protected LoggerConfig(string strSiteName)
		{
			SiteName = strSiteName;
		}

		public abstract string GetCustomSectionName();

		public virtual bool IsAutoExport()
		{
			return false;
		}

		protected abstract void SaveXMLLoggerConfigSection(XmlElement objSection);

		protected abstract void LoadXMLLoggerConfigSection(XmlElement objSection);

		public string GetXMLAttributeString(XmlElement objElement, string strName, string strDefault)
		{
			return objElement.HasAttribute(strName) ? objElement.GetAttribute(strName) : strDefault;
		}

		/// <summary>
		/// Writes this config's section into FileName, keeping the file's other sections.
		/// </summary>
		public void Save()
		{
			XMLDocument = new XmlDocument();
			if (File.Exists(FileName))
			{
				XMLDocument.Load(FileName);
			}
			else
			{
				XMLDocument.AppendChild(XMLDocument.CreateElement("LoggerConfig"));
			}
			XMLDocument.DocumentElement.SetAttribute("site", SiteName);
			XmlElement objSection = XMLDocument.CreateElement(GetCustomSectionName());
			XmlElement objOld = XMLDocument.DocumentElement[GetCustomSectionName()];
			if (objOld != null)
			{
				XMLDocument.DocumentElement.ReplaceChild(objSection, objOld);
			}
			else
			{
				XMLDocument.DocumentElement.AppendChild(objSection);
			}
			SaveXMLLoggerConfigSection(objSection);
			XMLDocument.Save(FileName);
		}

		/// <summary>
		/// Reads this config's section from FileName; false when the file or section is missing.
		/// </summary>
		public bool Load()
		{
			if (!File.Exists(FileName))
			{
				return false;
			}
			XMLDocument = new XmlDocument();
			XMLDocument.Load(FileName);
			XmlElement objSection = XMLDocument.DocumentElement[GetCustomSectionName()];
			if (objSection == null)
			{
				return false;
			}
			SiteName = XMLDocument.DocumentElement.GetAttribute("site");
			LoadXMLLoggerConfigSection(objSection);
			return true;
		}
	}
}
