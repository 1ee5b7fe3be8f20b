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
            this.labelEdit4 = new Garlavel.Controls.LabelEdit();
            this.textoChave = new Garlavel.Controls.TextoEdit();
            this.textoUrlToken = new Garlavel.Controls.TextoEdit();
            this.labelUrlPix = new Garlavel.Controls.LabelEdit();
            this.botaoTestar = new AxXtremeSuiteControls.AxPushButton();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.labelEdit1 = new Garlavel.Controls.LabelEdit();
            this.textoDevAppKey = new Garlavel.Controls.TextoEdit();
            this.labelEdit2 = new Garlavel.Controls.LabelEdit();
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
            // labelEdit4
            // 
            this.labelEdit4.Location = new System.Drawing.Point(11, 1);
            this.labelEdit4.Name = "labelEdit4";
            this.labelEdit4.Size = new System.Drawing.Size(94, 23);
            this.labelEdit4.TabIndex = 15;
            this.labelEdit4.Text = "Chave";
            this.labelEdit4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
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
            // labelUrlPix
            // 
            this.labelUrlPix.Location = new System.Drawing.Point(11, 26);
            this.labelUrlPix.Name = "labelUrlPix";
            this.labelUrlPix.Size = new System.Drawing.Size(94, 23);
            this.labelUrlPix.TabIndex = 4;
            this.labelUrlPix.Text = "Url (Token)";
            this.labelUrlPix.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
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
            // labelEdit1
            // 
            this.labelEdit1.Location = new System.Drawing.Point(11, 75);
            this.labelEdit1.Name = "labelEdit1";
            this.labelEdit1.Size = new System.Drawing.Size(94, 25);
            this.labelEdit1.TabIndex = 4;
            this.labelEdit1.Text = "Application Key";
            this.labelEdit1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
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
            // labelEdit2
            // 
            this.labelEdit2.Location = new System.Drawing.Point(11, 51);
            this.labelEdit2.Name = "labelEdit2";
            this.labelEdit2.Size = new System.Drawing.Size(94, 23);
            this.labelEdit2.TabIndex = 4;
            this.labelEdit2.Text = "Url (Pix)";
            this.labelEdit2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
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
            this.Controls.Add(this.labelEdit4);
            this.Controls.Add(this.textoClientSecret);
            this.Controls.Add(this.labelClientSecret);
            this.Controls.Add(this.labelEdit1);
            this.Controls.Add(this.labelEdit2);
            this.Controls.Add(this.textoClientID);
            this.Controls.Add(this.labelUrlPix);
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
        private Controls.LabelEdit labelEdit4;
        private Controls.TextoEdit textoChave;
        private Controls.TextoEdit textoUrlToken;
        private Controls.LabelEdit labelUrlPix;
        private AxXtremeSuiteControls.AxPushButton botaoTestar;
        private System.Windows.Forms.ToolTip toolTip;
        private Controls.LabelEdit labelEdit1;
        private Controls.TextoEdit textoDevAppKey;
        private Controls.LabelEdit labelEdit2;
        private Controls.TextoEdit textoUrlPix;
    }
}
