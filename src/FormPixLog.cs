/*
 * Read-only window that collects communication log lines and can copy them to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Garlavel;

namespace Garlavel
{
	public class FormPixLog : System.Windows.Forms.Form
	{
		#region private Fields

		private System.ComponentModel.IContainer components;
		#endregion
		public FormPixLog()
		{
			InitializeComponent();
		}

		public void AddText(string text)
		{
			// A newline goes only between entries, so the text never starts with a blank line.
			if (textoLogs.Text != string.Empty)
			{
				textoLogs.AppendText(Environment.NewLine);
			}
			textoLogs.AppendText(text);
		}

		public void Copiar()
		{
			// The clipboard is cleared even when the log is empty, and it is then left empty.
			Clipboard.Clear();
			if (!string.IsNullOrEmpty(textoLogs.Text))
				Clipboard.SetText(textoLogs.Text);
		}

		#region Código gerado pelo Windows Form Designer
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private Garlavel.Controls.TextoEdit textoLogs;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPixLog));
			this.textoLogs = new Garlavel.Controls.TextoEdit();
			this.SuspendLayout();
			// 
			// textoLogs
			// 
			this.textoLogs.AcceptsReturn = true;
			this.textoLogs.AcceptsTab = true;
			this.textoLogs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
									| System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right)));
			this.textoLogs.DataField = null;
			this.textoLogs.Location = new System.Drawing.Point(6, 5);
			this.textoLogs.Multiline = true;
			this.textoLogs.Name = "textoLogs";
			this.textoLogs.ReadOnly = true;
			this.textoLogs.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textoLogs.Size = new System.Drawing.Size(674, 540);
			this.textoLogs.TabIndex = 0;
			// 
			// FormPixLog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(687, 552);
			this.Controls.Add(this.textoLogs);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormPixLog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Log de comunicação";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
