// Stand-in for the host's object grid control (namespace SamRange), which can't be had: a list of database objects
// that takes objects dropped on it, with each object's start and end when DateColumns is set.
using System;
using System.Collections;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace SamRange
{
	public class SampleGridControlListCountChangeEventArgs : EventArgs
	{
		public readonly int Count;

		public SampleGridControlListCountChangeEventArgs(int intCount)
		{
			Count = intCount;
		}
	}

	public delegate void SampleGridControlListCountChangeEventHandler(object sender, SampleGridControlListCountChangeEventArgs e);

	public class SampleGridControl : UserControl
	{
		public IHostBI m_objHost;
		public event SampleGridControlListCountChangeEventHandler ListCountChanged;

		private ArrayList m_arlItems = new ArrayList();
		private ListView m_lvwItems = new ListView();
		private bool m_blnDateColumns = true;

		public SampleGridControl()
		{
			m_lvwItems.Dock = DockStyle.Fill;
			m_lvwItems.View = View.Details;
			m_lvwItems.AllowDrop = true;
			m_lvwItems.DragEnter += new DragEventHandler(OnItemDragEnter);
			m_lvwItems.DragDrop += new DragEventHandler(OnItemDragDrop);
			Controls.Add(m_lvwItems);
			DragEnter += new DragEventHandler(OnItemDragEnter);
			DragDrop += new DragEventHandler(OnItemDragDrop);
			ShowItems();
		}

		#region Properties
		public ArrayList Items
		{
			get { return m_arlItems; }
		}

		public string CaptionText
		{
			get { return Text; }
			set { Text = value; }
		}

		/// <summary>
		/// Whether each object's start and end are shown.
		/// </summary>
		public bool DateColumns
		{
			get { return m_blnDateColumns; }
			set { m_blnDateColumns = value; ShowItems(); }
		}

		/// <summary>
		/// Whether the list is redrawn as soon as it changes.
		/// </summary>
		public bool Repaint { get; set; }
		#endregion

		#region Methods
		public void AddItem(PWObject objPWObject)
		{
			AddItem(objPWObject, false);
		}

		/// <summary>
		/// Lists the object; one already listed is not added again unless blnAllowDuplicate.
		/// </summary>
		public void AddItem(PWObject objPWObject, bool blnAllowDuplicate)
		{
			if (blnAllowDuplicate || !m_arlItems.Contains(objPWObject))
			{
				m_arlItems.Add(objPWObject);
				OnListChanged();
			}
		}

		public void Clear()
		{
			m_arlItems.Clear();
			OnListChanged();
		}

		/// <summary>
		/// Orders the objects by the start, then the end, of their data.
		/// </summary>
		public void StartEndSort()
		{
			m_arlItems.Sort(new StartEndComparer());
			ShowItems();
		}

		private void OnListChanged()
		{
			if (Repaint)
			{
				ShowItems();
			}
			if (ListCountChanged != null)
			{
				ListCountChanged(this, new SampleGridControlListCountChangeEventArgs(m_arlItems.Count));
			}
		}

		private void ShowItems()
		{
			m_lvwItems.BeginUpdate();
			m_lvwItems.Columns.Clear();
			m_lvwItems.Items.Clear();
			m_lvwItems.Columns.Add("Name", 150);
			m_lvwItems.Columns.Add("Type", 100);
			if (m_blnDateColumns)
			{
				m_lvwItems.Columns.Add("Start", 120);
				m_lvwItems.Columns.Add("End", 120);
			}
			foreach (PWObject objPWObject in m_arlItems)
			{
				ListViewItem objItem = m_lvwItems.Items.Add(objPWObject.Name);
				objItem.SubItems.Add(objPWObject.DataObjectType.ToString());
				if (m_blnDateColumns)
				{
					DateTime[] arrSpan = DataSpan(objPWObject);
					objItem.SubItems.Add(arrSpan[0].ToString("g"));
					objItem.SubItems.Add(arrSpan[1].ToString("g"));
				}
			}
			m_lvwItems.EndUpdate();
		}

		/// <summary>
		/// The first and last reading of the object and of everything beneath it.
		/// </summary>
		private static DateTime[] DataSpan(PWObject objPWObject)
		{
			DateTime[] arrSpan = new DateTime[] { DateTime.MaxValue, DateTime.MinValue };
			objPWObject.RecurseObjects(delegate(PWObject objI, object objData)
			{
				if (objI.LoggingFunction != null && objI.LoggingFunction.Readings.Count > 0)
				{
					arrSpan[0] = (objI.LoggingFunction.DataStart < arrSpan[0]) ? objI.LoggingFunction.DataStart : arrSpan[0];
					arrSpan[1] = (objI.LoggingFunction.DataFinish > arrSpan[1]) ? objI.LoggingFunction.DataFinish : arrSpan[1];
				}
				return null;
			}, null);
			return arrSpan;
		}

		private class StartEndComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				DateTime[] arrX = DataSpan((PWObject)x);
				DateTime[] arrY = DataSpan((PWObject)y);
				int intResult = arrX[0].CompareTo(arrY[0]);
				return (intResult != 0) ? intResult : arrX[1].CompareTo(arrY[1]);
			}
		}
		#endregion

		#region Drag and drop
		private void OnItemDragEnter(object sender, DragEventArgs e)
		{
			e.Effect = e.Data.GetDataPresent(typeof(PWObject)) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		private void OnItemDragDrop(object sender, DragEventArgs e)
		{
			PWObject objPWObject = e.Data.GetData(typeof(PWObject)) as PWObject;
			if (objPWObject != null)
			{
				AddItem(objPWObject);
			}
		}
		#endregion
	}
}
