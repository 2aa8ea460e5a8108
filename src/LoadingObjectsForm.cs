using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalleRex.Export
{
	/// <summary>
	/// Borderless form kept out of the taskbar. Its text, size and position all come from the
	/// form's resources.
	/// </summary>
	public class LoadingObjectsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblText;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LoadingObjectsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadingObjectsForm));
			this.lblText = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblText
			// 
			this.lblText.AccessibleDescription = null;
			this.lblText.AccessibleName = null;
			resources.ApplyResources(this.lblText, "lblText");
			this.lblText.Font = null;
			this.lblText.Name = "lblText";
			// 
			// LoadingObjectsForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.lblText);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = null;
			this.Name = "LoadingObjectsForm";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);

		}
		#endregion
	}
}
