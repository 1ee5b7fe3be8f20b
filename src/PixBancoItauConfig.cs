/*
 * Edits the settings of a PixBancoItau provider inside a ConfigEditor panel: OnLimpar clears the
 * fields, OnCarregar copies the provider's values into the controls, and OnCritica validates them
 * and writes them back only when every check passes. Certificate files (.p12 or .pfx) live in a
 * Certificados folder beside the database file; carregarCertificados rebuilds the combo's list
 * from that folder, and the import and generate buttons refresh it afterwards. fEditor reports
 * user edits by setting Config.Alterado, and it is suspended while the code fills the fields. The
 * test and generate buttons build a new PixBancoItau from the current, unsaved field values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Windows.Forms;

using Garlavel.Controls;

namespace Garlavel
{
    public partial class PixBancoItauConfig : ConfigEditor
    {
        /// <summary>
        /// Text of the placeholder row meaning no certificate; it is selected for "none" and saved
        /// to the provider as an empty string.
        /// </summary>
        private const string NENHUM = "(Nenhum)";

        private EditorUtil fEditor;
        /// <summary>
        /// Backing table for the combo, created once; later calls swap only the file rows, so the
        /// placeholder row with an empty Caminho stays first.
        /// </summary>
        private DataTable TableCertificados;
        /// <summary>
        /// Certificate folder path, computed on the first GetCaminho call and then reused.
        /// </summary>
        private string fCaminho;

        public PixBancoItauConfig()
        {
            InitializeComponent();

            fEditor = new EditorUtil(Controls, false);
            // Any edit reported by fEditor marks the shared Config as altered.
            fEditor.Alterou += fEditor_Alterou;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // An existing BasePath is kept; only an empty one is set to the database file's
            // directory.
            if (Program.BasePath == "")
            {
                Program.BasePath = Path.GetDirectoryName(new DbSql(Config).DbArquivo);
            }
        }

        private void fEditor_Alterou(object sender, EventArgs e)
        {
            this.Config.Alterado = true;
        }

        /// <summary>
        /// Default endpoints are written only where the provider has no URL yet; fields for URLs it
        /// already has are left alone.
        /// </summary>
        protected override void OnValoresPadrao()
        {
            var psp = this.PSP as PixBancoItau;

            if (psp != null)
            {
                if (string.IsNullOrEmpty(psp.UrlToken)) textoUrlToken.Text = "https://sts.itau.com.br";
                if (string.IsNullOrEmpty(psp.UrlPix)) textoUrlPix.Text = "https://api.itau.com.br";
            }
        }

        private void botaoPasta_Click(object sender, EventArgs e)
        {
            using (var f = new OpenFileDialog())
            {
                f.Title = "Seleciona a certificado.";
                f.Filter = "Certificado digital (*.p12)|*.p12;*.pfx";
                try
                {
                    // A failure to preset the file name from the combo is ignored, so the dialog
                    // still opens.
                    f.FileName = comboCertificado.Text;
                }
                catch (Exception)
                {
                }

                if (f.ShowDialog() == DialogResult.OK)
                {
                    // Only the file name is kept because the combo's value member is Nome.
                    string arq = System.IO.Path.GetFileName(f.FileName);
                    // Overwrites any certificate with the same file name in the Certificados
                    // folder, unless it is the one chosen; the combo then selects it by that name.
                    try
                    {
                        string destino = System.IO.Path.Combine(GetCaminho(), arq);
                        // The copy is skipped when the chosen file already is the destination
                        // (paths compared ignoring case), since copying a file onto itself would
                        // throw.
                        if (!string.Equals(System.IO.Path.GetFullPath(f.FileName), System.IO.Path.GetFullPath(destino), StringComparison.OrdinalIgnoreCase))
                            System.IO.File.Copy(f.FileName, destino, true);
                        carregarCertificados();
                        comboCertificado.SelectedValue = arq;
                    }
                    catch (Exception ex)
                    {
                        // A failed copy or reload shows the full exception text.
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the certificate list from the folder. For a folder with b.pfx and a.p12 the
        /// rows are ("(Nenhum)", ""), ("a.p12", full path), ("b.pfx", full path): all .p12 files
        /// come before all .pfx files, whatever their names.
        /// </summary>
        private void carregarCertificados()
        {
            if (TableCertificados == null)
            {
                TableCertificados = new DataTable("Certificados");
                TableCertificados.Columns.Add("Nome", typeof(string));
                TableCertificados.Columns.Add("Caminho", typeof(string));
                TableCertificados.Rows.Add(NENHUM, "");

                comboCertificado.DisplayMember = "Nome";
                // Nome is both shown and used as the value, so SelectedValue is the bare file
                // name, the same form stored in psp.Certificado.
                comboCertificado.ValueMember = "Nome";
                comboCertificado.DataSource = new DataView(TableCertificados);
            }
            // Removes every file row but keeps the placeholder, whose Caminho is empty.
            var rows = TableCertificados.Select("Caminho <> ''");
            foreach (var r in rows)
            {
                TableCertificados.Rows.Remove(r);
            }

            var dir = GetCaminho();
            try
            {
                // A failure to create the folder is ignored at this point.
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            }
            catch (Exception)
            {
            }
            DirectoryInfo info = new DirectoryInfo(dir);
            var arqs = new List<FileInfo>();
            arqs.AddRange(info.GetFiles("*.p12"));
            arqs.AddRange(info.GetFiles("*.pfx"));
            foreach (FileInfo f in arqs)
            {
                TableCertificados.Rows.Add(f.Name, f.FullName);
            }
        }

        private string GetCaminho()
        {
            // The folder is named Certificados and sits next to the database file of Config.
            if (fCaminho == null) fCaminho = Path.Combine(Path.GetDirectoryName(new DbSql(Config).DbArquivo), "Certificados");
            return fCaminho;
        }

        protected override void OnLimpar()
        {
            // Suspenso stays true during these programmatic changes and fEditor is reset
            // afterwards, the same order OnCarregar uses.
            fEditor.Suspenso = true;

            // The list is reloaded first so the placeholder row exists when it is selected below.
            carregarCertificados();
            textoChave.ResetText();
            textoUrlToken.ResetText();
            textoUrlPix.ResetText();
            textoClientID.ResetText();
            textoClientSecret.ResetText();
            comboCertificado.SelectedValue = NENHUM;

            fEditor.Suspenso = false;
            fEditor.Reset();


        }

        protected override void OnCarregar()
        {
            var psp = PSP as PixBancoItau;

            // Certificates are loaded before SelectedValue is set, so the stored file name can be
            // found in the list.
            carregarCertificados();

            fEditor.Suspenso = true;

            textoUrlToken.Text = psp.UrlToken;
            textoUrlPix.Text = psp.UrlPix;
            textoChave.Text = psp.Chave;
            textoClientID.Text = psp.ClientID;
            textoClientSecret.Text = psp.ClientSecret;
            comboCertificado.SelectedValue = psp.Certificado;

            fEditor.Suspenso = false;
            fEditor.Reset();


        }

        protected override void OnGravou()
        {
            fEditor.Reset();
        }

        /// <summary>
        /// Checks Chave, Url Token, Url Pix, Client ID, Client Secret and then the certificate;
        /// each later check needs erro still null, so only the first failure is reported and
        /// focused. Disabled controls are skipped, except Chave, which is always checked.
        /// </summary>
        protected override bool OnCritica()
        {
            Control controlfocus = null;

            string erro = null;

            if (erro == null && string.IsNullOrEmpty(textoChave.Text.Trim()))
            {
                erro = "Chave não informada.";
                controlfocus = textoChave;
            }

            if (textoUrlToken.Enabled && erro == null && string.IsNullOrEmpty(textoUrlToken.Text.Trim()))
            {
                erro = "Url Token para informada.";
                controlfocus = textoUrlToken;
            }

            if (textoUrlPix.Enabled && erro == null && string.IsNullOrEmpty(textoUrlPix.Text.Trim()))
            {
                erro = "Url Pix para informada.";
                controlfocus = textoUrlPix;
            }

            if (textoClientID.Enabled && erro == null && string.IsNullOrEmpty(textoClientID.Text.Trim()))
            {
                erro = "Client ID não informada.";
                controlfocus = textoClientID;
            }

            if (textoClientSecret.Enabled && erro == null && string.IsNullOrEmpty(textoClientSecret.Text.Trim()))
            {
                erro = "Client Secret não informada.";
                controlfocus = textoClientSecret;
            }

            if (comboCertificado.Enabled && erro == null)
            {
                // The placeholder and empty text both pass; any other name must exist as a file in
                // the certificate folder.
                if (comboCertificado.Text != NENHUM && !string.IsNullOrEmpty(comboCertificado.Text) && !File.Exists( Path.Combine(GetCaminho(), comboCertificado.Text)))
                {
                    erro = string.Format("Caminho para o certificado informado [{0}] é inválido.", comboCertificado.Text);
                    controlfocus = comboCertificado;
                }
            }

            if (!string.IsNullOrEmpty(erro))
            {
                MessageBox.Show(erro, "Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            if (controlfocus != null) controlfocus.Focus();

            var psp = PSP as PixBancoItau;

            if (erro == null)
            {
                psp.UrlToken = textoUrlToken.Text.TrimEnd('/');
                psp.UrlPix = textoUrlPix.Text.TrimEnd('/');
                psp.Chave = textoChave.Text;
                psp.ClientID = textoClientID.Text;
                psp.ClientSecret = textoClientSecret.Text;
                // The placeholder is saved as an empty string.
                psp.Certificado = comboCertificado.Text == NENHUM ? "" : comboCertificado.Text;
            }

            // Returns true when every check passed, the only case in which the panel's values are
            // copied into the provider.
            return erro == null;
        }

        /// <summary>
        /// Attached to the Validated event of both URL boxes, so leaving either one trims both.
        /// </summary>
        private void textoUrlPix_Validated(object sender, EventArgs e)
        {
            textoUrlToken.Text = textoUrlToken.Text.TrimEnd('/');
            textoUrlPix.Text = textoUrlPix.Text.TrimEnd('/');
        }

        private void botaoTestar_ClickEvent(object sender, EventArgs e)
        {
            // The saved provider is not touched; the certificate uses the same
            // placeholder-to-empty mapping as OnCritica.
            var psp = new PixBancoItau();

            psp.UrlToken = textoUrlToken.Text.TrimEnd('/');
            psp.UrlPix = textoUrlPix.Text.TrimEnd('/');
            psp.Chave = textoChave.Text;
            psp.ClientID = textoClientID.Text;
            psp.ClientSecret = textoClientSecret.Text;
            psp.Certificado = comboCertificado.Text == NENHUM ? "" : comboCertificado.Text;

            using (var f = new FormPixTeste())
            {
                f.Testar(psp);
            }
        }

        private void botaoGerarCertificado_ClickEvent(object sender, EventArgs e)
        {
            // Like the test, the window gets a provider built from the unsaved panel values.
            var psp = new PixBancoItau { UrlToken = textoUrlToken.Text.TrimEnd('/'), UrlPix = textoUrlPix.Text.TrimEnd('/'), Chave = textoChave.Text, ClientID = textoClientID.Text, ClientSecret = textoClientSecret.Text };

            // The window receives Config and the provider and is shown with the panel's form as
            // owner.
            using (var f = new PixBancoItauCertificado { Config = Config, PixBancoItau = psp })
            {
                TemaUtil.ShowDialog(f, FindForm());
            }
            // Lists the new .pfx.
            carregarCertificados();
        }
    }
}
