/*
 * Obtains a client certificate for the Itaú Pix provider. openssl first makes a private key and a
 * signing request, which is sent with the temporary token through PixBancoItau. The returned
 * certificate is saved, then bundled with the key into a .pfx named after the client id, and the
 * returned client secret is shown. Config must be set before the button is clicked, since the
 * subject and the folder come from it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Garlavel.Controls;

namespace Garlavel
{
	public class PixBancoItauCertificado : System.Windows.Forms.Form
	{
		#region private Fields

		private System.ComponentModel.IContainer components;
		#endregion
		public PixBancoItauCertificado()
		{
			InitializeComponent();
		}

		public HostInfo Config { get; set; }

		/// <summary>
		/// The provider that sends the CSR; must be set before the button is clicked.
		/// </summary>
		public PixBancoItau PixBancoItau { get; set; }

		private void Botao_Gerar_ClickEvent(object sender, EventArgs e)
		{
			// The subject is quoted so that values with spaces stay one argument when Executar
			// hands the rest of the line to openssl.
			var comando = $"openssl req -new -subj \"/CN={textoClientId.Text}/OU=GARLAVEL/L={StringUtil.SemAcentos(Config.LicCidade)}/ST={Config.LicUF}/C=BR\" -out Certificado.csr -nodes -sha512 -newkey rsa:2048 -keyout Chave.key";
			// Key, CSR and certificate are made in the Certificados folder beside the database
			// file, where the editor lists the .pfx.
			string pasta = Path.Combine(Path.GetDirectoryName(new DbSql(Config as DbConfig).DbArquivo), "Certificados");
			try
			{
				Directory.CreateDirectory(pasta);
				Executar(pasta, comando);
				// A failing step throws or returns early, so later files are not written; openssl
				// failures arrive here as exceptions carrying its error output.
				var result = PixBancoItau.GerarCertificado(textoTokenTemporario.Text.Trim(), File.ReadAllText(Path.Combine(pasta, "Certificado.csr")));
				if (!result.Sucesso)
				{
					MessageBox.Show(result.Mensagem, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				File.WriteAllText(Path.Combine(pasta, "Certificado.pem"), result.Dados.Certificado);
				// Empty password, as PixBancoItau reads it; SHA1/3DES so that mono and older
				// Windows can open it.
				Executar(pasta, $"openssl pkcs12 -export -in Certificado.pem -inkey Chave.key -out \"{textoClientId.Text.Trim()}.pfx\" -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
				textoClientSecret.Text = result.Dados.ClientSecret;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Runs the text up to the first space as the program and the rest as its arguments, in
		/// pasta. Standard error is read to the end before WaitForExit so a full pipe cannot block
		/// the child, and a non-zero exit throws with that text.
		/// </summary>
		private static void Executar(string pasta, string comando)
		{
			var partes = comando.Split(new[] { ' ' }, 2);
			var info = new ProcessStartInfo(partes[0], partes[1]) { WorkingDirectory = pasta, UseShellExecute = false, CreateNoWindow = true, RedirectStandardError = true };
			using (var processo = Process.Start(info))
			{
				string erro = processo.StandardError.ReadToEnd();
				processo.WaitForExit();
				if (processo.ExitCode != 0)
					throw new Exception(erro);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PixBancoItauCertificado));
			this.Botao_Gerar = new AxXtremeSuiteControls.AxPushButton();
			this.textoTokenTemporario = new Garlavel.Controls.TextoEdit();
			this.labelTokenTemporario = new Garlavel.Controls.LabelEdit();
			this.textoClientId = new Garlavel.Controls.TextoEdit();
			this.labelClientId = new Garlavel.Controls.LabelEdit();
			this.labelClientSecret = new Garlavel.Controls.LabelEdit();
			this.textoClientSecret = new Garlavel.Controls.TextoEdit();
			((System.ComponentModel.ISupportInitialize)(this.Botao_Gerar)).BeginInit();
			this.SuspendLayout();
			// 
			// Botao_Gerar
			// 
			this.Botao_Gerar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.Botao_Gerar.Location = new System.Drawing.Point(12, 276);
			this.Botao_Gerar.Name = "Botao_Gerar";
			this.Botao_Gerar.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("Botao_Gerar.OcxState")));
			this.Botao_Gerar.Size = new System.Drawing.Size(252, 22);
			this.Botao_Gerar.TabIndex = 6;
			this.Botao_Gerar.ClickEvent += new System.EventHandler(this.Botao_Gerar_ClickEvent);
			// 
			// textoTokenTemporario
			// 
			this.textoTokenTemporario.AcceptsReturn = true;
			this.textoTokenTemporario.DataField = null;
			this.textoTokenTemporario.Location = new System.Drawing.Point(12, 66);
			this.textoTokenTemporario.Multiline = true;
			this.textoTokenTemporario.Name = "textoTokenTemporario";
			this.textoTokenTemporario.Size = new System.Drawing.Size(751, 204);
			this.textoTokenTemporario.TabIndex = 7;
			// 
			// labelTokenTemporario
			// 
			this.labelTokenTemporario.AutoSize = true;
			this.labelTokenTemporario.Location = new System.Drawing.Point(12, 50);
			this.labelTokenTemporario.Name = "labelTokenTemporario";
			this.labelTokenTemporario.Size = new System.Drawing.Size(176, 13);
			this.labelTokenTemporario.TabIndex = 8;
			this.labelTokenTemporario.Text = "Token temporário (válido por 7 dias)";
			// 
			// textoClientId
			// 
			this.textoClientId.DataField = null;
			this.textoClientId.Location = new System.Drawing.Point(12, 25);
			this.textoClientId.Name = "textoClientId";
			this.textoClientId.Size = new System.Drawing.Size(751, 20);
			this.textoClientId.TabIndex = 9;
			// 
			// labelClientId
			// 
			this.labelClientId.AutoSize = true;
			this.labelClientId.Location = new System.Drawing.Point(12, 9);
			this.labelClientId.Name = "labelClientId";
			this.labelClientId.Size = new System.Drawing.Size(108, 13);
			this.labelClientId.TabIndex = 10;
			this.labelClientId.Text = "Credencial (cliente id)";
			// 
			// labelClientSecret
			// 
			this.labelClientSecret.AutoSize = true;
			this.labelClientSecret.Location = new System.Drawing.Point(9, 403);
			this.labelClientSecret.Name = "labelClientSecret";
			this.labelClientSecret.Size = new System.Drawing.Size(108, 13);
			this.labelClientSecret.TabIndex = 12;
			this.labelClientSecret.Text = "Client Secret";
			// 
			// textoClientSecret
			// 
			this.textoClientSecret.DataField = null;
			this.textoClientSecret.Location = new System.Drawing.Point(9, 419);
			this.textoClientSecret.Name = "textoClientSecret";
			this.textoClientSecret.Size = new System.Drawing.Size(751, 20);
			this.textoClientSecret.TabIndex = 11;
			// 
			// PixBancoItauCertificado
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(772, 479);
			this.Controls.Add(this.labelClientSecret);
			this.Controls.Add(this.textoClientSecret);
			this.Controls.Add(this.labelClientId);
			this.Controls.Add(this.textoClientId);
			this.Controls.Add(this.labelTokenTemporario);
			this.Controls.Add(this.textoTokenTemporario);
			this.Controls.Add(this.Botao_Gerar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PixBancoItauCertificado";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Itaú - Gerar certificado";
			((System.ComponentModel.ISupportInitialize)(this.Botao_Gerar)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private LabelEdit labelTokenTemporario;

		private AxXtremeSuiteControls.AxPushButton Botao_Gerar;

		private TextoEdit textoTokenTemporario;

		private LabelEdit labelClientSecret;

		private TextoEdit textoClientSecret;

		private TextoEdit textoClientId;

		private LabelEdit labelClientId;
		#endregion
	}
}
