/*
 * Tests the Itau client certificate flow three ways, all against the local Itau address that
 * PixServidor serves. The first calls PixBancoItau.GerarCertificado directly with a CSR made by
 * openssl. The second clicks the PixBancoItauConfig editor's button, which opens
 * PixBancoItauCertificado. The third gives that window a wrong token. Gerar fills the window and
 * clicks its button while Janelas answers any dialog opened on this thread, so PerformClick
 * returns. The two success paths end by calling Inicializar with the secret they got back, to show
 * the server now accepts the new client.
 */
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Xunit;

namespace Garlavel.Tests
{
    /// <summary>
    /// The Itau client certificate: the provider's request, the window that makes the .pfx and the
    /// editor's button that opens it, against the stand-in's temporary token.
    /// </summary>
    public class CertificadoTests
    {
        /// <summary>
        /// The combo check and the file check both expect the .pfx to be named after the client id.
        /// </summary>
        private static readonly string Pfx = PixServidor.IdNovo + ".pfx";

        private static PixBancoItau Itau(string secret, string certificado = "")
        {
            return new PixBancoItau { UrlToken = PixServidor.Url("itau"), UrlPix = PixServidor.Url("itau"), ClientID = PixServidor.IdNovo, ClientSecret = secret, Certificado = certificado };
        }

        private static void Gerar(Form janela, string token)
        {
            janela.Controls["textoClientId"].Text = PixServidor.IdNovo;
            janela.Controls["textoTokenTemporario"].Text = token;
            ((Button)janela.Controls["Botao_Gerar"]).PerformClick();
        }

        [Fact]
        public void GerarCertificadoPreencheSecretECertificado()
        {
            Ambiente.Host();
            // Without -x509, openssl req writes the CSR as PEM to stdout. -nodes leaves the
            // private key in the temp file unencrypted.
            var openssl = Process.Start(new ProcessStartInfo("openssl", $"req -new -subj /CN={PixServidor.IdNovo} -nodes -newkey rsa:2048 -keyout \"{Path.GetTempFileName()}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string csr = openssl.StandardOutput.ReadToEnd();

            var result = Itau("").GerarCertificado(PixServidor.TokenTemporario, csr);

            Assert.True(result.Sucesso, result.Mensagem);
            Assert.StartsWith("-----BEGIN CERTIFICATE-----", result.Dados.Certificado);
            // The certificate text keeps its final line break.
            Assert.EndsWith("-----END CERTIFICATE-----\n", result.Dados.Certificado);
            var token = Itau(result.Dados.ClientSecret).Inicializar();
            Assert.True(token.Sucesso, token.Mensagem);
        }

        [Fact]
        public void BotaoDoEditorGeraPfxEMostraSecret()
        {
            // Removing the file first means the combo entry and the key check below can only pass
            // on a .pfx written by this run.
            File.Delete(Path.Combine(Ambiente.Pasta, "Certificados", Pfx));
            var editor = new PixBancoItauConfig { Config = Ambiente.Config(), PSP = new PixBancoItau() };
            string secret = null;
            using (var form = new Form())
            using (var janelas = new Janelas(w =>
            {
                // Janelas calls this once for each newly visible form, so only the certificate
                // window is acted on.
                if (w is PixBancoItauCertificado)
                {
                    Gerar(w, PixServidor.TokenTemporario);
                    // The secret is read before Close, which ends the window's modal loop and lets
                    // the editor's PerformClick return.
                    secret = w.Controls["textoClientSecret"].Text;
                    w.Close();
                }
            }))
            {
                form.Controls.Add(editor);
                form.Show();
                editor.Limpar();
                editor.Controls["textoUrlToken"].Text = PixServidor.Url("itau");

                ((Button)editor.Controls["botaoGerarCertificado"]).PerformClick();

                // No message box appeared anywhere in the flow, so no step reported an error.
                Assert.Empty(janelas.Mensagens);
                Assert.True(((ComboBox)editor.Controls["comboCertificado"]).FindStringExact(Pfx) >= 0);
            }
            // The .pfx opens with an empty password.
            Assert.True(new X509Certificate2(Path.Combine(Ambiente.Pasta, "Certificados", Pfx), "").HasPrivateKey);
            // The provider reads the .pfx itself (ClientCertificates) and takes the secret shown.
            var token = Itau(secret, Pfx).Inicializar();
            Assert.True(token.Sucesso, token.Mensagem);
        }

        [Fact]
        public void TokenErradoMostraErroDoBanco()
        {
            using (var janelas = new Janelas())
            using (var janela = new PixBancoItauCertificado { Config = Ambiente.Config(), PixBancoItau = Itau("") })
            {
                janela.Show();
                Gerar(janela, "token-errado");

                // A wrong token gives exactly one message box, carrying the bank's error text, and
                // leaves the secret box empty.
                Assert.Contains("Token temporário inválido", Assert.Single(janelas.Mensagens));
                Assert.Equal("", janela.Controls["textoClientSecret"].Text);
            }
        }
    }
}
