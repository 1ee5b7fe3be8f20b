/*
 * Dialog that checks a Pix provider's token URL and then its Pix URL, writing the outcome of each
 * into a read-only text box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Garlavel
{
	public class FormPixTeste : System.Windows.Forms.Form
	{
		#region private Fields

		private Garlavel.PixBanco fPixBanco;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox textLog;
		#endregion
		public FormPixTeste()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Entry point: pix is stored before ShowDialog because OnShown uses it. Showing the form
		/// another way leaves fPixBanco null.
		/// </summary>
		public void Testar(Garlavel.PixBanco pix)
		{
			fPixBanco = pix;
			ShowDialog();
		}

		/// <summary>
		/// TestePix is tried only after Inicializar succeeds. Each result is appended on the same
		/// line as its label, for example 'Testando Url Token...Sucesso' or 'Erro: ' followed by
		/// the returned message.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			textLog.Clear();
			textLog.AppendText("Testando Url Token...");
			var result = fPixBanco.Inicializar();

			if (result.Sucesso)
			{
				textLog.AppendText("Sucesso");
				textLog.AppendText(Environment.NewLine);
				textLog.AppendText("Testando Url Pix...");
				
				result = fPixBanco.TestePix();
				if (result.Sucesso)
				{
					textLog.AppendText("Sucesso");
				}
				else
				{
					textLog.AppendText("Erro: " + result.Mensagem);
				}
				return;
			}
			else
			{
				textLog.AppendText("Erro: " + result.Mensagem);
			}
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

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPixTeste));
			this.textLog = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textLog
			// 
			this.textLog.AcceptsReturn = true;
			this.textLog.AcceptsTab = true;
			this.textLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textLog.Location = new System.Drawing.Point(0, 0);
			this.textLog.Multiline = true;
			this.textLog.Name = "textLog";
			this.textLog.ReadOnly = true;
			this.textLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textLog.Size = new System.Drawing.Size(378, 86);
			this.textLog.TabIndex = 0;
			// 
			// FormPixTeste
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(378, 86);
			this.Controls.Add(this.textLog);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigPixTeste";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Teste de urls Pix";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
