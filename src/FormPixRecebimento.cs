/*
 * Runs a Pix charge in a modal dialog: OnShown asks Carteiras to create the charge, shows its
 * image, copy-and-paste text and amount, then queues Aguardar. Aguardar blocks on the wait while
 * the PSP's progress event updates the label, then turns the outcome or any exception into NSU or
 * Mensagem plus a DialogResult. Cancelling or closing during the wait only sets flags; the dialog
 * closes when the wait returns. Carteiras must be set before the dialog is shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garlavel
{
	/// <summary>
	/// Mostra o QR Code da cobrança Pix, o copia e cola e o valor, e espera o pagamento. OK com
	/// NSU quando o PSP confirma; Cancel com Mensagem quando o tempo acaba, há erro ou o usuário
	/// cancela.
	/// </summary>
	public class FormPixRecebimento : System.Windows.Forms.Form
	{
		#region private Fields

		private System.ComponentModel.IContainer components = null;
		private PictureBox pictureQrCode;
		private Garlavel.Controls.LabelEdit labelValor;
		private Garlavel.Controls.LabelEdit labelCopiaCola;
		private Garlavel.Controls.TextoEdit textoCopiaCola;
		private Garlavel.Controls.LabelEdit labelAguardando;
		private Button botaoCancelar;

		private PixCobranca fCobranca;
		/// <summary>
		/// Verdadeiro enquanto Aguardar roda (ele bloqueia esta thread e chama DoEvents).
		/// </summary>
		private bool fAguardando;
		private bool fCancelado;
		private bool fFechado;

		#endregion

		public FormPixRecebimento()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Operação que cria a cobrança e espera o pagamento.
		/// </summary>
		public OpCarteiraDigital Carteiras { get; set; }

		/// <summary>
		/// Código (endToEndId) do Pix recebido.
		/// </summary>
		public string NSU { get; set; }

		/// <summary>
		/// Motivo de o recebimento não ter sido confirmado.
		/// </summary>
		public string Mensagem { get; set; }

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			try
			{
				// A null Carteiras or a failing call lands in the catch below, which closes the
				// dialog with Mensagem.
				fCobranca = Carteiras.Criar(pictureQrCode.Width);

				pictureQrCode.Image = fCobranca.QrCodeImage;
				textoCopiaCola.Text = fCobranca.QrCodeString;
				labelValor.Text = "Valor: " + Carteiras.Valor.ToString("C2");
			}
			catch (Exception ex)
			{
				Mensagem = "Erro ao gerar a cobrança Pix: " + ex.Message;
				DialogResult = DialogResult.Cancel;
				return;
			}

			// A espera bloqueia a thread: começa depois de a janela estar desenhada.
			ActiveControl = botaoCancelar;
			Refresh();
			// Queued on the message loop, so OnShown returns and the window paints before the wait
			// blocks.
			BeginInvoke(new Action(Aguardar));
		}

		private void Aguardar()
		{
			// A queued call may run after the dialog has closed or been disposed.
			if (fFechado || IsDisposed)
				return;

			// Cancelled between OnShown and this call, so the wait never starts.
			if (fCancelado)
			{
				Mensagem = "Cancelado pelo usuário";
				DialogResult = DialogResult.Cancel;
				return;
			}

			Refresh();

			PSP util = Carteiras.Util;
			util.AguardandoRecebimento += Util_AguardandoRecebimento;
			Program.bSair_Timer_Continuar_Aguardando_Nao = false;
			// From here until the finally, closing the form is turned into a cancel.
			fAguardando = true;

			PixPagamento pagamento;
			try
			{
				pagamento = Carteiras.Aguardar(fCobranca);
			}
			catch (Exception ex)
			{
				// Exceptions become a failed payment so that one path below sets the result.
				pagamento = new PixPagamento() { Sucesso = false, Mensagem = "Erro ao aguardar o recebimento: " + ex.Message };
			}
			finally
			{
				fAguardando = false;
				util.AguardandoRecebimento -= Util_AguardandoRecebimento;
			}

			if (pagamento.Sucesso)
			{
				NSU = pagamento.NSU;
				DialogResult = DialogResult.OK;
			}
			else
			{
				Mensagem = pagamento.Mensagem;
				DialogResult = DialogResult.Cancel;
			}
		}

		private void Util_AguardandoRecebimento(object sender, EsperaEventArgs e)
		{
			labelAguardando.Text = string.Format("Aguardando o pagamento... {0} s", e.Segundos);
			// Refresh paints at once because the thread is held by the wait.
			labelAguardando.Refresh();
		}

		private void Cancelar()
		{
			fCancelado = true;
			labelAguardando.Text = "Cancelando...";

			// Carteiras or its Util may still be unset when the button is clicked.
			if (Carteiras != null && Carteiras.Util != null)
			{
				Carteiras.Util.Foi_Cancelado_PIX_Com_Conferencia = true;
				Carteiras.Util.Processando = false;
			}
		}

		private void botaoCancelar_Click(object sender, EventArgs e)
		{
			Cancelar();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Fechar durante a espera vale como cancelar; a janela fecha quando Aguardar voltar.
			if (fAguardando)
			{
				// Keeps the dialog open; Aguardar sets DialogResult when the wait returns, and
				// that closes it.
				e.Cancel = true;
				Cancelar();
			}
			else if (DialogResult != DialogResult.OK && Mensagem == null)
			{
				// Fechada antes de a espera começar.
				Mensagem = "Cancelado pelo usuário";
			}
			base.OnFormClosing(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			fFechado = true;
			base.OnFormClosed(e);
		}

		#region Código gerado pelo Windows Form Designer
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();

				// PictureBox does not dispose its Image, so the QR code bitmap is released here.
				if (pictureQrCode.Image != null)
				{
					pictureQrCode.Image.Dispose();
					pictureQrCode.Image = null;
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.pictureQrCode = new System.Windows.Forms.PictureBox();
			this.labelValor = new Garlavel.Controls.LabelEdit();
			this.labelCopiaCola = new Garlavel.Controls.LabelEdit();
			this.textoCopiaCola = new Garlavel.Controls.TextoEdit();
			this.labelAguardando = new Garlavel.Controls.LabelEdit();
			this.botaoCancelar = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pictureQrCode)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureQrCode
			// 
			this.pictureQrCode.BackColor = System.Drawing.Color.White;
			this.pictureQrCode.Location = new System.Drawing.Point(40, 12);
			this.pictureQrCode.Name = "pictureQrCode";
			this.pictureQrCode.Size = new System.Drawing.Size(300, 300);
			this.pictureQrCode.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureQrCode.TabIndex = 0;
			this.pictureQrCode.TabStop = false;
			// 
			// labelValor
			// 
			this.labelValor.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelValor.Location = new System.Drawing.Point(12, 318);
			this.labelValor.Name = "labelValor";
			this.labelValor.Size = new System.Drawing.Size(356, 24);
			this.labelValor.TabIndex = 1;
			this.labelValor.Text = "Valor:";
			this.labelValor.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelCopiaCola
			// 
			this.labelCopiaCola.Location = new System.Drawing.Point(12, 346);
			this.labelCopiaCola.Name = "labelCopiaCola";
			this.labelCopiaCola.Size = new System.Drawing.Size(356, 16);
			this.labelCopiaCola.TabIndex = 2;
			this.labelCopiaCola.Text = "Pix copia e cola";
			// 
			// textoCopiaCola
			// 
			this.textoCopiaCola.DataField = null;
			this.textoCopiaCola.Location = new System.Drawing.Point(12, 364);
			this.textoCopiaCola.Multiline = true;
			this.textoCopiaCola.Name = "textoCopiaCola";
			this.textoCopiaCola.ReadOnly = true;
			this.textoCopiaCola.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textoCopiaCola.Size = new System.Drawing.Size(356, 60);
			this.textoCopiaCola.TabIndex = 3;
			// 
			// labelAguardando
			// 
			this.labelAguardando.Location = new System.Drawing.Point(12, 432);
			this.labelAguardando.Name = "labelAguardando";
			this.labelAguardando.Size = new System.Drawing.Size(260, 23);
			this.labelAguardando.TabIndex = 4;
			this.labelAguardando.Text = "Aguardando o pagamento...";
			this.labelAguardando.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// botaoCancelar
			// 
			this.botaoCancelar.Location = new System.Drawing.Point(278, 432);
			this.botaoCancelar.Name = "botaoCancelar";
			this.botaoCancelar.Size = new System.Drawing.Size(90, 25);
			this.botaoCancelar.TabIndex = 5;
			this.botaoCancelar.Text = "Cancelar";
			this.botaoCancelar.UseVisualStyleBackColor = true;
			this.botaoCancelar.Click += new System.EventHandler(this.botaoCancelar_Click);
			// 
			// FormPixRecebimento
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(380, 467);
			this.Controls.Add(this.pictureQrCode);
			this.Controls.Add(this.labelValor);
			this.Controls.Add(this.labelCopiaCola);
			this.Controls.Add(this.textoCopiaCola);
			this.Controls.Add(this.labelAguardando);
			this.Controls.Add(this.botaoCancelar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormPixRecebimento";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Recebimento Pix";
			((System.ComponentModel.ISupportInitialize)(this.pictureQrCode)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
