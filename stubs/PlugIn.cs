// Stand-in for the host application's plug-in library (namespace DalleRex.PlugIn), which can't be had:
// the interfaces between the host and its plug-ins, with only the members the plug-ins use.
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
	/// <summary>
	/// A plug-in as the host loads it.
	/// </summary>
	public interface IPlugBI
	{
		string PlugID { get; }
		string Name { get; }
		string Version { get; }
		IHostBI Host { get; set; }
		bool Support(string a_strAction);
		void Init();
		void Term();
		IPlugInForm CreateForm(int iPlugInFormID, object objData);
		bool Exec(PlugCmd a_objPlugCommand);
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWMenuItem[] MenuItems { get; }
		PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject);
		PWTabPage[] PropertyPages { get; }
	}

	/// <summary>
	/// The host as its plug-ins see it.
	/// </summary>
	public interface IHostBI
	{
		AppInfo GetAppInfo();
		IPlugInForm CreatePlugInForm(IPlugBI objPlugIn, int iPlugInFormID, object objData);
		IPlugInForm CreatePlugInForm(IPlugBI objPlugIn, int iPlugInFormID, object objData, PlugInFormFlags enFlags);
		void ExecuteReturn(PlugCmd objPlugCmd, out ArrayList arlPlugCmds);
		void ErrorMessage(string strMessage);
	}

	/// <summary>
	/// A form that a plug-in creates for the host.
	/// </summary>
	public interface IPlugInForm
	{
		IPlugBI SourcePlugIn { get; }
		bool CloseAfterCreate { get; }
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWTabPage[] PropertyPages { get; }
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
	}

	/// <summary>
	/// An export format handed in by the host.
	/// </summary>
	public interface IPlugInFileFormat
	{
		string FormatID { get; }
		string DisplayName { get; }
		bool CanExportAll { get; }
		bool EnableAdvancedExportOptions { get; }
		ObjectType SupportedObjectTypes { get; }
		FileAction FileActionProperty { get; set; }
		string OutputPath { get; set; }
		Encoding TextEncoding { get; set; }
		bool CanExport(PWObject objPWObject);
		int ExportAll(PWObject objRoot, IPlugBI objPlugIn);
		int ExportObject(PWObject objPWObject, IPlugBI objPlugIn);
		int ExportObject(LoggingFunction objExisting, LoggingFunction objNewData, ExportInfo objExportInfo);
		DialogResult ShowAdvancedExportOptions(IWin32Window objOwner, bool blnAutoExport);
		void SaveSettings(XmlElement objElement);
		void GetSettings(XmlElement objElement);
	}

	public class AppInfo
	{
		public object Database;
	}

	public class PlugCmd
	{
		public readonly IPlugBI Source;
		public readonly string Target;
		public readonly string Cmd;
		public readonly object ArgIn;
		public object ArgOut;

		public PlugCmd(IPlugBI objSource, string strTarget, string strCmd, object objArgIn)
		{
			Source = objSource;
			Target = strTarget;
			Cmd = strCmd;
			ArgIn = objArgIn;
		}
	}

	public enum PlugInFormFlags
	{
		None,
		Modal,
	}

	public enum FileAction
	{
		ExportSingleObject,
		ExportMultipleObjects,
		ExportNewData,
		ExportRemoveObject,
		RenameExportSingleObject,
		AutoExportAddRemValue,
	}

	/// <summary>
	/// The span of new data to write, and the object it belongs to.
	/// </summary>
	public class ExportInfo
	{
		public DateTime StartTime;
		public DateTime FinishTime;
		public PWObject currentPWObject;
	}

	/// <summary>
	/// A menu item placed by the host under the top menu named ParentMenuText.
	/// </summary>
	public class PWMenuItem : ToolStripMenuItem
	{
		public readonly string ParentMenuText;
		public readonly IPlugBI PlugIn;

		public PWMenuItem(string strText, string strParentMenuText, IPlugBI objPlugIn) : base(strText)
		{
			ParentMenuText = strParentMenuText;
			PlugIn = objPlugIn;
		}
	}

	public class PWContextMenuItem
	{
		public readonly string Text;
		public readonly ObjectType ObjectType;
		public readonly IPlugBI PlugIn;

		public PWContextMenuItem(string strText, ObjectType enObjectType, IPlugBI objPlugIn)
		{
			Text = strText;
			ObjectType = enObjectType;
			PlugIn = objPlugIn;
		}
	}

	public class PWStatusBarPanel : StatusBarPanel
	{
	}

	public class PWToolBar : ToolBar
	{
	}

	public class PWTabPage : TabPage
	{
	}

	public class PlugInPropertiesEventArgs : EventArgs
	{
	}
}
