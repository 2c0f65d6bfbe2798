/*
 * Modal yes/no dialog whose texts, image and layout come from resources. Yes returns
 * DialogResult.Yes and answers Enter; No returns DialogResult.No and answers Escape.
 * DoNotShowAgain reads or sets the checkbox.
 */
#region

using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace Talrelia.ViewPoint
{
	public class WarnAgainstPresenterView : Form
	{
		private IContainer components;
		private Button YesButton;
		private Label label1;
		private CheckBox cbxDoNotShowAgain;
		private PictureBox pictureBox1;
		private Button NoButton;

		public WarnAgainstPresenterView()
		{
			InitializeComponent();
		}

		public bool DoNotShowAgain
		{
			get { return cbxDoNotShowAgain.Checked; }
			set { cbxDoNotShowAgain.Checked = value; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(WarnAgainstPresenterView));
			this.YesButton = new Button();
			this.label1 = new Label();
			this.cbxDoNotShowAgain = new CheckBox();
			this.pictureBox1 = new PictureBox();
			this.NoButton = new Button();
			((ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// YesButton
			// 
			this.YesButton.DialogResult = DialogResult.Yes;
			resources.ApplyResources(this.YesButton, "YesButton");
			this.YesButton.Name = "YesButton";
			this.YesButton.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbxDoNotShowAgain
			// 
			resources.ApplyResources(this.cbxDoNotShowAgain, "cbxDoNotShowAgain");
			this.cbxDoNotShowAgain.Name = "cbxDoNotShowAgain";
			this.cbxDoNotShowAgain.UseVisualStyleBackColor = true;
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// NoButton
			// 
			this.NoButton.DialogResult = DialogResult.No;
			resources.ApplyResources(this.NoButton, "NoButton");
			this.NoButton.Name = "NoButton";
			this.NoButton.UseVisualStyleBackColor = true;
			// 
			// WarnAgainstPresenterView
			// 
			this.AcceptButton = this.YesButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.NoButton;
			this.Controls.Add(this.NoButton);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.cbxDoNotShowAgain);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.YesButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WarnAgainstPresenterView";
			this.SizeGripStyle = SizeGripStyle.Hide;
			((ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
