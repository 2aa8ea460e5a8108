// Stand-in for the host application's common library (namespace DalleRex.CommonLib), which can't be had:
// a blocking queue between threads, date rounding, and small progress and message windows.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// A queue that a worker thread waits on.
	/// </summary>
	public class ThreadMessageQueue<T>
	{
		private Queue<T> m_objQueue = new Queue<T>();
		private bool m_blnDisposed;

		public void Put(T objItem)
		{
			lock (m_objQueue)
			{
				m_objQueue.Enqueue(objItem);
				Monitor.PulseAll(m_objQueue);
			}
		}

		/// <summary>
		/// The next item; with blnWait it waits for one. Gives default(T) when the queue is empty and not
		/// waited on, or once disposed.
		/// </summary>
		public T Get(bool blnWait)
		{
			lock (m_objQueue)
			{
				while (blnWait && m_objQueue.Count == 0 && !m_blnDisposed)
				{
					Monitor.Wait(m_objQueue);
				}
				return (m_objQueue.Count > 0 && !m_blnDisposed) ? m_objQueue.Dequeue() : default(T);
			}
		}

		/// <summary>
		/// Releases every waiting Get.
		/// </summary>
		public void Dispose()
		{
			lock (m_objQueue)
			{
				m_blnDisposed = true;
				Monitor.PulseAll(m_objQueue);
			}
		}
	}

	public static class DateTimeUtilities
	{
		public static DateTime RoundDateTimeDown(DateTime dtmValue, TimeSpan tsInterval)
		{
			return tsInterval.Ticks > 0 ? new DateTime(dtmValue.Ticks - dtmValue.Ticks % tsInterval.Ticks) : dtmValue;
		}
	}

	/// <summary>
	/// A progress bar whose long task can be aborted.
	/// </summary>
	public class PWProgressBar
	{
		public readonly ProgressBar ProgressBar;
		public bool Abort;

		public PWProgressBar(ProgressBar objProgressBar)
		{
			ProgressBar = objProgressBar;
		}
	}

	public class ProgressForm : Form
	{
		private ProgressBar m_prgBar = new ProgressBar();

		public ProgressForm()
		{
			m_prgBar.Dock = DockStyle.Fill;
			Controls.Add(m_prgBar);
		}

		public void Increment()
		{
			m_prgBar.Increment(1);
		}
	}

	/// <summary>
	/// A message window that does not wait to be closed.
	/// </summary>
	public static class ModelessMessageBox
	{
		public static Form Show(string strText, string strCaption, MessageBoxButtons enButtons, MessageBoxIcon enIcon)
		{
			Form objForm = new Form();
			objForm.Text = strCaption;
			objForm.AutoSize = true;
			Label objLabel = new Label();
			objLabel.Text = strText;
			objLabel.AutoSize = true;
			objLabel.Margin = new Padding(12);
			objForm.Controls.Add(objLabel);
			objForm.Show();
			return objForm;
		}
	}
}
