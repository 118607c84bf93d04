/*
 * Builds a fixed, centred dialog with one number box and two buttons. Enter triggers OK through
 * AcceptButton, and Escape triggers Cancel through CancelButton.
 */
using System;
using System.Windows.Forms;

namespace cctalk_Config
{
	/// <summary>
	/// Asks how many coins the Dispense button pays out. OK puts the number into
	/// clsSystem.CoinsToDisp; Cancel closes and leaves it as it was.
	/// </summary>
	public class frmTest : Form
	{
		private System.Windows.Forms.NumericUpDown nudCOINS;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCANCEL;

		public frmTest()
		{
			this.InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.nudCOINS = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCANCEL = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)this.nudCOINS).BeginInit();
			base.SuspendLayout();
			this.nudCOINS.Location = new System.Drawing.Point(12, 12);
			// DispenseHopperCoins sends the quantity as one byte.
			this.nudCOINS.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
			this.nudCOINS.Name = "nudCOINS";
			this.nudCOINS.Size = new System.Drawing.Size(156, 20);
			this.nudCOINS.TabIndex = 0;
			this.btnOK.Location = new System.Drawing.Point(12, 42);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "&OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCANCEL.Location = new System.Drawing.Point(93, 42);
			this.btnCANCEL.Name = "btnCANCEL";
			this.btnCANCEL.Size = new System.Drawing.Size(75, 23);
			this.btnCANCEL.TabIndex = 2;
			this.btnCANCEL.Text = "&Cancel";
			this.btnCANCEL.UseVisualStyleBackColor = true;
			base.AcceptButton = this.btnOK;
			base.CancelButton = this.btnCANCEL;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(180, 77);
			base.Controls.Add(this.btnCANCEL);
			base.Controls.Add(this.btnOK);
			base.Controls.Add(this.nudCOINS);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "frmTest";
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Coins to Dispense";
			((System.ComponentModel.ISupportInitialize)this.nudCOINS).EndInit();
			base.ResumeLayout(false);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Convert.ToInt32 cannot overflow here because the box is capped at 255.
			clsSystem.CoinsToDisp = Convert.ToInt32(this.nudCOINS.Value);
			base.Close();
		}
	}
}
