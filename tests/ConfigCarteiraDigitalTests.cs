/*
 * Drives ConfigCarteiraDigital the way its host does. The screen lists providers in comboTipo,
 * puts the chosen provider's ConfigEditor inside itself, and reads and writes the Credenciais
 * column of Tabela_Pgto through Carregar, Gravar and Excluir. Executar takes text commands such as
 * CRITICA:, LIMPAR: and CREDENCIAIS.GET. Linha resets a row before each test, and Tela builds the
 * screen and shows it in a Form. Message boxes and the test or file windows are answered by
 * Janelas, and the editors' buttons call the bank server that PixServidor starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Garlavel.Tests
{
    /// <summary>
    /// The payment settings screen as the host drives it, in a shown window, against the rows
    /// 1000801-1000803 of Tabela_Pgto, and its editors' buttons against the bank stand-in. The
    /// Gerencianet editor, hidden from the list, is tried on its own.
    /// </summary>
    public class ConfigCarteiraDigitalTests
    {
        /// <summary>
        /// The credentials text is the provider class name, then a second field, then Name:=value
        /// pairs split by |. Carregar puts each value in the text box with the same name after
        /// "texto", so textoClientSecret becomes segredo-801.
        /// </summary>
        const string BB = "PixBancoBB|1.00.000|UrlToken:=https://oauth.exemplo|UrlPix:=https://api.exemplo|developer_application_key:=app-801|ClientID:=id-801|ClientSecret:=segredo-801|Chave:=chave-801";

        static void Linha(int codigo, string credenciais)
        {
            // A null argument stores SQL NULL, and any other value is quoted. REPLACE overwrites a
            // row left by an earlier test with the same Codigo.
            Ambiente.Executar($"REPLACE INTO Tabela_Pgto (Codigo, Descricao, Credenciais) VALUES ({codigo}, 'Testes', {(credenciais == null ? "NULL" : "'" + credenciais + "'")})");
        }

        static string Lida(int codigo)
        {
            using (var db = new DbSql(Ambiente.Config()))
                return db.ExecuteScalar("SELECT Credenciais FROM Tabela_Pgto WHERE Codigo = " + codigo).ToString();
        }

        static T Achar<T>(Control pai, string nome) where T : Control
        {
            // Find searches nested controls because the boxes sit inside the editor, which sits
            // inside the screen. Single fails the test on a missing or repeated name.
            return (T)pai.Controls.Find(nome, true).Single();
        }

        static ComboBox Tipo(ConfigCarteiraDigital tela) => Achar<ComboBox>(tela, "comboTipo");

        static ConfigCarteiraDigital Tela(Form form)
        {
            var tela = Ambiente.Controle<ConfigCarteiraDigital>();
            form.Controls.Add(tela);
            form.Show();
            return tela;
        }

        // Picks the provider in the list ("bb", "itau", "sem") and answers its editor.
        static ConfigEditor Selecionar(ConfigCarteiraDigital tela, string banco)
        {
            // Matching is on the lowercased ID containing the fragment, and the fragment must
            // match exactly one provider. Setting SelectedItem is what places that provider's
            // editor in the screen.
            var item = Tipo(tela).Items.Cast<ConfigCarteiraDigital.InfoPSP>().Single(i => i.ID.ToLower().Contains(banco));
            Tipo(tela).SelectedItem = item;
            return item.PSP.Editor;
        }

        static ConfigEditor Editor(Form form, string banco)
        {
            // Gerencianet is not in the list, so its editor is built by hand in a shown form, then
            // cleared and given its defaults.
            if (banco != "gerencianet")
                return Selecionar(Tela(form), banco);
            var editor = new PixBancoGerencianet().Editor;
            editor.Config = Ambiente.Config();
            form.Controls.Add(editor);
            form.Show();
            editor.Limpar();
            editor.ValoresPadrao();
            return editor;
        }

        static void Preencher(ConfigEditor editor, string banco, string segredo = PixServidor.Secret)
        {
            // This looks only at the editor's direct children. A name containing Url gets this
            // bank's server address, textoClientID and textoClientSecret get the id and the given
            // secret, and every other box gets "chave-" plus the bank, e.g. textoChave =
            // "chave-bb".
            foreach (var texto in editor.Controls.OfType<TextBox>())
                texto.Text = texto.Name.Contains("Url") ? PixServidor.Url(banco) : texto.Name == "textoClientID" ? PixServidor.Id : texto.Name == "textoClientSecret" ? segredo : "chave-" + banco;
        }

        [Fact]
        public void ListaOsProvedoresPeloNomeSemOGerencianet()
        {
            // Items are sorted before comparing, so only the names shown and the absence of
            // Gerencianet matter, not their order.
            using (var tela = Ambiente.Controle<ConfigCarteiraDigital>())
                Assert.Equal(new[] { "Pix Banco do Brasil", "Pix Banco Itaú", "Pix Sem conferência" }, Tipo(tela).Items.Cast<object>().Select(i => i.ToString()).OrderBy(n => n));
        }

        [Fact]
        public void CarregarSelecionaOProvedorEMostraOsValoresGravados()
        {
            Linha(1000801, BB);
            using (var form = new Form())
            {
                var tela = Tela(form);
                tela.Carregar("1000801");

                Assert.Equal("Pix Banco do Brasil", Tipo(tela).Text);
                Assert.IsType<PixBancoBBConfig>(tela.Controls.OfType<ConfigEditor>().Single());
                Assert.Equal("https://oauth.exemplo", Achar<TextBox>(tela, "textoUrlToken").Text);
                Assert.Equal("segredo-801", Achar<TextBox>(tela, "textoClientSecret").Text);
            }
        }

        // Threw NullReferenceException: Limpar clears every editor, and the editors had no
        // EditorUtil before being shown.
        [Fact]
        public void LinhaSemCredenciaisDeixaATelaVazia()
        {
            Linha(1000802, null);
            using (var form = new Form())
            {
                var tela = Tela(form);
                tela.Carregar("1000802");

                // A row whose Credenciais is NULL selects no provider and adds no editor.
                Assert.Null(Tipo(tela).SelectedItem);
                Assert.Empty(tela.Controls.OfType<ConfigEditor>());
            }
        }

        [Fact]
        public void EditarMarcaAlteradoECarregarEGravarDesmarcam()
        {
            Linha(1000801, BB);
            using (var form = new Form())
            {
                var tela = Tela(form);
                tela.Carregar("1000801");
                // Alterado is false after a load, true after any text edit, and false again after
                // a reload (which restores chave-801) and after Gravar.
                Assert.False(tela.Config.Alterado);
                var chave = Achar<TextBox>(tela, "textoChave");

                chave.Text = "outra";
                Assert.True(tela.Config.Alterado);
                tela.Carregar("1000801");
                Assert.False(tela.Config.Alterado);
                Assert.Equal("chave-801", chave.Text);
                chave.Text = "outra";
                tela.Gravar("1000801");
                Assert.False(tela.Config.Alterado);
            }
        }

        [Fact]
        public void CriticaApontaOPrimeiroCampoFaltandoERecusa()
        {
            using (var form = new Form())
            using (var janelas = new Janelas())
            {
                var tela = Tela(form);
                // With no type chosen the answer is lowercase "false", unlike the "False" that
                // bool.ToString gives below, so the comparisons are exact strings. Each refused
                // critique adds exactly one message.
                Assert.Equal("false", tela.Executar("CRITICA:"));
                Selecionar(tela, "bb");
                Achar<TextBox>(tela, "textoClientSecret").Text = "s";

                Assert.Equal("False", tela.Executar("CRITICA:"));
                Assert.Equal(new[] { "Nenhum tipo de Carteira Digital informado.", "O campo Chave não pode estar vazio!" }, janelas.Mensagens);
            }
        }

        // Every editor's OnCritica answered true when a check failed: full fields were refused.
        [Theory]
        [InlineData("bb")]
        [InlineData("itau")]
        [InlineData("sem")]
        [InlineData("gerencianet")]
        public void CriticaAceitaCamposCompletosECopiaParaOProvedor(string banco)
        {
            using (var form = new Form())
            using (new Janelas())
            {
                var editor = Editor(form, banco);
                var tela = editor.Parent as ConfigCarteiraDigital;
                // In a plain Form the Gerencianet editor has no screen as parent, so its Critica
                // is called directly. bool.ToString gives the same "True"/"False" text.
                Func<string> critica = () => tela != null ? tela.Executar("CRITICA:") : editor.Critica().ToString();
                Preencher(editor, banco);

                Assert.Equal("True", critica());
                // A passing critique copies the fields into the provider, so its serialised
                // credentials carry the Chave typed by Preencher.
                Assert.Contains("|Chave:=chave-" + banco, PSP.Credenciais(editor.PSP));
                Achar<TextBox>(editor, "textoChave").Text = "";
                Assert.Equal("False", critica());
            }
        }

        [Fact]
        public void GravarEscreveAsCredenciaisQueCarregarLeDeVolta()
        {
            Linha(1000803, null);
            string gravadas;
            using (var form = new Form())
            {
                var tela = Tela(form);
                Preencher(Selecionar(tela, "itau"), "itau");
                Assert.Equal("True", tela.Executar("CRITICA:"));
                tela.Gravar("1000803");
                // The text read back after Gravar must equal both the database column and the text
                // produced after reloading the row.
                gravadas = tela.Executar("CREDENCIAIS.GET");
            }
            Assert.StartsWith("PixBancoItau|", gravadas);
            Assert.Contains("|ClientSecret:=" + PixServidor.Secret, gravadas);
            Assert.Equal(gravadas, Lida(1000803));
            using (var form = new Form())
            {
                var tela = Tela(form);
                tela.Carregar("1000803");

                Assert.Equal("Pix Banco Itaú", Tipo(tela).Text);
                Assert.Equal(PixServidor.Id, Achar<TextBox>(tela, "textoClientID").Text);
                Assert.Equal(gravadas, tela.Executar("CREDENCIAIS.GET"));
            }
        }

        // Gravar marked the screen unchanged even when the UPDATE failed.
        [Fact]
        public void GravarQueFalhaMostraOErroEContinuaAlterado()
        {
            Linha(1000801, BB);
            var host = Ambiente.Host();
            using (var form = new Form())
            using (var janelas = new Janelas())
            {
                var tela = new ConfigCarteiraDigital();
                tela.SetHost(host);
                tela.InitInterface();
                form.Controls.Add(tela);
                form.Show();
                tela.Carregar("1000801");
                Achar<TextBox>(tela, "textoChave").Text = "outra";

                // The host object is kept so its password can be changed after SetHost. The
                // failure shows that Gravar connects with the host's current password.
                host.DbSenha = "errada";
                tela.Gravar("1000801");

                Assert.Contains("Access denied", janelas.Mensagens.Single());
                Assert.True(tela.Config.Alterado);
            }
            // Ambiente.Config builds a fresh host with the right password, and the row still holds
            // the original BB text.
            Assert.Equal(BB, Lida(1000801));
        }

        [Fact]
        public void LimparEExcluirEsvaziamATela()
        {
            Linha(1000801, BB);
            using (var form = new Form())
            {
                var tela = Tela(form);
                // Both ways of emptying get the same checks, and each is preceded by a reload so
                // there is an editor to clear. The editor is captured first so its box can be
                // checked after it leaves the screen.
                foreach (Action esvaziar in new Action[] { () => tela.Executar("LIMPAR:"), () => tela.Excluir("1000801") })
                {
                    tela.Carregar("1000801");
                    var editor = tela.Controls.OfType<ConfigEditor>().Single();
                    esvaziar();

                    Assert.Null(Tipo(tela).SelectedItem);
                    Assert.Empty(tela.Controls.OfType<ConfigEditor>());
                    Assert.Equal("", Achar<TextBox>(editor, "textoClientID").Text);
                    Assert.Equal("", tela.Executar("CREDENCIAIS.GET"));
                }
            }
        }

        /// <summary>
        /// Testar returns the test window's log, or null if FormPixTeste never opened.
        /// </summary>
        static string Testar(ConfigEditor editor, string banco, string segredo)
        {
            Preencher(editor, banco, segredo);
            string texto = null;
            using (new Janelas(w => { if (w is FormPixTeste) { texto = Achar<TextBox>(w, "textLog").Text; w.Close(); } }))
                Achar<Button>(editor, "botaoTestar").PerformClick();
            return texto;
        }

        [Theory]
        [InlineData("bb")]
        [InlineData("itau")]
        [InlineData("gerencianet")]
        public void BotaoTestarMostraSucessoOuOErroDoBanco(string banco)
        {
            using (var form = new Form())
            {
                var editor = Editor(form, banco);

                // A good secret logs exactly two lines, one for each URL.
                Assert.Equal("Testando Url Token...Sucesso" + Environment.NewLine + "Testando Url Pix...Sucesso", Testar(editor, banco, PixServidor.Secret));
                string erro = Testar(editor, banco, "errado");
                // With a wrong secret the token step fails first, and the log carries the bank's
                // message.
                Assert.StartsWith("Testando Url Token...Erro: ", erro);
                Assert.Contains("Client ID ou Client Secret inválido", erro);
            }
        }

        // The mono file dialog is a form: the chosen path goes in its file name box, then Open.
        [Theory]
        [InlineData("itau")]
        [InlineData("gerencianet")]
        public void BotaoPastaCopiaOCertificadoEscolhidoESeleciona(string banco)
        {
            // The file holds the bank name, so reading the copy proves which file landed in
            // Certificados.
            string nome = "escolhido-" + banco + ".p12", origem = Path.Combine(Path.GetTempPath(), nome), copia = Path.Combine(Ambiente.Pasta, "Certificados", nome);
            File.WriteAllText(origem, banco);
            File.Delete(copia);
            using (var form = new Form())
            {
                var editor = Editor(form, banco);
                // Then the copy itself is chosen, from the Certificados folder.
                foreach (string escolhido in new[] { origem, copia })
                {
                    // PictureBox has no PerformClick, so its protected OnClick is invoked by
                    // reflection while Janelas answers the file dialog.
                    using (new Janelas(w =>
                    {
                        // The test's own form is also visible and new to Janelas, so it is
                        // skipped.
                        if (w == form) return;
                        w.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = escolhido;
                        ((Button)w.AcceptButton).PerformClick();
                    }))
                        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Achar<PictureBox>(editor, "botaoPasta"), new object[] { EventArgs.Empty });

                    // After either pass, the copy holds the source's content and the combo shows
                    // the file's bare name.
                    Assert.Equal(banco, File.ReadAllText(copia));
                    Assert.Equal(nome, Achar<ComboBox>(editor, "comboCertificado").Text);
                }
            }
            // Both files are removed so later runs start without them.
            File.Delete(copia);
            File.Delete(origem);
        }
    }
}
