// Stand-in for the settings file of the host's utility library (Valmebex.Utilities.ConfigFile), which can't be had:
// an XML file of sections, either the host application's own (in the user's application-data folder) or the one
// kept in a database folder. Values are attributes of their section, and every change is saved at once.
using System;
using System.IO;
using System.Xml;

namespace Valmebex.Utilities
{
	public class ConfigFile
	{
		private string m_strFileName;
		private XmlDocument m_objDocument = new XmlDocument();

		/// <summary>
		/// The host application's own settings file.
		/// </summary>
		public ConfigFile() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalleRex"))
		{
		}

		/// <summary>
		/// The settings file kept in a folder.
		/// </summary>
		public ConfigFile(string strFolder)
		{
			m_strFileName = Path.Combine(strFolder, "Settings.xml");
			if (File.Exists(m_strFileName))
			{
				m_objDocument.Load(m_strFileName);
			}
			else
			{
				m_objDocument.AppendChild(m_objDocument.CreateElement("Settings"));
			}
		}

		public string GetString(string strSection, string strKey, string strDefault)
		{
			XmlElement objSection = GetXMLElement(strSection);
			return (objSection != null && objSection.HasAttribute(strKey)) ? objSection.GetAttribute(strKey) : strDefault;
		}

		public void SetString(string strSection, string strKey, string strValue)
		{
			XmlElement objSection = GetXMLElement(strSection) ?? CreateElement(strSection);
			objSection.SetAttribute(strKey, strValue);
			SetXMLElement(objSection);
		}

		public bool GetBoolean(string strSection, string strKey, bool blnDefault)
		{
			return bool.Parse(GetString(strSection, strKey, blnDefault.ToString()));
		}

		public void SetBoolean(string strSection, string strKey, bool blnValue)
		{
			SetString(strSection, strKey, blnValue.ToString());
		}

		/// <summary>
		/// The section's element, or null when there is none.
		/// </summary>
		public XmlElement GetXMLElement(string strSection)
		{
			return m_objDocument.DocumentElement[strSection];
		}

		public XmlNodeList GetXMLChildNodes(string strSection)
		{
			XmlElement objSection = GetXMLElement(strSection);
			return (objSection != null) ? objSection.SelectNodes("*") : null;
		}

		public XmlElement CreateElement(string strName)
		{
			return m_objDocument.CreateElement(strName);
		}

		public XmlAttribute CreateAttribute(string strName)
		{
			return m_objDocument.CreateAttribute(strName);
		}

		/// <summary>
		/// Stores the element as the section of its name, and saves the file.
		/// </summary>
		public void SetXMLElement(XmlElement objElement)
		{
			XmlElement objOld = GetXMLElement(objElement.Name);
			if (objOld == null)
			{
				m_objDocument.DocumentElement.AppendChild(objElement);
			}
			else if (objOld != objElement)
			{
				m_objDocument.DocumentElement.ReplaceChild(objElement, objOld);
			}
			Directory.CreateDirectory(Path.GetDirectoryName(m_strFileName));
			m_objDocument.Save(m_strFileName);
		}
	}
}
