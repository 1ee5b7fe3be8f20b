/*
 * Edits one Pix provider's settings: URL, key, client ID, client secret and a .p12 certificate
 * picked from a "Certificados" folder beside the database file. OnLimpar and OnCarregar fill the
 * fields while change tracking is suspended, so loading does not mark the configuration as
 * changed. OnCritica checks the fields, and only when all pass does it copy them into the PSP
 * being edited. The test button copies the current unsaved fields into a separate provider
 * instance and hands it to a test form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Garlavel
{
    public class PixBancoGerencianetConfig : ConfigEditor
    {
        /// <summary>
        /// Placeholder row shown when no certificate is chosen; it is stored with an empty Caminho
        /// and saved as an empty string.
        /// </summary>
        const string NENHUM = "(Nenhum)";
        private EditorUtil fEditor;
        /// <summary>
        /// Built and bound to the combo once, then refilled on each load.
        /// </summary>
        private System.Data.DataTable TableCertificados = null;
        /// <summary>
        /// Certificate folder path, computed on first use by GetCaminho.
        /// </summary>
        private string fCaminho = null;

        private System.ComponentModel.IContainer components = null;
        private Garlavel.Controls.LabelEdit labelClientID;
        private Garlavel.Controls.TextoEdit textoClientID;
        private Garlavel.Controls.TextoEdit textoClientSecret;
        private Garlavel.Controls.LabelEdit labelClientSecret;
        private Garlavel.Controls.LabelEdit labelCertificado;
        private System.Windows.Forms.PictureBox botaoPasta;
        private Garlavel.Controls.LabelEdit labelChave;
        private Garlavel.Controls.TextoEdit textoChave;
        private Garlavel.Controls.TextoEdit textoUrl;
        private Garlavel.Controls.LabelEdit labelUrlPix;
        private AxXtremeSuiteControls.AxPushButton botaoTestar;
        private Garlavel.Controls.ComboEdit comboCertificado;
        private System.Windows.Forms.ToolTip toolTip;

        public PixBancoGerencianetConfig()
        {
            InitializeComponent();
            fEditor = new EditorUtil(Controls, false);
            // Any edit the tracker reports marks the host configuration as changed.
            fEditor.Alterou += fEditor_Alterou;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Fills the shared base path from the database file's folder only when it is still
            // empty.
            if (Program.BasePath == "")
            {
                Program.BasePath = Path.GetDirectoryName(new DbSql(Config).DbArquivo);
            }
        }

        void fEditor_Alterou(object sender, EventArgs e)
        {
            Config.Alterado = true;
        }

        /// <summary>
        /// Clique no botao pasta, exibe um dialogo de abrir arquivo.
        /// </summary>
        private void botaoPasta_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog f = new OpenFileDialog())
            {
                f.Title = "Seleciona a certificado.";
                f.Filter = "Certificado digital (*.p12)|*.p12";

                try
                {
                    // Preselects the current certificate name; a failure here is ignored so the
                    // dialog still opens.
                    f.FileName = comboCertificado.Text;
                }
                catch (Exception) { }

                if (f.ShowDialog() == DialogResult.OK)
                {
                    string arq = Path.GetFileName(f.FileName);

                    try
                    {
                        string destino = Path.Combine(GetCaminho(), arq);
                        // Copies only when the chosen file is not already the destination;
                        // File.Copy onto the same path throws. An existing file with that name is
                        // overwritten.
                        if (!string.Equals(Path.GetFullPath(f.FileName), Path.GetFullPath(destino), StringComparison.OrdinalIgnoreCase))
                            File.Copy(f.FileName, destino, true);
                        carregarCertificados();
                        // The list is reloaded first so the new file exists in it, and selection
                        // is by file name because ValueMember is Nome.
                        comboCertificado.SelectedValue = arq;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

        protected override void OnValoresPadrao()
        {
            PixBancoGerencianet psp = PSP as PixBancoGerencianet;

            if (psp != null)
            {
                // A default URL is filled in only when the provider has none.
                if (String.IsNullOrEmpty(psp.Url))
                    textoUrl.Text = "https://api-pix.gerencianet.com.br";
            }
        }

        protected override void OnLimpar()
        {
            // Suspended while fields are reset so these changes do not raise Alterou; Reset
            // afterwards clears the tracked state.
            fEditor.Suspenso = true;

            carregarCertificados();

            textoUrl.ResetText();
            textoChave.ResetText();
            textoClientID.ResetText();
            textoClientSecret.ResetText();
            comboCertificado.SelectedValue = NENHUM;

            fEditor.Suspenso = false;

            fEditor.Reset();
        }

        protected override void OnCarregar()
        {
            PixBancoGerencianet psp = PSP as PixBancoGerencianet;

            fEditor.Suspenso = true;

            carregarCertificados();

            textoUrl.Text = psp.Url;
            textoChave.Text = psp.Chave;
            textoClientID.Text = psp.ClientID;
            textoClientSecret.Text = psp.ClientSecret;
            // Selected by file name, matching the Nome column; the list is reloaded just before so
            // the saved name can be found.
            comboCertificado.SelectedValue = psp.Certificado;

            fEditor.Suspenso = false;

            fEditor.Reset();
        }

        string GetCaminho()
        {
            if (fCaminho == null)
                fCaminho = Path.Combine(Path.GetDirectoryName(new DbSql(Config).DbArquivo), "Certificados");

            return fCaminho;
        }

        void carregarCertificados()
        {
            // The first call creates the table with the placeholder row and binds it. Later calls
            // remove every row with a non-empty Caminho, which keeps only the placeholder, before
            // adding the files again.
            if (TableCertificados == null)
            {
                TableCertificados = new System.Data.DataTable("Certificados");
                TableCertificados.Columns.Add("Nome", typeof(String));
                TableCertificados.Columns.Add("Caminho", typeof(String));
                TableCertificados.Rows.Add(new object[] { NENHUM, "" });

                comboCertificado.DisplayMember = "Nome";
                comboCertificado.ValueMember = "Nome";
                comboCertificado.DataSource = new System.Data.DataView(TableCertificados);
            }
            else
            {
                System.Data.DataRow[] rows = TableCertificados.Select("Caminho <> ''");
                foreach (System.Data.DataRow row in rows)
                    TableCertificados.Rows.Remove(row);
            }

            string caminho = GetCaminho();

            try
            {
                // Creates the folder if missing; a failure to create it is ignored here.
                if (!Directory.Exists(caminho))
                    Directory.CreateDirectory(caminho);
            }
            catch (Exception) { }

            FileInfo[] arqs = new DirectoryInfo(caminho).GetFiles("*.p12");
            foreach (var arq in arqs)
            {
                TableCertificados.Rows.Add(new object[] { arq.Name, arq.FullName });
            }
        }

        protected override void OnGravou()
        {
            fEditor.Reset();
        }

        protected override bool OnCritica()
        {
            Control control = null;
            string mensagem = null;

            // Checks run in a fixed order, and only the first failure is reported and focused;
            // later checks are skipped once mensagem is set.
            if (textoUrl.Enabled && mensagem == null)
            {
                if (String.IsNullOrEmpty(textoUrl.Text.Trim()))
                {
                    mensagem = "Url Pix para informada.";
                    control = textoUrl;
                }
            }

            if (mensagem == null)
            {
                if (String.IsNullOrEmpty(textoChave.Text.Trim()))
                {
                    mensagem = "Chave não informada.";
                    control = textoChave;
                }
            }

            if (textoClientID.Enabled && mensagem == null)
            {
                if (String.IsNullOrEmpty(textoClientID.Text.Trim()))
                {
                    mensagem = "Client ID não informada.";
                    control = textoClientID;
                }
            }

            if (textoClientSecret.Enabled && mensagem == null)
            {
                if (String.IsNullOrEmpty(textoClientSecret.Text.Trim()))
                {
                    mensagem = "Client Secret não informada.";
                    control = textoClientSecret;
                }
            }

            if (comboCertificado.Enabled && mensagem == null)
            {
                // The placeholder or an empty choice passes; any other name must exist as a file
                // in the certificate folder.
                if (comboCertificado.Text != NENHUM && !String.IsNullOrEmpty(comboCertificado.Text))
                {
                    if (!File.Exists(Path.Combine(GetCaminho(), comboCertificado.Text)))
                    {
                        mensagem = String.Format("Caminho para o certificado informado [{0}] é inválido.", comboCertificado.Text);
                        control = comboCertificado;
                    }
                }
            }

            if (!String.IsNullOrEmpty(mensagem))
                MessageBox.Show(mensagem, "Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Information);

            if (control != null)
                control.Focus();

            if (mensagem == null)
            {
                PixBancoGerencianet psp = PSP as PixBancoGerencianet;

                // Trailing slashes are dropped, so a URL ending in "/" is saved without it.
                psp.Url = textoUrl.Text.TrimEnd('/');
                psp.Chave = textoChave.Text;
                psp.ClientID = textoClientID.Text;
                psp.ClientSecret = textoClientSecret.Text;

                // The placeholder is saved as an empty string; other choices are saved as a bare
                // file name resolved against the certificate folder.
                psp.Certificado = (comboCertificado.Text == NENHUM ? "" : comboCertificado.Text);
            }

            return mensagem == null;
        }

        private void textoUrlPix_Validated(object sender, EventArgs e)
        {
            textoUrl.Text = textoUrl.Text.TrimEnd('/');
        }

        private void botaoTestar_ClickEvent(object sender, EventArgs e)
        {
            // Uses a new instance so testing does not change the PSP being edited, and it runs
            // with values that have not passed OnCritica.
            PixBancoGerencianet psp = new PixBancoGerencianet();
            psp.Url = textoUrl.Text.TrimEnd('/');
            psp.Chave = textoChave.Text;
            psp.ClientID = textoClientID.Text;
            psp.ClientSecret = textoClientSecret.Text;
            psp.Certificado = (comboCertificado.Text == NENHUM ? "" : comboCertificado.Text);

            using (FormPixTeste form = new FormPixTeste())
            {
                form.Testar(psp);
            }
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PixBancoGerencianetConfig));
            this.labelClientID = new Garlavel.Controls.LabelEdit();
            this.textoClientID = new Garlavel.Controls.TextoEdit();
            this.textoClientSecret = new Garlavel.Controls.TextoEdit();
            this.labelClientSecret = new Garlavel.Controls.LabelEdit();
            this.labelCertificado = new Garlavel.Controls.LabelEdit();
            this.botaoPasta = new System.Windows.Forms.PictureBox();
            this.labelChave = new Garlavel.Controls.LabelEdit();
            this.textoChave = new Garlavel.Controls.TextoEdit();
            this.textoUrl = new Garlavel.Controls.TextoEdit();
            this.labelUrlPix = new Garlavel.Controls.LabelEdit();
            this.botaoTestar = new AxXtremeSuiteControls.AxPushButton();
            this.comboCertificado = new Garlavel.Controls.ComboEdit();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.botaoPasta)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoTestar)).BeginInit();
            this.SuspendLayout();
            // 
            // labelClientID
            // 
            this.labelClientID.Location = new System.Drawing.Point(11, 53);
            this.labelClientID.Name = "labelClientID";
            this.labelClientID.Size = new System.Drawing.Size(94, 23);
            this.labelClientID.TabIndex = 4;
            this.labelClientID.Text = "Client ID";
            this.labelClientID.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textoClientID
            // 
            this.textoClientID.DataField = null;
            this.textoClientID.Location = new System.Drawing.Point(107, 54);
            this.textoClientID.MaxLength = 70;
            this.textoClientID.Name = "textoClientID";
            this.textoClientID.Size = new System.Drawing.Size(304, 20);
            this.textoClientID.TabIndex = 5;
            // 
            // textoClientSecret
            // 
            this.textoClientSecret.DataField = null;
            this.textoClientSecret.Location = new System.Drawing.Point(107, 78);
            this.textoClientSecret.MaxLength = 70;
            this.textoClientSecret.Name = "textoClientSecret";
            this.textoClientSecret.Size = new System.Drawing.Size(304, 20);
            this.textoClientSecret.TabIndex = 6;
            // 
            // labelClientSecret
            // 
            this.labelClientSecret.Location = new System.Drawing.Point(11, 77);
            this.labelClientSecret.Name = "labelClientSecret";
            this.labelClientSecret.Size = new System.Drawing.Size(94, 23);
            this.labelClientSecret.TabIndex = 6;
            this.labelClientSecret.Text = "Client Secret";
            this.labelClientSecret.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelCertificado
            // 
            this.labelCertificado.Location = new System.Drawing.Point(11, 102);
            this.labelCertificado.Name = "labelCertificado";
            this.labelCertificado.Size = new System.Drawing.Size(94, 23);
            this.labelCertificado.TabIndex = 8;
            this.labelCertificado.Text = "Certificado";
            this.labelCertificado.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.labelCertificado, "Alguns bancos podem utilizar certificado P12 para segurança das transações.");
            // 
            // botaoPasta
            // 
            this.botaoPasta.Image = ((System.Drawing.Image)(resources.GetObject("botaoPasta.Image")));
            this.botaoPasta.Location = new System.Drawing.Point(389, 102);
            this.botaoPasta.Name = "botaoPasta";
            this.botaoPasta.Size = new System.Drawing.Size(22, 21);
            this.botaoPasta.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.botaoPasta.TabIndex = 14;
            this.botaoPasta.TabStop = false;
            this.toolTip.SetToolTip(this.botaoPasta, "Importar certificado");
            this.botaoPasta.Click += new System.EventHandler(this.botaoPasta_Click);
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
            // textoUrl
            // 
            this.textoUrl.DataField = null;
            this.textoUrl.Location = new System.Drawing.Point(107, 27);
            this.textoUrl.MaxLength = 1200;
            this.textoUrl.Name = "textoUrl";
            this.textoUrl.Size = new System.Drawing.Size(304, 20);
            this.textoUrl.TabIndex = 4;
            this.textoUrl.Validated += new System.EventHandler(this.textoUrlPix_Validated);
            // 
            // labelUrlPix
            // 
            this.labelUrlPix.Location = new System.Drawing.Point(11, 26);
            this.labelUrlPix.Name = "labelUrlPix";
            this.labelUrlPix.Size = new System.Drawing.Size(94, 23);
            this.labelUrlPix.TabIndex = 4;
            this.labelUrlPix.Text = "Url";
            this.labelUrlPix.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // botaoTestar
            // 
            this.botaoTestar.Location = new System.Drawing.Point(237, 129);
            this.botaoTestar.Name = "botaoTestar";
            this.botaoTestar.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("botaoTestar.OcxState")));
            this.botaoTestar.Size = new System.Drawing.Size(174, 27);
            this.botaoTestar.TabIndex = 10;
            this.botaoTestar.ClickEvent += new System.EventHandler(this.botaoTestar_ClickEvent);
            // 
            // comboCertificado
            // 
            this.comboCertificado.DataField = null;
            this.comboCertificado.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCertificado.FormattingEnabled = true;
            this.comboCertificado.Location = new System.Drawing.Point(107, 103);
            this.comboCertificado.Name = "comboCertificado";
            this.comboCertificado.Size = new System.Drawing.Size(276, 21);
            this.comboCertificado.TabIndex = 7;
            // 
            // PixBancoGerencianetConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.comboCertificado);
            this.Controls.Add(this.botaoTestar);
            this.Controls.Add(this.textoUrl);
            this.Controls.Add(this.textoChave);
            this.Controls.Add(this.labelChave);
            this.Controls.Add(this.botaoPasta);
            this.Controls.Add(this.labelCertificado);
            this.Controls.Add(this.textoClientSecret);
            this.Controls.Add(this.labelClientSecret);
            this.Controls.Add(this.textoClientID);
            this.Controls.Add(this.labelUrlPix);
            this.Controls.Add(this.labelClientID);
            this.Name = "PixBancoGerencianetConfig";
            this.Size = new System.Drawing.Size(433, 165);
            ((System.ComponentModel.ISupportInitialize)(this.botaoPasta)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.botaoTestar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
