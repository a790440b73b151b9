/*
 * A dialog that asks whether to close the program; OK and Cancel end it with DialogResult.OK or
 * Cancel, also reached by Enter and Escape.
 */
using System;
using System.Windows.Forms;


namespace BRAND {
	//Confirmation to close the program while instrument windows are open
	public class FrmClosingProgram : System.Windows.Forms.Form {

		//Controls of the form
		private System.Windows.Forms.Label LblQuestion;
		private System.Windows.Forms.Button BtnOk;
		private System.Windows.Forms.Button BtnCancel;

		//Constructor
		public FrmClosingProgram() {
			InitializeComponent();
		}

		//Layout of the form
		private void InitializeComponent() {
			this.LblQuestion = new System.Windows.Forms.Label();
			this.BtnOk = new System.Windows.Forms.Button();
			this.BtnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LblQuestion
			// 
			this.LblQuestion.ForeColor = System.Drawing.Color.White;
			this.LblQuestion.Location = new System.Drawing.Point(13, 13);
			this.LblQuestion.Name = "LblQuestion";
			this.LblQuestion.Size = new System.Drawing.Size(300, 45);
			this.LblQuestion.TabIndex = 0;
			this.LblQuestion.Text = "Instrument windows are still open.\nThey are closed together with the program.\nClose the program?";
			// 
			// BtnOk
			// 
			this.BtnOk.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.BtnOk.Location = new System.Drawing.Point(13, 70);
			this.BtnOk.Name = "BtnOk";
			this.BtnOk.Size = new System.Drawing.Size(144, 35);
			this.BtnOk.TabIndex = 1;
			this.BtnOk.Text = "OK";
			this.BtnOk.UseVisualStyleBackColor = false;
			// 
			// BtnCancel
			// 
			this.BtnCancel.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BtnCancel.Location = new System.Drawing.Point(169, 70);
			this.BtnCancel.Name = "BtnCancel";
			this.BtnCancel.Size = new System.Drawing.Size(144, 35);
			this.BtnCancel.TabIndex = 2;
			this.BtnCancel.Text = "Cancel";
			this.BtnCancel.UseVisualStyleBackColor = false;
			// 
			// FrmClosingProgram
			// 
			this.AcceptButton = this.BtnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.CancelButton = this.BtnCancel;
			this.ClientSize = new System.Drawing.Size(326, 118);
			this.Controls.Add(this.BtnCancel);
			this.Controls.Add(this.BtnOk);
			this.Controls.Add(this.LblQuestion);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmClosingProgram";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Labora - Instrument Manager";
			this.ResumeLayout(false);
		}

	}//FrmClosingProgram

}
