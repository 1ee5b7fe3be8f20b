/*
 * Builds each of the three Pix providers from a credentials string through PSP.Factory and checks
 * them against the payment server that PixServidor drives. It covers initialization, receiving a
 * charge paid during the wait, refunds, wrong secrets, timeouts, validation messages and a
 * credentials round trip. Charges come from an OpCarteiraDigital's Criar, so their txid and BR
 * Code are those the program produces. Each test pays its own amount in cents, so payments left by
 * one test cannot satisfy another's charge.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Garlavel.Tests
{
    /// <summary>
    /// The three bank providers, built from a credentials string as OpCarteiraDigital builds them,
    /// against the bank stand-in. Each amount below is paid at its bank by one test only.
    /// </summary>
    public class ProvedoresTests
    {
        /// <summary>
        /// Credentials are pipe-separated: provider name, version, then key:=value fields. The
        /// first two providers take separate token and Pix URLs and the third a single URL. The
        /// second and third also name a certificate file, and every case ends with client id,
        /// secret and key.
        /// </summary>
        static string Credenciais(string banco, string segredo = PixServidor.Secret)
        {
            string url = PixServidor.Url(banco);
            string cliente = "|ClientID:=" + PixServidor.Id + "|ClientSecret:=" + segredo + "|Chave:=garlavel.testes@exemplo.com.br";
            switch (banco)
            {
                case "bb": return "PixBancoBB|1.00.000|UrlToken:=" + url + "|UrlPix:=" + url + "|developer_application_key:=app-testes" + cliente;
                case "itau": return "PixBancoItau|1.00.000|UrlToken:=" + url + "|UrlPix:=" + url + "|Certificado:=nenhum.pfx" + cliente;
                default: return "PixBancoGerencianet|1.00.000|Url:=" + url + "|Certificado:=nenhum.p12" + cliente;
            }
        }

        static PixBanco Provedor(string banco, string segredo = PixServidor.Secret)
        {
            // Factory reports failure through Sucesso and Mensagem instead of throwing, and the
            // message becomes the assertion text.
            ItemResult<PSP> psp = PSP.Factory(Credenciais(banco, segredo));
            Assert.True(psp.Sucesso, psp.Mensagem);
            // Limits refund waits to 5 seconds for these tests.
            psp.Dados.AguardarSegundosDevolucao = 5;
            return (PixBanco)psp.Dados;
        }

        // The charge the program makes for this amount: its txid and BR Code.
        static PixCobranca Criar(PSP psp, decimal valor)
        {
            // Only Util and Valor are set. The wallet is disposed after building the charge, and
            // the charge's txid and BR Code stay usable.
            using (var carteira = Ambiente.Controle<OpCarteiraDigital>())
            {
                carteira.Util = psp;
                carteira.Valor = valor;
                return carteira.Criar(200);
            }
        }

        static InfoResult Receber(PSP psp, decimal valor, string txid)
        {
            // Passes two empty leading arguments and a fixed description, and takes the key from
            // the provider's own credentials.
            return psp.Receber("", "", psp.Chave, "Testes", valor, txid);
        }

        // Itau's case failed while its query window ended 45 s after it opened (in local time
        // marked as UTC, so hours before the payment). Other charges of the same amount, paid
        // just before and during the wait, are not taken for this one.
        [Theory]
        [InlineData("bb", 3741)]
        [InlineData("itau", 3742)]
        [InlineData("gerencianet", 3743)]
        public void RecebeOPixPagoDuranteAEsperaEODevolve(string banco, int centavos)
        {
            // Cents keep amounts exact: 3741 becomes 37.41.
            decimal valor = centavos / 100m;
            PixBanco psp = Provedor(banco);
            // Inicializar and TestePix must both succeed before any charge is paid.
            InfoResult inicio = psp.Inicializar();
            Assert.True(inicio.Sucesso, inicio.Mensagem);
            InfoResult teste = psp.TestePix();
            Assert.True(teste.Sucesso, teste.Mensagem);

            // An earlier charge of the same amount is paid before the wait begins.
            PixServidor.Pagar(banco, Criar(psp, valor).QrCodeString);
            PixCobranca cobranca = Criar(psp, valor), outra = Criar(psp, valor);
            string e2eId = null;
            // The other charge is paid at about 0.5 s and the expected one about 1 s later, both
            // while Receber waits up to 10 s. Only the second payment's endToEndId is accepted, so
            // the provider must match by txid rather than by amount.
            var pagador = new Thread(() => { Thread.Sleep(500); PixServidor.Pagar(banco, outra.QrCodeString); Thread.Sleep(1000); e2eId = PixServidor.Pagar(banco, cobranca.QrCodeString); });
            pagador.Start();
            psp.AguardarSegundosRecebimento = 10;
            InfoResult recebido;
            using (var janelas = new Janelas())
                recebido = Receber(psp, valor, cobranca.Txid);

            Assert.True(recebido.Sucesso, recebido.Mensagem);
            pagador.Join();
            // Join runs before the comparison so the payer thread has stored e2eId.
            Assert.Equal(e2eId, recebido.Codigo);
            // The full amount is refunded using the id that Receber returned.
            InfoResult devolvido = psp.Devolver(recebido.Codigo, valor);
            Assert.True(devolvido.Sucesso, devolvido.Mensagem);
        }

        // In Acre (UTC-5) a window of local time marked as UTC ended before the payment.
        [Theory]
        [InlineData("bb", 3744)]
        [InlineData("itau", 3745)]
        [InlineData("gerencianet", 3746)]
        public void RecebeNoFusoDoAcre(string banco, int centavos)
        {
            string fuso = Environment.GetEnvironmentVariable("TZ");
            // America/Rio_Branco is UTC-5. ClearCachedData makes TimeZoneInfo.Local pick up the
            // new TZ on its next read, and the cache is cleared again after TZ is restored.
            Environment.SetEnvironmentVariable("TZ", "America/Rio_Branco");
            TimeZoneInfo.ClearCachedData();
            try
            {
                RecebeOPixPagoDuranteAEsperaEODevolve(banco, centavos);
            }
            finally
            {
                // If TZ was unset, fuso is null and SetEnvironmentVariable removes the variable
                // again.
                Environment.SetEnvironmentVariable("TZ", fuso);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Theory]
        [InlineData("bb")]
        [InlineData("itau")]
        [InlineData("gerencianet")]
        public void SegredoErradoDaAMensagemDoServidor(string banco)
        {
            // A wrong secret already fails at Inicializar, and the server's text reaches Mensagem.
            InfoResult inicio = Provedor(banco, "errado").Inicializar();

            Assert.False(inicio.Sucesso);
            Assert.Contains("Client ID ou Client Secret inválido", inicio.Mensagem);
        }

        // Another amount is paid during the wait; the wait ends in the time-limit question
        // (answered No) and message.
        [Theory]
        [InlineData("bb", 4101)]
        [InlineData("itau", 4102)]
        [InlineData("gerencianet", 4103)]
        public void OutroValorPagoNaoERecebidoEAEsperaTerminaNoLimite(string banco, int centavos)
        {
            decimal valor = centavos / 100m;
            PixBanco psp = Provedor(banco);
            Assert.True(psp.Inicializar().Sucesso);
            // The charge paid in the background is one unit above valor, so it must not satisfy
            // the wait for valor.
            string outro = Criar(psp, valor + 1).QrCodeString;
            Task<string> pagamento = Task.Run(() => { Thread.Sleep(500); return PixServidor.Pagar(banco, outro); });
            // The 4-second wait ends well after the 0.5 s payment, and the 4 appears in the
            // expected message.
            psp.AguardarSegundosRecebimento = 4;
            try
            {
                using (var janelas = new Janelas())
                {
                    InfoResult recebido = Receber(psp, valor, Criar(psp, valor).Txid);

                    // The other payment finished before the wait ended, so the failure below does
                    // not come from the payment arriving late.
                    Assert.True(pagamento.IsCompleted);
                    Assert.False(recebido.Sucesso);
                    Assert.Equal("Limite de tempo (4 segundos) atingido para confirmação de Pix.", recebido.Mensagem);
                    // Exactly one time-limit question is expected, after which Receber gives up.
                    Assert.Equal(new[] { "Tempo de espera excedido. Deseja continuar aguardando?" }, janelas.Mensagens);
                }
            }
            finally
            {
                // The flag is static, so it is reset whatever the outcome, keeping this test's
                // answer out of later tests.
                Program.bSair_Timer_Continuar_Aguardando_Nao = false;
            }
        }

        [Theory]
        [InlineData("bb", 4301)]
        [InlineData("itau", 4302)]
        [InlineData("gerencianet", 4303)]
        public void DevolucaoDesconhecidaOuAcimaDoQueRestaFalha(string banco, int centavos)
        {
            decimal valor = centavos / 100m;
            PixBanco psp = Provedor(banco);
            Assert.True(psp.Inicializar().Sucesso);
            string e2eId = PixServidor.Pagar(banco, Criar(psp, valor).QrCodeString);

            // With 43.01 paid, an unknown id fails and 43.02 exceeds the payment. 42.01 then
            // succeeds and leaves 1.00, so 1.01 exceeds what remains.
            Assert.False(psp.Devolver("E18236120202001010000Desconhecid", 1m).Sucesso);
            Assert.False(psp.Devolver(e2eId, valor + 0.01m).Sucesso);
            Assert.True(psp.Devolver(e2eId, valor - 1m).Sucesso);
            Assert.False(psp.Devolver(e2eId, 1.01m).Sucesso);
        }

        [Theory]
        [InlineData("bb", "Client_ID, Client_Secret")]
        [InlineData("itau", "Url (Token), Url (Pix), Client_ID, Client_Secret, Certificado")]
        [InlineData("gerencianet", "Client_ID, Client_Secret, Certificado")]
        public void ValidarApontaCamposFaltandoEValorZero(string banco, string faltam)
        {
            string credenciais = Credenciais(banco);

            // Keeps only name and version, so every field is missing and the message lists them in
            // the provider's order.
            InfoResult semCampos = PSP.Validar(credenciais.Split('|')[0] + "|1.00.000", 10m);
            Assert.False(semCampos.Sucesso);
            Assert.Equal("Dados das credencias não informados (" + faltam + ").", semCampos.Mensagem);
            // Full credentials with a zero value fail on the value alone.
            InfoResult semValor = PSP.Validar(credenciais, 0m);
            Assert.False(semValor.Sucesso);
            Assert.Equal("Não foi informado valor para cobrança.", semValor.Mensagem);
        }

        [Fact]
        public void CredenciaisLidasPelaFactoryDaoOsMesmosValores()
        {
            // The secret holds ":=" twice, so the round trip shows that a value may contain the
            // key/value separator. PedeNSU is set so that it is carried through as well.
            var psp = new PixBancoBB { UrlToken = "https://oauth.bb.com.br", UrlPix = "https://api.bb.com.br/pix/v1", developer_application_key = "app", ClientID = "id", ClientSecret = "se:=gr:=edo", PedeNSU = true, Chave = "chave" };
            string credenciais = PSP.Credenciais(psp);

            ItemResult<PSP> lido = PSP.Factory(credenciais);

            Assert.True(lido.Sucesso, lido.Mensagem);
            Assert.Equal("se:=gr:=edo", ((PixBancoBB)lido.Dados).ClientSecret);
            // Serializing the parsed provider gives back the exact same string.
            Assert.Equal(credenciais, PSP.Credenciais(lido.Dados));
        }
    }
}
