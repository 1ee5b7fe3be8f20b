namespace Garlavel
{
    partial class PixBancoItauConfig
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PixBancoItauConfig));
            this.labelClientID = new Garlavel.Controls.LabelEdit();
            this.textoClientID = new Garlavel.Controls.TextoEdit();
            this.textoClientSecret = new Garlavel.Controls.TextoEdit();
            this.labelClientSecret = new Garlavel.Controls.LabelEdit();
            this.labelChave = new Garlavel.Controls.LabelEdit();
            this.textoChave = new Garlavel.Controls.TextoEdit();
            this.textoUrlToken = new Garlavel.Controls.TextoEdit();
            this.labelUrlToken = new Garlavel.Controls.LabelEdit();
            this.botaoTestar = new AxXtremeSuiteControls.AxPushButton();
            this.botaoGerarCertificado = new AxXtremeSuiteControls.AxPushButton();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.botaoPasta = new System.Windows.Forms.PictureBox();
            this.labelCertificado = new Garlavel.Controls.LabelEdit();
            this.labelUrlPix = new Garlavel.Controls.LabelEdit();
            this.textoUrlPix = new Garlavel.Controls.TextoEdit();
            this.comboCertificado = new Garlavel.Controls.ComboEdit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoTestar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoGerarCertificado)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoPasta)).BeginInit();
            this.SuspendLayout();
            // 
            // labelClientID
            // 
            this.labelClientID.Location = new System.Drawing.Point(11, 77);
            this.labelClientID.Name = "labelClientID";
            this.labelClientID.Size = new System.Drawing.Size(94, 23);
            this.labelClientID.TabIndex = 4;
            this.labelClientID.Text = "Client ID";
            this.labelClientID.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textoClientID
            // 
            this.textoClientID.DataField = null;
            this.textoClientID.Location = new System.Drawing.Point(107, 78);
            this.textoClientID.MaxLength = 250;
            this.textoClientID.Multiline = true;
            this.textoClientID.Name = "textoClientID";
            this.textoClientID.Size = new System.Drawing.Size(304, 43);
            this.textoClientID.TabIndex = 3;
            // 
            // textoClientSecret
            // 
            this.textoClientSecret.DataField = null;
            this.textoClientSecret.Location = new System.Drawing.Point(107, 127);
            this.textoClientSecret.MaxLength = 250;
            this.textoClientSecret.Multiline = true;
            this.textoClientSecret.Name = "textoClientSecret";
            this.textoClientSecret.Size = new System.Drawing.Size(304, 43);
            this.textoClientSecret.TabIndex = 4;
            // 
            // labelClientSecret
            // 
            this.labelClientSecret.Location = new System.Drawing.Point(11, 126);
            this.labelClientSecret.Name = "labelClientSecret";
            this.labelClientSecret.Size = new System.Drawing.Size(94, 23);
            this.labelClientSecret.TabIndex = 6;
            this.labelClientSecret.Text = "Client Secret";
            this.labelClientSecret.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelChave
            // 
            this.labelChave.Location = new System.Drawing.Point(11, 1);
            this.labelChave.Name = "labelChave";
            this.labelChave.Size = new System.Drawing.Size(94, 23);
            this.labelChave.TabIndex = 15;
            this.labelChave.Text = "Chave";
            this.labelChave.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textoChave
            // 
            this.textoChave.DataField = null;
            this.textoChave.Location = new System.Drawing.Point(107, 1);
            this.textoChave.MaxLength = 70;
            this.textoChave.Name = "textoChave";
            this.textoChave.Size = new System.Drawing.Size(304, 20);
            this.textoChave.TabIndex = 0;
            // 
            // textoUrlToken
            // 
            this.textoUrlToken.DataField = null;
            this.textoUrlToken.Location = new System.Drawing.Point(107, 27);
            this.textoUrlToken.MaxLength = 1200;
            this.textoUrlToken.Name = "textoUrlToken";
            this.textoUrlToken.Size = new System.Drawing.Size(304, 20);
            this.textoUrlToken.TabIndex = 1;
            this.textoUrlToken.Validated += new System.EventHandler(this.textoUrlPix_Validated);
            // 
            // labelUrlToken
            // 
            this.labelUrlToken.Location = new System.Drawing.Point(11, 26);
            this.labelUrlToken.Name = "labelUrlToken";
            this.labelUrlToken.Size = new System.Drawing.Size(94, 23);
            this.labelUrlToken.TabIndex = 4;
            this.labelUrlToken.Text = "Url (Token)";
            this.labelUrlToken.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // botaoTestar
            // 
            this.botaoTestar.Location = new System.Drawing.Point(237, 202);
            this.botaoTestar.Name = "botaoTestar";
            this.botaoTestar.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("botaoTestar.OcxState")));
            this.botaoTestar.Size = new System.Drawing.Size(174, 27);
            this.botaoTestar.TabIndex = 5;
            this.botaoTestar.ClickEvent += new System.EventHandler(this.botaoTestar_ClickEvent);
            // 
            // botaoGerarCertificado
            // 
            this.botaoGerarCertificado.Location = new System.Drawing.Point(417, 174);
            this.botaoGerarCertificado.Name = "botaoGerarCertificado";
            this.botaoGerarCertificado.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("botaoGerarCertificado.OcxState")));
            this.botaoGerarCertificado.Size = new System.Drawing.Size(120, 23);
            this.botaoGerarCertificado.TabIndex = 19;
            this.botaoGerarCertificado.Text = "Gerar certificado";
            this.botaoGerarCertificado.ClickEvent += new System.EventHandler(this.botaoGerarCertificado_ClickEvent);
            // 
            // botaoPasta
            // 
            this.botaoPasta.Image = ((System.Drawing.Image)(resources.GetObject("botaoPasta.Image")));
            this.botaoPasta.Location = new System.Drawing.Point(389, 175);
            this.botaoPasta.Name = "botaoPasta";
            this.botaoPasta.Size = new System.Drawing.Size(22, 21);
            this.botaoPasta.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.botaoPasta.TabIndex = 18;
            this.botaoPasta.TabStop = false;
            this.toolTip.SetToolTip(this.botaoPasta, "Importar certificado");
            this.botaoPasta.Click += new System.EventHandler(this.botaoPasta_Click);
            // 
            // labelCertificado
            // 
            this.labelCertificado.Location = new System.Drawing.Point(11, 175);
            this.labelCertificado.Name = "labelCertificado";
            this.labelCertificado.Size = new System.Drawing.Size(94, 23);
            this.labelCertificado.TabIndex = 17;
            this.labelCertificado.Text = "Certificado";
            this.labelCertificado.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.labelCertificado, "Alguns bancos podem utilizar certificado P12 para segurança das transações.");
            // 
            // labelUrlPix
            // 
            this.labelUrlPix.Location = new System.Drawing.Point(11, 51);
            this.labelUrlPix.Name = "labelUrlPix";
            this.labelUrlPix.Size = new System.Drawing.Size(94, 23);
            this.labelUrlPix.TabIndex = 4;
            this.labelUrlPix.Text = "Url (Pix)";
            this.labelUrlPix.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textoUrlPix
            // 
            this.textoUrlPix.DataField = null;
            this.textoUrlPix.Location = new System.Drawing.Point(107, 52);
            this.textoUrlPix.MaxLength = 1200;
            this.textoUrlPix.Name = "textoUrlPix";
            this.textoUrlPix.Size = new System.Drawing.Size(304, 20);
            this.textoUrlPix.TabIndex = 1;
            this.textoUrlPix.Validated += new System.EventHandler(this.textoUrlPix_Validated);
            // 
            // comboCertificado
            // 
            this.comboCertificado.DataField = null;
            this.comboCertificado.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCertificado.FormattingEnabled = true;
            this.comboCertificado.Location = new System.Drawing.Point(107, 176);
            this.comboCertificado.Name = "comboCertificado";
            this.comboCertificado.Size = new System.Drawing.Size(276, 21);
            this.comboCertificado.TabIndex = 16;
            // 
            // PixBancoItauConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.comboCertificado);
            this.Controls.Add(this.botaoPasta);
            this.Controls.Add(this.botaoGerarCertificado);
            this.Controls.Add(this.labelCertificado);
            this.Controls.Add(this.botaoTestar);
            this.Controls.Add(this.textoUrlPix);
            this.Controls.Add(this.textoUrlToken);
            this.Controls.Add(this.textoChave);
            this.Controls.Add(this.labelChave);
            this.Controls.Add(this.textoClientSecret);
            this.Controls.Add(this.labelClientSecret);
            this.Controls.Add(this.labelUrlPix);
            this.Controls.Add(this.textoClientID);
            this.Controls.Add(this.labelUrlToken);
            this.Controls.Add(this.labelClientID);
            this.Name = "PixBancoItauConfig";
            this.Size = new System.Drawing.Size(545, 236);
            ((System.ComponentModel.ISupportInitialize)(this.botaoTestar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoGerarCertificado)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoPasta)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Garlavel.Controls.LabelEdit labelClientID;
        private Garlavel.Controls.TextoEdit textoClientID;
        private Garlavel.Controls.TextoEdit textoClientSecret;
        private Garlavel.Controls.LabelEdit labelClientSecret;
        private Garlavel.Controls.LabelEdit labelChave;
        private Garlavel.Controls.TextoEdit textoChave;
        private Garlavel.Controls.TextoEdit textoUrlToken;
        private Garlavel.Controls.LabelEdit labelUrlToken;
        private AxXtremeSuiteControls.AxPushButton botaoTestar;
        private AxXtremeSuiteControls.AxPushButton botaoGerarCertificado;
        private System.Windows.Forms.ToolTip toolTip;
        private Garlavel.Controls.LabelEdit labelUrlPix;
        private Garlavel.Controls.TextoEdit textoUrlPix;
        private Garlavel.Controls.ComboEdit comboCertificado;
        private System.Windows.Forms.PictureBox botaoPasta;
        private Garlavel.Controls.LabelEdit labelCertificado;
    }
}
