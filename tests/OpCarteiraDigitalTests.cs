/*
 * Drives OpCarteiraDigital through its Executar text commands, as a host would. It covers
 * configuration from Tabela_Pgto rows, value assignments and GET reads, and receiving a Pix while
 * a payer thread pays the displayed code. It also covers cancelling, receiving without
 * confirmation, unknown commands and the BR Code that Criar builds. Linha and Configurada prepare
 * the payment-method row and a configured wallet, while Janelas reacts to each window the wallet
 * shows and records its messages. Answers come back as text such as "Sucesso|...", "Erro|..." or
 * "Cancelado|...".
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Garlavel.Tests
{
    /// <summary>
    /// OpCarteiraDigital driven as the host drives it, through Executar, on Tabela_Pgto rows
    /// 1000901-1000906 written here.
    /// </summary>
    public class OpCarteiraDigitalTests
    {
        const string Chave = "garlavel.op@exemplo.com.br";

        /// <summary>
        /// The default cliente appends the client id and secret. Passing an empty string gives
        /// credentials without them, which RECEBER must reject.
        /// </summary>
        static string Bb(string cliente = "|ClientID:=" + PixServidor.Id + "|ClientSecret:=" + PixServidor.Secret)
        {
            string url = PixServidor.Url("bb");
            return "PixBancoBB|1.00.000|UrlToken:=" + url + "|UrlPix:=" + url + "|developer_application_key:=app-testes|Chave:=" + Chave + cliente;
        }

        static void Linha(int codigo, string descricao, string credenciais)
        {
            using (var db = new DbSql(Ambiente.Config()))
            {
                // Deletes first so reruns start from a known row. A null description leaves the
                // code absent, which CONFIGURAR reports as not found.
                db.ExecuteNonQuery("DELETE FROM Tabela_Pgto WHERE Codigo = " + codigo);
                if (descricao != null)
                    db.ExecuteNonQuery(string.Format("INSERT INTO Tabela_Pgto (Codigo, Descricao, Credenciais) VALUES ({0}, {1}, {2})", codigo, db.Con_Texto(descricao), db.Con_Texto(credenciais)));
            }
        }

        static OpCarteiraDigital Configurada(int codigo, string credenciais, string valor)
        {
            Linha(codigo, "Pix " + codigo, credenciais);
            var carteira = Ambiente.Controle<OpCarteiraDigital>();
            // CONFIGURAR must succeed before VALOR is set, and assignments answer with an empty
            // string.
            Assert.Equal("Sucesso", carteira.Executar("CONFIGURAR:" + codigo));
            Assert.Equal("", carteira.Executar("VALOR:=" + valor));
            return carteira;
        }

        static string Zbar(Image imagem)
        {
            // Uses a unique temporary PNG per call, deleted in the finally block even when the
            // decoder fails.
            string arquivo = Path.Combine(Path.GetTempPath(), "garlavel-qr-" + Guid.NewGuid().ToString("N") + ".png");
            imagem.Save(arquivo, ImageFormat.Png);
            try
            {
                // Runs zbarimg with --raw -q so standard output carries only the decoded text,
                // plus a trailing newline that is trimmed below.
                using (var zbar = Process.Start(new ProcessStartInfo("zbarimg", "--raw -q \"" + arquivo + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    // Output is read to the end before WaitForExit, so a full output pipe cannot
                    // block the process while the test waits on it.
                    string texto = zbar.StandardOutput.ReadToEnd();
                    zbar.WaitForExit();
                    return texto.TrimEnd('\n');
                }
            }
            finally
            {
                File.Delete(arquivo);
            }
        }

        [Fact]
        public void Configurar_CarregaCredenciaisENome_OuDaOErro()
        {
            string credenciais = Bb();
            Linha(1000901, "Pix BB testes", credenciais);
            Linha(1000902, "Pix sem credenciais", "");
            Linha(1000903, null, null);
            using (var carteira = Ambiente.Controle<OpCarteiraDigital>())
            {
                Assert.Equal("Sucesso", carteira.Executar("CONFIGURAR:1000901"));
                // A successful CONFIGURAR keeps the row's credentials string unchanged and its
                // description as NomePgto.
                Assert.Equal(credenciais, carteira.Credenciais);
                Assert.Equal("Pix BB testes", carteira.NomePgto);

                // An empty credentials string and a missing row give different errors, and the
                // same wallet keeps answering later commands.
                Assert.Equal("Erro|Não foi possível carregar as credenciais da Forma de Pagamento [Pix sem credenciais].", carteira.Executar("CONFIGURAR:1000902"));
                Assert.Equal("Erro|Não foi possível encontrar a Forma de Pagamento código [1000903]!", carteira.Executar("CONFIGURAR:1000903"));
            }
        }

        [Fact]
        public void Atribuicoes_E_GET_DevolvemOValor()
        {
            using (var carteira = Ambiente.Controle<OpCarteiraDigital>())
            {
                // Assignments use ":=". VALOR takes a point as the decimal mark here, while
                // Valor.GET answers with a comma.
                Assert.Equal("", carteira.Executar("VALOR:=12.50"));
                Assert.Equal("", carteira.Executar("MENSAGEM:=Pedido 12: mesa 3"));
                Assert.Equal("", carteira.Executar("NomePgto:=Caixa 2"));

                Assert.Equal(12.50m, carteira.Valor);
                Assert.Equal("12,50", carteira.Executar("Valor.GET"));
                // A colon inside the assigned text does not cut the value short.
                Assert.Equal("Pedido 12: mesa 3", carteira.Executar("Mensagem.GET"));
                Assert.Equal("Caixa 2", carteira.Executar("NomePgto.GET"));
                // An unknown property read answers with an empty string rather than an error.
                Assert.Equal("", carteira.Executar("Inexistente.GET"));
            }
        }

        [Fact]
        public void Receber_SemCamposOuSemValorDaErro()
        {
            // Both cases reuse code 1000904; Linha deletes and rewrites the row, so the second
            // wallet reads the new credentials.
            using (var semCampos = Configurada(1000904, Bb(""), "10"))
                Assert.Equal("Erro|Dados das credencias não informados (Client_ID, Client_Secret).", semCampos.Executar("RECEBER:"));
            using (var semValor = Configurada(1000904, Bb(), ""))
                Assert.Equal("Erro|Não foi informado valor para cobrança.", semValor.Executar("RECEBER:"));
        }

        // The window shows the QR image of the copy-and-paste text; paying that text during the
        // wait closes it and gives the Pix's endToEndId, which DEVOLVER then refunds.
        [Fact]
        public void Receber_PagoDuranteAEspera_DaOEndToEndId_EDevolverDevolve()
        {
            using (var carteira = Configurada(1000905, Bb(), "47.31"))
            {
                // These are filled inside the window callback, which runs while Executar is still
                // waiting, and are read after RECEBER returns.
                Form janela = null;
                string copiaCola = null, lido = null, e2eId = null, resultado;
                Thread pagador = null;
                using (var janelas = new Janelas(form =>
                {
                    janela = form;
                    // The window must hold exactly one TextBox with the copy-and-paste text and
                    // one PictureBox with its QR image, or Single fails the test.
                    copiaCola = form.Controls.OfType<TextBox>().Single().Text;
                    lido = Zbar(form.Controls.OfType<PictureBox>().Single().Image);
                    // The payer thread pays after 1.5 s, so RECEBER is already waiting when the
                    // payment arrives.
                    pagador = new Thread(() => { Thread.Sleep(1500); e2eId = PixServidor.Pagar("bb", copiaCola); });
                    pagador.Start();
                }))
                {
                    resultado = carteira.Executar("RECEBER:");
                    // A successful receipt shows no message box.
                    Assert.Empty(janelas.Mensagens);
                }

                Assert.IsType<FormPixRecebimento>(janela);
                // The payment closes the window rather than leaving it shown.
                Assert.False(janela.Visible);
                Assert.StartsWith("000201", copiaCola);
                // The decoded QR image must match the text shown beside it character for
                // character.
                Assert.Equal(copiaCola, lido);
                // Join makes sure the payer thread has written e2eId before it is compared.
                pagador.Join();
                Assert.Equal("Sucesso|" + e2eId, resultado);

                // A full refund answers "Sucesso|". Refunding the same id again fails with the
                // refund error, and an unknown id fails too.
                Assert.Equal("Sucesso|", carteira.Executar("DEVOLVER:" + e2eId));
                Assert.StartsWith("Erro|Não foi possível realizar a devolução do PIX: ", carteira.Executar("DEVOLVER:" + e2eId));
                Assert.StartsWith("Erro|", carteira.Executar("DEVOLVER:E18236120202001010000Desconhecid"));
            }
        }

        [Fact]
        public void Receber_BotaoCancelarDaCancelado()
        {
            // The callback clicks the window's single button as soon as it shows, so RECEBER
            // returns cancelled without any payment.
            using (var carteira = Configurada(1000905, Bb(), "47.32"))
            using (new Janelas(form => form.Controls.OfType<Button>().Single().PerformClick()))
                Assert.Equal("Cancelado|Cancelado pelo usuário", carteira.Executar("RECEBER:"));
        }

        [Fact]
        public void Receber_SemConferenciaDaSucessoSemEsperar()
        {
            // This provider has only a key and no bank connection, and RECEBER answers "Sucesso|"
            // with no payment id.
            using (var carteira = Configurada(1000906, "PixBancoSemConferencia|1.00.000|Chave:=" + Chave, "10"))
            using (new Janelas())
            {
                var relogio = Stopwatch.StartNew();
                Assert.Equal("Sucesso|", carteira.Executar("RECEBER:"));
                // The five-second bound shows that RECEBER does not wait for a payment with this
                // provider.
                Assert.True(relogio.Elapsed < TimeSpan.FromSeconds(5));
            }
        }

        [Fact]
        public void ComandoDesconhecidoMostraAMensagem()
        {
            using (var carteira = Ambiente.Controle<OpCarteiraDigital>())
            using (var janelas = new Janelas())
            {
                // An unknown command answers with an empty string and shows the command text in a
                // message box instead.
                Assert.Equal("", carteira.Executar("PAGAR:10"));
                Assert.Equal(new[] { "Comando não implementado, ou definido errado: PAGAR:10" }, janelas.Mensagens);
            }
        }

        // The BR Code carries the key (26), the amount with a point (54) and its CRC (63).
        [Fact]
        public void Criar_BrCodeComChaveValorComPontoECrc()
        {
            using (var carteira = Ambiente.Controle<OpCarteiraDigital>())
            {
                // Criar is called directly with a provider that needs no connection, so no
                // CONFIGURAR is needed.
                carteira.Util = new PixBancoSemConferencia { Chave = Chave };
                // decimal.Parse uses the current culture, so "12,50" gives 12.50 only where the
                // comma is the decimal separator. The BR Code must still carry a point.
                carteira.Valor = decimal.Parse("12,50");
                string codigo = carteira.Criar(200).QrCodeString;

                // Splits the BR Code into fields of a two-digit id, a two-digit length, then that
                // many characters. For "540512.50" the id is 54, the length 5 and the value
                // "12.50", and i moves on by 9. The 99 slots cover ids 00 to 98.
                var campos = Enumerable.Range(0, 99).Select(i => (string)null).ToList();
                for (int i = 0; i < codigo.Length; i += 4 + int.Parse(codigo.Substring(i + 2, 2)))
                    campos[int.Parse(codigo.Substring(i, 2))] = codigo.Substring(i + 4, int.Parse(codigo.Substring(i + 2, 2)));
                // Field 26 nests its own fields: 00 with the 14-character domain and 01 with the
                // key. The key's length is joined unpadded, so this check holds only for keys of
                // 10 to 99 characters, as the one used here is.
                Assert.Equal("0014br.gov.bcb.pix01" + Chave.Length + Chave, campos[26]);
                Assert.Equal("12.50", campos[54]);

                // CRC-16 with polynomial 0x1021 and start value 0xFFFF, most significant bit
                // first, with no final XOR, over UTF-8 bytes. The input stops just before the last
                // four characters, so it includes "6304", the id and length of the CRC field
                // itself.
                ushort crc = 0xFFFF;
                foreach (byte b in Encoding.UTF8.GetBytes(codigo.Substring(0, codigo.Length - 4)))
                {
                    crc ^= (ushort)(b << 8);
                    for (int i = 0; i < 8; i++)
                        crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
                // The CRC is written as four uppercase hexadecimal digits, and it is the last
                // field of the code.
                Assert.EndsWith("6304" + crc.ToString("X4"), codigo);
                Assert.Equal(crc.ToString("X4"), campos[63]);
            }
        }
    }
}
