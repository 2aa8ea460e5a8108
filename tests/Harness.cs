using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalleRex.Example;
using DalleRex.CommonData;
using DalleRex.Export;
using DalleRex.Host;
using Valmebex.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalleRex.Tests
{
	/// <summary>
	/// Fresh folders, the host window as the start builds it, and ways to wait and to reach private parts.
	/// </summary>
	public static class Harness
	{
		public static string NewFolder()
		{
			string strFolder = Path.Combine(Path.GetTempPath(), "export-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(strFolder);
			return strFolder;
		}

		/// <summary>
		/// The started host on a fresh sample database, with the application settings in a fresh folder.
		/// </summary>
		public static HostForm StartHost()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
			HostForm objHost = Program.CreateHost(NewFolder());
			objHost.Show();
			Application.DoEvents();
			return objHost;
		}

		public static void WaitFor(Func<bool> objCondition)
		{
			for (int i = 0; i < 500 && !objCondition(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(objCondition());
		}

		public static T Find<T>(Control objParent, string strName) where T : Control
		{
			return (T)objParent.Controls.Find(strName, true)[0];
		}

		public static T Field<T>(object objOwner, string strName)
		{
			return (T)objOwner.GetType().GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objOwner);
		}

		public static object Call(object objOwner, string strName, params object[] arrArgs)
		{
			return objOwner.GetType().GetMethod(strName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(objOwner, arrArgs);
		}

		public static T Open<T>() where T : Form
		{
			T frmResult = null;
			foreach (Form frmI in Application.OpenForms)
			{
				frmResult = (frmI is T) ? (T)frmI : frmResult;
			}
			return frmResult;
		}
	}

	/// <summary>
	/// While it lives, closes each modal window that opens on this thread with the next answer (OK when none are
	/// left), after keeping its message and letting Inspect look at it; disposes them at its end.
	/// </summary>
	public class ModalAnswers : IDisposable
	{
		public readonly List<string> Texts = new List<string>();
		public Action<Form> Inspect;
		private List<Form> m_lstAnswered = new List<Form>();
		private Queue<DialogResult> m_quAnswers;
		private System.Windows.Forms.Timer m_tmrCheck = new System.Windows.Forms.Timer();

		public ModalAnswers(params DialogResult[] arrAnswers)
		{
			m_quAnswers = new Queue<DialogResult>(arrAnswers);
			m_tmrCheck.Interval = 50;
			m_tmrCheck.Tick += delegate
			{
				foreach (Form frmI in Application.OpenForms)
				{
					if (frmI.Modal && frmI.Visible)
					{
						FieldInfo objText = frmI.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						Texts.Add((objText != null) ? (string)objText.GetValue(frmI) : frmI.Text);
						if (Inspect != null)
						{
							Inspect(frmI);
						}
						frmI.DialogResult = (m_quAnswers.Count > 0) ? m_quAnswers.Dequeue() : DialogResult.OK;
						m_lstAnswered.Add(frmI);
						return;
					}
				}
			};
			m_tmrCheck.Start();
		}

		public void Dispose()
		{
			m_tmrCheck.Dispose();
			m_lstAnswered.ForEach(delegate(Form frmI) { frmI.Dispose(); });
		}
	}
}

namespace DalleRex.Tests
{
	/// <summary>
	/// A test that runs the started host, closed again after the test.
	/// </summary>
	public abstract class HostTest : IDisposable
	{
		protected HostForm m_objHost = Harness.StartHost();

		protected PWObject Find(string strName, ObjectType enType)
		{
			return m_objHost.DataBase.FindObject(strName, enType, null, true);
		}

		/// <summary>
		/// Clicks the host's menu item of that text under the "Import/Export" menu.
		/// </summary>
		protected void ClickMenu(string strText)
		{
			foreach (ToolStripItem mnuI in ((ToolStripMenuItem)m_objHost.MainMenuStrip.Items[1]).DropDownItems)
			{
				if (mnuI.Text == strText)
				{
					mnuI.PerformClick();
				}
			}
		}

		public void Dispose()
		{
			m_objHost.Close();
			m_objHost.Dispose();
		}
	}

	/// <summary>
	/// A host test of the automatic exporter.
	/// </summary>
	public abstract class AutoExportTest : HostTest
	{
		protected AutoExportInterface Auto
		{
			get { return (AutoExportInterface)m_objHost.PlugIns[1]; }
		}

		/// <summary>
		/// Auto export on, in that format and folder, of those objects, saved as the dialog's OK does.
		/// </summary>
		protected void Track(string strFormat, string strPath, params PWObject[] arrObjects)
		{
			Auto.Format = strFormat;
			Auto.Path = strPath;
			Auto.Enabled = true;
			foreach (PWObject objPWObject in arrObjects)
			{
				Auto.AddItem(objPWObject);
			}
			Auto.SaveSettings();
		}

		protected ConfigFile DatabaseSettings()
		{
			return new ConfigFile(m_objHost.DataBase.DataBaseLocation);
		}
	}
}
