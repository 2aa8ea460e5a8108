// Stand-ins for the export formats that the host hands to its plug-ins (IPlugInFileFormat), which can't be had:
// TextFileFormat writes a text file of readings per channel for the objects it is given; MirrorFormat keeps the
// whole database exported, one file a channel or event collection, following removals and renames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;

namespace DalleRex.Host
{
	/// <summary>
	/// What both formats share: writing a channel's readings to its file under OutputPath.
	/// </summary>
	public abstract class FileFormatBase : IPlugInFileFormat
	{
		protected Dictionary<PWObject, string> m_dicFiles = new Dictionary<PWObject, string>();
		public string Separator = "\t";

		public abstract string FormatID { get; }
		public abstract string DisplayName { get; }
		public abstract bool CanExportAll { get; }
		public virtual bool EnableAdvancedExportOptions { get { return false; } }
		public virtual ObjectType SupportedObjectTypes { get { return ObjectType.ChannelFile; } }
		public FileAction FileActionProperty { get; set; }
		public string OutputPath { get; set; }
		public Encoding TextEncoding { get; set; }

		protected FileFormatBase()
		{
			OutputPath = "";
			TextEncoding = Encoding.UTF8;
		}

		public bool CanExport(PWObject objPWObject)
		{
			return DataBase.ContainsLoggingFunctions(objPWObject, null);
		}

		public int ExportAll(PWObject objRoot, IPlugBI objPlugIn)
		{
			return ForEachChannel(objRoot, WriteChannel);
		}

		public virtual int ExportObject(PWObject objPWObject, IPlugBI objPlugIn)
		{
			return ForEachChannel(objPWObject, WriteChannel);
		}

		/// <summary>
		/// Appends the new readings from StartTime to FinishTime to the object's file.
		/// </summary>
		public int ExportObject(LoggingFunction objExisting, LoggingFunction objNewData, ExportInfo objExportInfo)
		{
			StringBuilder sbText = new StringBuilder();
			foreach (KeyValuePair<DateTime, double> objReading in objNewData.Readings)
			{
				if (objReading.Key >= objExportInfo.StartTime && objReading.Key <= objExportInfo.FinishTime)
				{
					sbText.Append(FormatReading(objReading));
				}
			}
			File.AppendAllText(FileOf(objExportInfo.currentPWObject), sbText.ToString(), TextEncoding);
			return 1;
		}

		public virtual DialogResult ShowAdvancedExportOptions(IWin32Window objOwner, bool blnAutoExport)
		{
			return DialogResult.Cancel;
		}

		public void SaveSettings(XmlElement objElement)
		{
			objElement.SetAttribute("separator", Separator);
		}

		public void GetSettings(XmlElement objElement)
		{
			if (objElement.HasAttribute("separator"))
			{
				Separator = objElement.GetAttribute("separator");
			}
		}

		#region Files
		protected delegate void ChannelAction(PWObject objChannel);

		/// <summary>
		/// Runs the action on every channel and event collection at or under the object; gives their number.
		/// </summary>
		protected int ForEachChannel(PWObject objPWObject, ChannelAction objAction)
		{
			int intCount = 0;
			objPWObject.RecurseObjects(delegate(PWObject objI, object objData)
			{
				if (objI.LoggingFunction != null)
				{
					objAction(objI);
					intCount++;
				}
				return null;
			}, null);
			return intCount;
		}

		/// <summary>
		/// The object's file: "Parent - Name.txt" under OutputPath.
		/// </summary>
		protected string FileOf(PWObject objChannel)
		{
			return Path.Combine(OutputPath, objChannel.Parent.Name + " - " + objChannel.Name + ".txt");
		}

		protected void WriteChannel(PWObject objChannel)
		{
			StringBuilder sbText = new StringBuilder();
			foreach (KeyValuePair<DateTime, double> objReading in objChannel.LoggingFunction.Readings)
			{
				sbText.Append(FormatReading(objReading));
			}
			string strFile = FileOf(objChannel);
			File.WriteAllText(strFile, sbText.ToString(), TextEncoding);
			m_dicFiles[objChannel] = strFile;
		}

		private string FormatReading(KeyValuePair<DateTime, double> objReading)
		{
			return objReading.Key.ToString("yyyy-MM-dd HH:mm:ss") + Separator + objReading.Value + Environment.NewLine;
		}
		#endregion
	}

	/// <summary>
	/// A text file per channel for the objects given; the separator is its advanced option.
	/// </summary>
	public class TextFileFormat : FileFormatBase
	{
		public override string FormatID { get { return "TEXTFILE"; } }
		public override string DisplayName { get { return "Text File"; } }
		public override bool CanExportAll { get { return false; } }
		public override bool EnableAdvancedExportOptions { get { return true; } }

		public override DialogResult ShowAdvancedExportOptions(IWin32Window objOwner, bool blnAutoExport)
		{
			using (Form frmOptions = new Form())
			{
				TextBox txtSeparator = new TextBox();
				Button btnOk = new Button();
				frmOptions.Text = "Text File Options";
				frmOptions.ClientSize = new System.Drawing.Size(240, 70);
				txtSeparator.Name = "txtSeparator";
				txtSeparator.Text = Separator;
				txtSeparator.SetBounds(10, 10, 220, 20);
				btnOk.Text = "OK";
				btnOk.DialogResult = DialogResult.OK;
				btnOk.SetBounds(150, 38, 80, 24);
				frmOptions.Controls.AddRange(new Control[] { txtSeparator, btnOk });
				frmOptions.AcceptButton = btnOk;
				DialogResult enResult = frmOptions.ShowDialog(objOwner);
				if (enResult == DialogResult.OK)
				{
					Separator = txtSeparator.Text;
				}
				return enResult;
			}
		}
	}

	/// <summary>
	/// Keeps the whole database exported: the remove action deletes an object's files, the rename action
	/// writes them again under the new name in place of the old.
	/// </summary>
	public class MirrorFormat : FileFormatBase
	{
		public override string FormatID { get { return "MIRROR"; } }
		public override string DisplayName { get { return "Mirror of the Database"; } }
		public override bool CanExportAll { get { return true; } }
		public override ObjectType SupportedObjectTypes { get { return ObjectType.ChannelFile | ObjectType.EventDataCollection; } }

		public override int ExportObject(PWObject objPWObject, IPlugBI objPlugIn)
		{
			if (FileActionProperty == FileAction.ExportRemoveObject || FileActionProperty == FileAction.RenameExportSingleObject)
			{
				ForEachChannel(objPWObject, delegate(PWObject objChannel)
				{
					string strFile;
					if (m_dicFiles.TryGetValue(objChannel, out strFile) || File.Exists(strFile = FileOf(objChannel)))
					{
						File.Delete(strFile);
						m_dicFiles.Remove(objChannel);
					}
				});
			}
			return (FileActionProperty == FileAction.ExportRemoveObject) ? 0 : base.ExportObject(objPWObject, objPlugIn);
		}
	}
}
