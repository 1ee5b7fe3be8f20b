/*
 * Edits the connection settings of a PixBancoBB provider. The base class calls OnValoresPadrao,
 * OnLimpar, OnCarregar, OnCritica and OnGravou, which move values between the six text boxes and
 * the object in PSP. An EditorUtil watches the controls and sets Config.Alterado when the user
 * edits. It is suspended while fields are filled in code, so loading or clearing does not count as
 * a change. OnCritica is the only place that writes back to PSP; the test button works on a
 * separate object built from the boxes.
 */
using System;
using System.Windows.Forms;

namespace Garlavel
{
    public partial class PixBancoBBConfig : ConfigEditor
    {
        public PixBancoBBConfig()
        {
            InitializeComponent();

            // EditorUtil is built over this control's Controls collection, so it sees every text
            // box the designer added; its Alterou event marks the shared Config as changed.
            fEditor = new EditorUtil(Controls, false);
            fEditor.Alterou += new EventHandler(fEditor_Alterou);
        }

        private EditorUtil fEditor;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Program.BasePath is set here only while it is still empty, taking the folder of the
            // database file named by DbSql for this Config.
            if (Program.BasePath == "")
            {
                Program.BasePath = System.IO.Path.GetDirectoryName(new DbSql(Config).DbArquivo);
            }
        }

        private void fEditor_Alterou(object sender, EventArgs e)
        {
            Config.Alterado = true;
        }

        protected override void OnValoresPadrao()
        {
            // Defaults depend on the stored PSP values, not on the boxes: a URL already saved is
            // left as it is, and nothing happens when PSP is not a PixBancoBB.
            PixBancoBB psp = this.PSP as PixBancoBB;
            if (psp != null)
            {
                if (string.IsNullOrEmpty(psp.UrlToken))
                {
                    textoUrlToken.Text = "https://oauth.bb.com.br";
                }

                if (string.IsNullOrEmpty(psp.UrlPix))
                {
                    textoUrlPix.Text = "https://api.bb.com.br";
                }
            }
        }

        protected override void OnLimpar()
        {
            // Suspending the watcher keeps these resets from raising Alterou; Reset afterwards
            // takes the empty state as the new baseline.
            fEditor.Suspenso = true;

            textoChave.ResetText();
            textoUrlToken.ResetText();
            textoUrlPix.ResetText();
            textoDevAppKey.ResetText();
            textoClientID.ResetText();
            textoClientSecret.ResetText();

            fEditor.Suspenso = false;
            fEditor.Reset();
        }

        protected override void OnCarregar()
        {
            // PSP must be a PixBancoBB here, since the cast result is dereferenced directly.
            PixBancoBB psp = this.PSP as PixBancoBB;

            fEditor.Suspenso = true;

            textoUrlToken.Text = psp.UrlToken;
            textoUrlPix.Text = psp.UrlPix;
            textoChave.Text = psp.Chave;
            textoDevAppKey.Text = psp.developer_application_key;
            textoClientID.Text = psp.ClientID;
            textoClientSecret.Text = psp.ClientSecret;

            fEditor.Suspenso = false;
            fEditor.Reset();
        }

        protected override void OnGravou()
        {
            fEditor.Reset();
        }

        protected override bool OnCritica()
        {
            Control control = null;

            string msgErr = null;
            if (msgErr == null && string.IsNullOrEmpty(textoChave.Text.Trim()))
            {
                msgErr = "O campo " + labelChave.Text + " não pode estar vazio!";
                control = textoChave;
            }

            if (textoUrlToken.Enabled && (msgErr == null) && string.IsNullOrEmpty(textoUrlToken.Text.Trim()))
            {
                msgErr = "O campo Url Token não pode estar vazio!";
                control = textoUrlToken;
            }

            if (textoUrlPix.Enabled && (msgErr == null) && string.IsNullOrEmpty(textoUrlPix.Text.Trim()))
            {
                msgErr = "O campo Url Pix não pode estar vazio!";
                control = textoUrlPix;
            }

            if (textoDevAppKey.Enabled && (msgErr == null) && string.IsNullOrEmpty(textoDevAppKey.Text.Trim()))
            {
                msgErr = "O campo " + labelDevAppKey.Text + " não pode estar vazio!";
                control = textoDevAppKey;
            }

            if (textoClientID.Enabled && (msgErr == null) && string.IsNullOrEmpty(textoClientID.Text.Trim()))
            {
                msgErr = "O campo " + labelClientID.Text + " não pode estar vazio!";
                control = textoClientID;
            }

            if (textoClientSecret.Enabled && (msgErr == null) && string.IsNullOrEmpty(textoClientSecret.Text.Trim()))
            {
                msgErr = "O campo " + labelClientSecret.Text + " não pode estar vazio!";
                control = textoClientSecret;
            }

            if (!string.IsNullOrEmpty(msgErr))
                MessageBox.Show(msgErr, "Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            if (control != null)
                control.Focus();

            if (msgErr == null)
            {
                PixBancoBB psp = this.PSP as PixBancoBB;
                psp.UrlToken = textoUrlToken.Text.TrimEnd('/');
                psp.UrlPix = textoUrlPix.Text.TrimEnd('/');
                psp.developer_application_key = textoDevAppKey.Text;
                psp.Chave = textoChave.Text;
                psp.ClientID = textoClientID.Text;
                psp.ClientSecret = textoClientSecret.Text;
            }
            return msgErr == null;
        }

        /// <summary>
        /// Shared Validated handler of the UrlToken, UrlPix and DevAppKey boxes; whichever one
        /// fires, both URL boxes lose their trailing slashes.
        /// </summary>
        private void textoUrlPix_Validated(object sender, EventArgs e)
        {
            textoUrlToken.Text = textoUrlToken.Text.TrimEnd('/');
            textoUrlPix.Text = textoUrlPix.Text.TrimEnd('/');
        }

        private void botaoTestar_ClickEvent(object sender, EventArgs e)
        {
            // The test runs on a fresh PixBancoBB filled from the current boxes, so unsaved edits
            // can be tried without passing OnCritica or changing PSP.
            PixBancoBB psp = new PixBancoBB();
            psp.UrlToken = textoUrlToken.Text.TrimEnd('/');
            psp.UrlPix = textoUrlPix.Text.TrimEnd('/');
            psp.developer_application_key = textoDevAppKey.Text;
            psp.Chave = textoChave.Text;
            psp.ClientID = textoClientID.Text;
            psp.ClientSecret = textoClientSecret.Text;

            using (FormPixTeste fteste = new FormPixTeste())
            {
                fteste.Testar(psp);
            }
        }
    }
}
