namespace Garlavel
{
    partial class PixBancoBBConfig
    {
        /// <summary> 
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Designer de Componentes

        /// <summary> 
        /// Método necessário para suporte ao Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PixBancoBBConfig));
            this.labelClientID = new Garlavel.Controls.LabelEdit();
            this.textoClientID = new Garlavel.Controls.TextoEdit();
            this.textoClientSecret = new Garlavel.Controls.TextoEdit();
            this.labelClientSecret = new Garlavel.Controls.LabelEdit();
            this.labelChave = new Garlavel.Controls.LabelEdit();
            this.textoChave = new Garlavel.Controls.TextoEdit();
            this.textoUrlToken = new Garlavel.Controls.TextoEdit();
            this.labelUrlToken = new Garlavel.Controls.LabelEdit();
            this.botaoTestar = new AxXtremeSuiteControls.AxPushButton();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.labelDevAppKey = new Garlavel.Controls.LabelEdit();
            this.textoDevAppKey = new Garlavel.Controls.TextoEdit();
            this.labelUrlPix = new Garlavel.Controls.LabelEdit();
            this.textoUrlPix = new Garlavel.Controls.TextoEdit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoTestar)).BeginInit();
            this.SuspendLayout();
            // 
            // labelClientID
            // 
            this.labelClientID.Location = new System.Drawing.Point(11, 103);
            this.labelClientID.Name = "labelClientID";
            this.labelClientID.Size = new System.Drawing.Size(94, 23);
            this.labelClientID.TabIndex = 4;
            this.labelClientID.Text = "Client ID";
            this.labelClientID.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textoClientID
            // 
            this.textoClientID.DataField = null;
            this.textoClientID.Location = new System.Drawing.Point(107, 104);
            this.textoClientID.MaxLength = 250;
            this.textoClientID.Multiline = true;
            this.textoClientID.Name = "textoClientID";
            this.textoClientID.Size = new System.Drawing.Size(304, 43);
            this.textoClientID.TabIndex = 3;
            // 
            // textoClientSecret
            // 
            this.textoClientSecret.DataField = null;
            this.textoClientSecret.Location = new System.Drawing.Point(107, 153);
            this.textoClientSecret.MaxLength = 256;
            this.textoClientSecret.Multiline = true;
            this.textoClientSecret.Name = "textoClientSecret";
            this.textoClientSecret.Size = new System.Drawing.Size(304, 43);
            this.textoClientSecret.TabIndex = 4;
            // 
            // labelClientSecret
            // 
            this.labelClientSecret.Location = new System.Drawing.Point(11, 152);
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
            // labelDevAppKey
            // 
            this.labelDevAppKey.Location = new System.Drawing.Point(11, 75);
            this.labelDevAppKey.Name = "labelDevAppKey";
            this.labelDevAppKey.Size = new System.Drawing.Size(94, 25);
            this.labelDevAppKey.TabIndex = 4;
            this.labelDevAppKey.Text = "Application Key";
            this.labelDevAppKey.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textoDevAppKey
            // 
            this.textoDevAppKey.DataField = null;
            this.textoDevAppKey.Location = new System.Drawing.Point(107, 78);
            this.textoDevAppKey.MaxLength = 120;
            this.textoDevAppKey.Name = "textoDevAppKey";
            this.textoDevAppKey.Size = new System.Drawing.Size(304, 20);
            this.textoDevAppKey.TabIndex = 2;
            this.textoDevAppKey.Validated += new System.EventHandler(this.textoUrlPix_Validated);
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
            // PixBancoBBConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.botaoTestar);
            this.Controls.Add(this.textoDevAppKey);
            this.Controls.Add(this.textoUrlPix);
            this.Controls.Add(this.textoUrlToken);
            this.Controls.Add(this.textoChave);
            this.Controls.Add(this.labelChave);
            this.Controls.Add(this.textoClientSecret);
            this.Controls.Add(this.labelClientSecret);
            this.Controls.Add(this.labelDevAppKey);
            this.Controls.Add(this.labelUrlPix);
            this.Controls.Add(this.textoClientID);
            this.Controls.Add(this.labelUrlToken);
            this.Controls.Add(this.labelClientID);
            this.Name = "PixBancoBBConfig";
            this.Size = new System.Drawing.Size(433, 236);
            ((System.ComponentModel.ISupportInitialize)(this.botaoTestar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Controls.LabelEdit labelClientID;
        private Controls.TextoEdit textoClientID;
        private Controls.TextoEdit textoClientSecret;
        private Controls.LabelEdit labelClientSecret;
        private Controls.LabelEdit labelChave;
        private Controls.TextoEdit textoChave;
        private Controls.TextoEdit textoUrlToken;
        private Controls.LabelEdit labelUrlToken;
        private AxXtremeSuiteControls.AxPushButton botaoTestar;
        private System.Windows.Forms.ToolTip toolTip;
        private Controls.LabelEdit labelDevAppKey;
        private Controls.TextoEdit textoDevAppKey;
        private Controls.LabelEdit labelUrlPix;
        private Controls.TextoEdit textoUrlPix;
    }
}
