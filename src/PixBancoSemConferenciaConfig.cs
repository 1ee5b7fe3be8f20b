/*
 * A WinForms panel that edits a PixBancoSemConferencia: its Pix key and whether it asks for an
 * NSU. OnCarregar copies the PSP's values into the controls, and OnCritica validates them and
 * writes them back. Any edit the EditorUtil reports marks the configuration as changed.
 */
using System.Windows.Forms;

namespace Garlavel
{
    public class PixBancoSemConferenciaConfig : ConfigEditor
    {
        private EditorUtil fEditor;

        private System.ComponentModel.IContainer components;
        private ToolTip toolTip;
        private CheckBox checkSolicitaNSU;
        private Garlavel.Controls.TextoEdit textoChave;
        private Garlavel.Controls.LabelEdit labelChave;

        public PixBancoSemConferenciaConfig()
        {
            this.InitializeComponent();
            //
            fEditor = new EditorUtil(this.Controls, false);
            fEditor.Alterou += this.fEditor_Alterou;
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
        }
        void fEditor_Alterou(object sender, System.EventArgs e)
        {
            Config.Alterado = true;
        }
        protected override void OnLimpar()
        {
            // Control writes are wrapped in Suspenso and followed by Reset, the same order
            // OnCarregar and OnGravou rely on.
            fEditor.Suspenso = true;
            //
            checkSolicitaNSU.Checked = false;
            textoChave.ResetText();
            //
            fEditor.Suspenso = false;
            //
            fEditor.Reset();
        }
        protected override void OnCarregar()
        {
            // The "as" cast yields null when PSP is another type, and the next reads then throw.
            var psp = this.PSP as PixBancoSemConferencia;
            //
            fEditor.Suspenso = true;
            //
            checkSolicitaNSU.Checked = psp.PedeNSU;
            textoChave.Text = psp.Chave;
            //
            fEditor.Suspenso = false;
            //
            fEditor.Reset();
        }
        protected override void OnGravou()
        {
            fEditor.Reset();
        }
        /// <summary>
        /// PedeNSU is saved even when validation fails. The key must be non-blank after trimming,
        /// but it is stored as typed, without trimming. Returns true only when no message was set.
        /// </summary>
        protected override bool OnCritica()
        {
            var psp = this.PSP as PixBancoSemConferencia;
            psp.PedeNSU = checkSolicitaNSU.Checked;
            string msg = null;
            //
            if (msg == null && string.IsNullOrEmpty(textoChave.Text.Trim()))
            {
                msg = "Chave não informada.";
            }
            //
            if (msg == null)
            {
                psp.Chave = textoChave.Text;
            }
            //
            return msg == null;
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new ToolTip(this.components);
            this.checkSolicitaNSU = new System.Windows.Forms.CheckBox();
            this.textoChave = new Garlavel.Controls.TextoEdit();
            this.labelChave = new Garlavel.Controls.LabelEdit();
            this.SuspendLayout();
            // 
            // checkSolicitaNSU
            // 
            this.checkSolicitaNSU.AutoSize = true;
            this.checkSolicitaNSU.BackColor = System.Drawing.Color.Transparent;
            this.checkSolicitaNSU.Location = new System.Drawing.Point(107, 27);
            this.checkSolicitaNSU.Name = "checkSolicitaNSU";
            this.checkSolicitaNSU.Size = new System.Drawing.Size(86, 17);
            this.checkSolicitaNSU.TabIndex = 1;
            this.checkSolicitaNSU.Text = "Solicita NSU";
            this.checkSolicitaNSU.UseVisualStyleBackColor = false;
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
            // labelChave
            // 
            this.labelChave.Location = new System.Drawing.Point(11, 1);
            this.labelChave.Name = "labelChave";
            this.labelChave.Size = new System.Drawing.Size(94, 23);
            this.labelChave.TabIndex = 18;
            this.labelChave.Text = "Chave";
            this.labelChave.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // PixBancoSemConferenciaConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textoChave);
            this.Controls.Add(this.labelChave);
            this.Controls.Add(this.checkSolicitaNSU);
            this.Name = "PixBancoSemConferenciaConfig";
            this.Size = new System.Drawing.Size(433, 140);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
