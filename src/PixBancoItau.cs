/*
 * Talks to a bank's Pix HTTP API, sending a client certificate file named in the credentials on
 * every call except GerarCertificado. Inicializar must run first: it fetches an OAuth access
 * token, and later calls send it as a Bearer header. Receber polls the received-payments list
 * until a payment with the charge's amount and txid appears. Devolver requests a refund and then
 * polls until the refund reports DEVOLVIDO. TestePix makes one listing call to check access. The
 * polling loops pump window messages, raise the waiting events and stop early when Processando is
 * cleared.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using System.Security.Cryptography.X509Certificates;

using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace Garlavel
{
    [DisplayName("Pix Banco Itaú")]
    public class PixBancoItau : PixBanco
    {
        /// <summary>
        /// Set only by Inicializar. Until a token is obtained it stays null, so calls send a Bearer
        /// header with nothing after it.
        /// </summary>
        private string fAccessToken = null;
        /// <summary>
        /// Cache behind ClientCertificates; filled once a certificate file loads.
        /// </summary>
        private X509CertificateCollection fClientCertificates = null;

        [PSPAttribute]
        public string UrlToken { get; set; }

        [PSPAttribute]
        public string UrlPix { get; set; }

        [PSPAttribute]
        public string Certificado { get; set; }

        /// <summary>
        /// A marked bool, so the credential string holds it as "True" or "False", and
        /// Convert.ChangeType reads it back.
        /// </summary>
        [PSPAttribute]
        public bool PedeNSU { get; set; }

        /// <summary>
        /// Exchanges ClientID and ClientSecret for an access token using the client-credentials
        /// grant over a certificate-authenticated connection. Sucesso is false with the server's
        /// body, or the transport error, as the message when no token comes back.
        /// </summary>
        public override InfoResult Inicializar() // TOKEN
        {
            // These two ServicePointManager settings apply to the whole process, so later HTTPS
            // connections are affected too. The callback accepts a server only when the TLS check
            // reported no errors.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificado, cadeia, erros) => erros == System.Net.Security.SslPolicyErrors.None;

            InfoResult result = new InfoResult { Sucesso = true };

            // Trailing slashes are dropped, so UrlToken works with or without one before the path
            // is appended.
            string strUrl = UrlToken.TrimEnd(new char[] { '/' }) + @"/api/oauth/token";

            RestClient client = new RestClient(strUrl);
            client.ClientCertificates = ClientCertificates;
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Host", "sts.itau.com.br");

            request.AddParameter("client_id", ClientID);
            request.AddParameter("client_secret", ClientSecret);
            request.AddParameter("grant_type", "client_credentials");

            try
            {
                IRestResponse response = Execute(client, request);
                // A 200 or a 201 both count. A body without access_token makes ToString throw, and
                // the catch turns that into Sucesso false with the exception message.
                if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    JObject jobject = JObject.Parse(response.Content);
                    fAccessToken = jobject["access_token"].ToString();
                }
                else
                {
                    result.Sucesso = false;

                    // The message falls back to the exception text only when the body is empty.
                    result.Mensagem = response.Content;
                    if (string.IsNullOrEmpty(result.Mensagem) && response.ErrorException != null)
                        result.Mensagem = response.ErrorException.Message;
                }
            }
            catch (Exception ex)
            {
                result.Sucesso = false;
                result.Mensagem = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Makes one payment listing for a 25-minute window, only to show that the token and
        /// certificate are accepted.
        /// </summary>
        public override InfoResult TestePix()
        {
            InfoResult result = new InfoResult { Sucesso = true };

            DateTime dateTime = DateTime.Now;

            string strInicio = dateTime.ToString("yyyy-MM-ddTHH:mm:ss") + "Z";
            string strFinal = dateTime.AddMinutes(25).ToString("yyyy-MM-ddTHH:mm:ss") + "Z";

            string strUrl = UrlPix.TrimEnd(new char[] { '/' }) + @"/pix_recebimentos/v2/pix";

            RestClient client = new RestClient(strUrl);
            client.ClientCertificates = ClientCertificates;

            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddHeader("x-itau-correlationID", Guid.NewGuid().ToString("N")); // Guid por request
            request.AddParameter("inicio", strInicio);
            request.AddParameter("fim", strFinal);

            try
            {
                IRestResponse response = Execute(client, request);

                if (response.StatusCode == System.Net.HttpStatusCode.OK) // 200
                {
                    // A 200 counts only if its body parses as JSON; a parse error goes to the
                    // outer catch and gives Sucesso false.
                    JObject.Parse(response.Content);
                }
                else
                {
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        if (response.Content.Contains("\"erros\""))
                        {
                            result.Sucesso = false;
                            try
                            {
                                JObject jobject = JObject.Parse(response.Content);

                                var erros = (JArray)jobject["erros"];
                                if (erros.Count > 0)
                                {
                                    if (((JObject)erros.First).ContainsKey("mensagem"))
                                    {
                                        result.Mensagem = erros.First["mensagem"].ToString();
                                        // The API answers a window with no payments as an error
                                        // carrying this text. That still proves access works, so
                                        // it is treated as success.
                                        if (result.Mensagem.Contains("Não há informações"))
                                        {
                                            result.Sucesso = true;
                                        }
                                        else
                                        {
                                            result.Sucesso = false;
                                        }
                                    }
                                    else
                                    {
                                        result.Mensagem = response.Content;
                                    }
                                }

                            }
                            catch (Exception)
                            {
                                result.Mensagem = response.Content;
                            }
                        }
                        else
                        {
                            // An error body without an "erros" list fails with no message set.
                            result.Sucesso = false;
                        }
                    }
                    else
                    {
                        result.Sucesso = false;

                        if (response.ErrorException != null)
                            result.Mensagem = response.ErrorException.ToString();
                        else
                            result.Mensagem = "Erro desconhecido.";
                    }
                }
            }
            catch (Exception ex)
            {
                result.Mensagem = ex.ToString();
                result.Sucesso = false;
            }

            return result;
        }

        /// <summary>
        /// Polls until a matching payment is found, the user cancels, or the wait runs out. On a
        /// match it puts the payment's endToEndId in Codigo; otherwise the time-limit message
        /// stays.
        /// </summary>
        public override InfoResult Receber(string nome, string cpf, string chave, string solicitacao, decimal valor, string txid)
        {
            InfoResult result = new InfoResult { Sucesso = false, Mensagem = "Limite de tempo (" + AguardarSegundosRecebimento.ToString() + " segundos) atingido para confirmação de Pix." };
            Processando = true;

            // The window, in UTC as the bank reads it, opens 10 s before the charge, so that a
            // payment made at once counts; only payments stamped at or after that instant, with
            // the charge's txid, count as a match.
            DateTime dateTime = DateTime.UtcNow.AddSeconds(-10);
            string strInicio = dateTime.ToString("yyyy-MM-ddTHH:mm:ss") + "Z";
            // The query window ends 250 minutes after it opens, as Banco do Brasil's does, so a
            // payment made while the user keeps waiting is still found.
            string strFinal = dateTime.AddMinutes(250).ToString("yyyy-MM-ddTHH:mm:ss") + "Z";

            string strUrl = UrlPix.TrimEnd(new char[] { '/' }) + @"/pix_recebimentos/v2/pix";

            RestClient client = new RestClient(strUrl);
            client.ClientCertificates = ClientCertificates;

            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddHeader("x-itau-correlationID", Guid.NewGuid().ToString("N")); // Guid por request
            request.AddParameter("inicio", strInicio);
            request.AddParameter("fim", strFinal);

            // Two cycles per counted second; for example, 45 s gives 90 cycles. Each cycle is one
            // request plus 200 ms of sleeps, so real elapsed time also depends on how fast the
            // server answers.
            int ciclos = AguardarSegundosRecebimento * 2;
            int ciclosNoSegundo = 0;
            EsperaEventArgs e = new EsperaEventArgs();
            for (int i = 0; i < ciclos; i++)
            {
                Application.DoEvents();
                // The same request object is reused, so every poll asks for the same window and
                // carries the same correlation ID added above.
                IRestResponse response = Execute(client, request);

                // A 400 carrying the "no information" text means no payment yet, so polling goes
                // on. Any other 400 ends the wait with the body as the message. Statuses other
                // than 400 and 200, including 0, are ignored, and the loop keeps polling.
                if (response.StatusCode == System.Net.HttpStatusCode.BadRequest) // 400
                {
                    if (response.Content.Contains("Não há informações para os dados informados."))
                    {
                        // continua consultando recebimento
                    }
                    else
                    {
                        result.Sucesso = false;
                        result.Mensagem = response.Content;
                        break;
                    }
                }

                if (response.StatusCode == System.Net.HttpStatusCode.OK) // 200
                {
                    JObject jobject = JObject.Parse(response.Content);
                    foreach (JToken itemToken in jobject["pix"].Children())
                    {
                        decimal valorPix = Convert.ToDecimal(itemToken["valor"]);
                        // Converted to UTC so it compares correctly with dateTime, which was taken
                        // from UtcNow.
                        DateTime horario = ((DateTime)itemToken["horario"]).ToUniversalTime();

                        // The amount must match exactly as a decimal, and the txid the charge's. The
                        // first matching payment's endToEndId becomes result.Codigo, which Devolver
                        // needs later.
                        if (valorPix == valor && (string)itemToken["txid"] == txid)
                        {
                            if (horario >= dateTime)
                            {
                                Processando = false;
                                result.Sucesso = true;
                                result.Codigo = itemToken["endToEndId"].ToString();
                                // This break leaves only the foreach loop; the Processando check
                                // just below ends the outer loop.
                                break;
                            }
                        }
                    }
                }

                // Processando turns false either on a match or when a handler run from DoEvents
                // clears it. In the second case the timeout message stays unless
                // Foi_Cancelado_PIX_Com_Conferencia is set.
                if (!Processando)
                {
                    if (Foi_Cancelado_PIX_Com_Conferencia)
                        result.Mensagem = "Cancelado pelo usuário";
                    break;
                }

                // Five 40 ms sleeps, with message pumping between them, keep the window responsive
                // through the 200 ms pause.
                System.Threading.Thread.Sleep(40);
                Application.DoEvents();
                System.Threading.Thread.Sleep(40);
                Application.DoEvents();
                System.Threading.Thread.Sleep(40);
                Application.DoEvents();
                System.Threading.Thread.Sleep(40);
                Application.DoEvents();
                System.Threading.Thread.Sleep(40);
                Application.DoEvents();

                if (!Processando)
                {
                    if (Foi_Cancelado_PIX_Com_Conferencia)
                        result.Mensagem = "Cancelado pelo usuário";
                    break;
                }

                // The waiting event fires on every second cycle, so e.Segundos counts cycle pairs
                // rather than clock seconds.
                ciclosNoSegundo++;
                if (ciclosNoSegundo == 2)
                {
                    ciclosNoSegundo = 0;
                    e.Segundos += 1;

                    OnAguardandoRecebimento(e);
                }

                // On the last cycle the user is asked whether to keep waiting. Yes sets i to 0,
                // and the loop's i++ makes it 1, so a 45 s wait runs 89 more cycles with the
                // counter restarted. No sets the Program flag, and the loop ends with the timeout
                // message.
                if (i == ciclos - 1)
                {
                    if (MessageBox.Show("Tempo de espera excedido. Deseja continuar aguardando?", "Caption", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        i = 0;
                        e.Segundos = 0;
                    }
                    else
                    {
                        Program.bSair_Timer_Continuar_Aguardando_Nao = true;
                    }
                }
            }

            // Cleared on every exit, so a later call or UI check does not see a stale running
            // state.
            Processando = false;
            return result;
        }

        /// <summary>
        /// Sends the refund request for one received payment. Codigo carries the new refund id
        /// whether the call succeeds or fails.
        /// </summary>
        private ItemResult<JToken> SolicitarDevolucao(string e2eId, decimal valor)
        {
            // The refund id is 32 hex digits. It goes into the URL and is returned in Codigo, so
            // ConfirmarDevolucao polls that same refund.
            string id = Guid.NewGuid().ToString("N");

            ItemResult<JToken> result = new ItemResult<JToken> { Sucesso = false, Mensagem = "API sem suporte à devolução de Pix.", Codigo = id };

            JObject jobject = new JObject();
            // Two decimals, with any comma changed to a dot; 12.5 becomes "12.50" even where the
            // culture writes "12,50". It is sent as a JSON string.
            jobject["valor"] = valor.ToString("0.00").Replace(",", ".");


            string strUrl = UrlPix.TrimEnd(new char[] { '/' }) + string.Format(@"/pix_recebimentos/v2/pix/{0}/devolucao/{1}", e2eId, id);

            RestClient client = new RestClient(strUrl);
            client.ClientCertificates = ClientCertificates;

            RestRequest request = new RestRequest(Method.PUT);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddParameter("application/json", jobject.ToString(), ParameterType.RequestBody);

            request.AddHeader("x-itau-correlationID", Guid.NewGuid().ToString("N")); // Guid por request

            IRestResponse response = Execute(client, request);

            // Only 201 Created counts as accepted; any other status fails with e2eId in the
            // message.
            if (response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                result.Dados = JObject.Parse(response.Content);
                result.Sucesso = true;
            }
            else
            {
                result.Sucesso = false;
                result.Mensagem = "Não foi possível realizar a devolução do PIX: " + e2eId;
            }

            return result;
        }

        /// <summary>
        /// Polls one refund until its status is DEVOLVIDO, the user cancels, or the time runs out.
        /// Dados keeps the last parsed reply even on timeout.
        /// </summary>
        private ItemResult<JToken> ConfirmarDevolucao(string e2eId, string id)
        {
            ItemResult<JToken> result = new ItemResult<JToken> { Sucesso = false, Mensagem = "Limite de tempo (" + AguardarSegundosDevolucao.ToString() + " segundos) atingido para devolução de Pix." };

            string strUrl = UrlPix.TrimEnd(new char[] { '/' }) + string.Format(@"/pix_recebimentos/v2/pix/{0}/devolucao/{1}", e2eId, id);

            RestClient client = new RestClient(strUrl);
            client.ClientCertificates = ClientCertificates;

            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddHeader("x-itau-correlationID", Guid.NewGuid().ToString("N")); // Guid por request

            int ciclos = AguardarSegundosDevolucao * 2;
            int ciclosNoSegundo = 0;
            EsperaEventArgs e = new EsperaEventArgs();
            for (int i=0; i < ciclos; i++)
            {
                Application.DoEvents();

                IRestResponse response = Execute(client, request);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    result.Dados = JObject.Parse(response.Content);
                    if (result.Dados["status"].ToString() == "DEVOLVIDO")
                    {
                        result.Sucesso = true;
                        result.Mensagem = "";
                        break;
                    }
                }

                System.Threading.Thread.Sleep(40);
                Application.DoEvents();
                System.Threading.Thread.Sleep(40);
                Application.DoEvents();
                System.Threading.Thread.Sleep(40);
                Application.DoEvents();
                System.Threading.Thread.Sleep(40);
                Application.DoEvents();
                System.Threading.Thread.Sleep(40);
                Application.DoEvents();

                // The cancel check runs only after the sleeps. It depends on Devolver having set
                // Processando to true, or the first cycle would stop at once.
                if (!Processando)
                {
                    result.Mensagem = string.Format("Consulta de confirmação de devolução do Pix [{0}] cancelada pelo usuário.", e2eId);
                    break;
                }

                ciclosNoSegundo++;
                if (ciclosNoSegundo == 2)
                {
                    ciclosNoSegundo = 0;
                    e.Segundos += 1;

                    OnAguardandoDevolucao(e);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the refund in two steps: the request, then confirmation polling. Sucesso is true
        /// only when the refund reaches DEVOLVIDO.
        /// </summary>
        public override InfoResult Devolver(string e2eId, decimal valor)
        {
            // Set before the request so that ConfirmarDevolucao's cancel check stops only when
            // something clears it during the wait.
            Processando = true;
            InfoResult result = new InfoResult { Sucesso = false };

            // Chama a devolução
            ItemResult<JToken> solicitarResult = SolicitarDevolucao(e2eId, valor);
            if (!solicitarResult.Sucesso)
            {
                result.Mensagem = solicitarResult.Mensagem;
            }
            else
            {
                // Confirma a devolução
                ItemResult<JToken> confirmarResult = ConfirmarDevolucao(e2eId, solicitarResult.Codigo);
                if (confirmarResult.Sucesso)
                {
                    result.Sucesso = true;
                }
                else
                {
                    result.Mensagem = confirmarResult.Mensagem;
                }
            }

            Processando = false;
            return result;
        }

        /// <summary>
        /// Lists every missing required field in one message, in a fixed order. PedeNSU is not
        /// checked.
        /// </summary>
        internal override InfoResult Validar(decimal valor)
        {
            InfoResult result = new InfoResult { Sucesso = true };

            System.Collections.Generic.List<string> listaValidacao = new System.Collections.Generic.List<string>();

            if (string.IsNullOrEmpty(UrlToken))
                listaValidacao.Add("Url (Token)");

            if (string.IsNullOrEmpty(UrlPix))
                listaValidacao.Add("Url (Pix)");

            if (string.IsNullOrEmpty(ClientID))
                listaValidacao.Add("Client_ID");

            if (string.IsNullOrEmpty(ClientSecret))
                listaValidacao.Add("Client_Secret");

            if (string.IsNullOrEmpty(Certificado))
                listaValidacao.Add("Certificado");

            // For example, a missing UrlPix and Certificado give "(Url (Pix), Certificado)". The
            // amount is checked only when every field is present, and zero or negative fails.
            if (listaValidacao.Count > 0)
            {
                result.Sucesso = false;
                result.Mensagem = string.Format("Dados das credencias não informados ({0}).", string.Join(", ", listaValidacao.ToArray()));
            }
            else
            {
                if (valor <= 0)
                {
                    result.Sucesso = false;
                    result.Mensagem = "Não foi informado valor para cobrança.";
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the certificate file once and caches it. While the name is empty or the file is
        /// missing, it returns null and tries again on the next read.
        /// </summary>
        private X509CertificateCollection ClientCertificates
        {
            get
            {
                if (fClientCertificates == null)
                {
                    if (!string.IsNullOrEmpty(Certificado))
                    {
                        string strCertificado = System.IO.Path.Combine(Program.BasePath, "Certificados", Certificado);
                        if (System.IO.File.Exists(strCertificado))
                        {
                            // The file is read from Program.BasePath\Certificados with an empty
                            // password.
                            X509Certificate2 certificado = new X509Certificate2(strCertificado, "");

                            fClientCertificates = new X509CertificateCollection() { certificado };
                        }
                    }
                }
                return fClientCertificates;
            }
        }

        /// <summary>
        /// Sends the given text with a caller-supplied token rather than fAccessToken, over a
        /// connection with no client certificate. It returns the issued secret and PEM certificate
        /// in Dados.
        /// </summary>
        public ItemResult<PixBancoItauInfo> GerarCertificado(string token, string certificado)
        {
            ItemResult<PixBancoItauInfo> result = new ItemResult<PixBancoItauInfo> { Sucesso = false, Dados = new PixBancoItauInfo() };

            string strUrl = UrlToken.TrimEnd(new char[] { '/' }) + @"/seguranca/v1/certificado/solicitacao";

            RestClient client = new RestClient(strUrl);

            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddParameter("text/plain", certificado, ParameterType.RequestBody);

            IRestResponse response = Execute(client, request);

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // The answer is a "Secret: …" line followed by the PEM certificate.
                string texto = response.Content.Replace("\r", "");
                string secret = texto.Split('\n').FirstOrDefault(l => l.StartsWith("Secret:"));
                int inicio = texto.IndexOf("-----BEGIN CERTIFICATE-----");
                // Substring(7) drops "Secret:", so "Secret: abc" gives "abc". The certificate runs
                // from its BEGIN marker to the end of the text, trimmed, with one newline added.
                result.Dados.ClientSecret = secret == null ? "" : secret.Substring(7).Trim();
                result.Dados.Certificado = inicio < 0 ? "" : texto.Substring(inicio).Trim() + "\n";

                // Both parts are needed for success; a 200 missing either one fails with the raw
                // body in the message.
                result.Sucesso = result.Dados.ClientSecret != "" && result.Dados.Certificado != "";
                if (!result.Sucesso)
                    result.Mensagem = "Resposta sem o secret ou o certificado: " + response.Content;
            }
            else
            {
                // The message falls back from the body to ErrorMessage, then to the exception,
                // then to a fixed text, so it is never empty.
                result.Mensagem = response.Content;
                if (string.IsNullOrEmpty(result.Mensagem) && !string.IsNullOrEmpty(response.ErrorMessage))
                    result.Mensagem = response.ErrorMessage;
                if (string.IsNullOrEmpty(result.Mensagem) && response.ErrorException != null)
                    result.Mensagem = response.ErrorException.ToString();
                if (string.IsNullOrEmpty(result.Mensagem))
                    result.Mensagem = "Erro desconhecido ao gerar o certificado.";
            }

            return result;
        }

        protected override ConfigEditor OnCriarEditor()
        {
            // Editor links this config back to the instance after creating it.
            return new PixBancoItauConfig();
        }
    }
}
