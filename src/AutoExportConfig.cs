/*
 * Keeps a list of export logging functions inside a logger configuration and converts it to and
 * from XML. The save override writes each function as a LoggingFunction element with description,
 * start and end time attributes, and the load override reads those elements back. Lookup by
 * description ignores letter case.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using System.Xml;
using DalleRex.CommonData;
using Valmebex.Utilities;

namespace DalleRex.Export
{
	public class AutoExportConfig : LoggerConfig
	{
		public ArrayList ExportFunctions = new ArrayList();

		public AutoExportConfig(): this("")
		{
		}

		public AutoExportConfig(string strSiteName): base(strSiteName) 
		{
		}

		public override string GetCustomSectionName()
		{
			return "AutoExport";
		}

		public override bool IsAutoExport()
		{
			return true;
		}					

		protected override void SaveXMLLoggerConfigSection(System.Xml.XmlElement objAutoExportXMLElement)
		{
			if (ExportFunctions.Count > 0)
			{
				XmlElement objLogDescription;
				foreach (AutoExportLoggingFunction objI in ExportFunctions)
				{
					objLogDescription=objAutoExportXMLElement.AppendChild(XMLDocument.CreateElement("LoggingFunction")) as XmlElement;
					objLogDescription.SetAttribute("description", objI.Description);
					// Times are written with the current culture's default format, which is the
					// format DateTime.Parse in LoadXMLLoggerConfigSection reads back.
					objLogDescription.SetAttribute("startTime", objI.StartTime.ToString());
					objLogDescription.SetAttribute("endTime", objI.EndTime.ToString());
				}
			}
		}

		protected override void LoadXMLLoggerConfigSection(XmlElement objAutoExportXMLElement)
		{			
			// Clearing first makes a load replace the list rather than add to it.
			ExportFunctions.Clear();

			XmlNodeList xmlNodeList = objAutoExportXMLElement.GetElementsByTagName("LoggingFunction");

			AutoExportLoggingFunction objExportLogFunction;
			foreach(XmlElement element in xmlNodeList)
			{
				objExportLogFunction=new AutoExportLoggingFunction(GetXMLAttributeString(element, "description", ""));
				// A missing attribute yields "", which DateTime.Parse rejects with a
				// FormatException, so one bad element stops the load.
				objExportLogFunction.StartTime=DateTime.Parse(GetXMLAttributeString(element, "startTime", ""));
				objExportLogFunction.EndTime=DateTime.Parse(GetXMLAttributeString(element, "endTime", ""));
				ExportFunctions.Add(objExportLogFunction);
			}
		}


		public AutoExportLoggingFunction GetLoggingFunction(string strDescription)
		{
			AutoExportLoggingFunction objFunction=null;
			foreach (AutoExportLoggingFunction objI in ExportFunctions)
			{
				// Both sides are uppercased, so "Daily" matches "DAILY"; the first match wins and
				// null is returned when none matches.
				if (objI.Description.ToUpper()==strDescription.ToUpper())
				{
					objFunction=objI;
					break;
				}
			}
			return objFunction;
		}
	}
}
