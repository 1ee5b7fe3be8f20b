/*
 * Talks to a Pix provider's REST API through RestSharp, using a client certificate. Validar checks
 * the settings, and Inicializar gets an OAuth access token from the client credentials. TestePix,
 * Receber and the refund methods then send that token as a Bearer header. Receber polls the Pix
 * list of a 25-minute window until an entry with the same amount and txid appears. Devolver
 * requests a refund with PUT, then polls it until its status reads DEVOLVIDO. Both polling loops
 * keep the UI running with Application.DoEvents, raise a waiting event every second cycle, and
 * stop early when the shared Processando flag is cleared.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;

namespace Garlavel
{
    [DisplayName("Pix Gerencianet")]
    public class PixBancoGerencianet : PixBanco
    {
        [PSP]
        public string Url { get; set; }

        /// <summary>
        /// Certificado holds a file name that is combined with a Certificados folder, not a full
        /// path.
        /// </summary>
        [PSP]
        public string Certificado { get; set; }

        [PSP]
        public bool PedeNSU { get; set; }


        /// <summary>
        /// The first failing group decides the message. All missing credentials are listed
        /// together, e.g. empty ClientID and Certificado give "(Client_ID, Certificado)". Only then
        /// must valor be positive, and last the certificate file must exist in the folder from
        /// GetCaminho.
        /// </summary>
        internal override InfoResult Validar(decimal valor)
        {
            InfoResult result = new InfoResult { Sucesso = true };
            List<string> msgs = new List<string>();

            if (string.IsNullOrEmpty(ClientID)) msgs.Add("Client_ID");
            if (string.IsNullOrEmpty(ClientSecret)) msgs.Add("Client_Secret");
            if (string.IsNullOrEmpty(Certificado)) msgs.Add("Certificado");

            if (msgs.Count > 0)
            {
                result.Sucesso = false;
                result.Mensagem = string.Format("Dados das credencias não informados ({0}).", string.Join(", ", msgs.ToArray()));
            }
            else if (valor <= 0)
            {
                result.Sucesso = false;
                result.Mensagem = "Não foi informado valor para cobrança.";
            }
            else if (!string.IsNullOrEmpty(Certificado) && !File.Exists(Path.Combine(GetCaminho(), Certificado)))
            {
                result.Sucesso = false;
                result.Mensagem = "Caminho do certificado (" + Certificado + ") é inválido.";
            }

            return result;
        }

        public override InfoResult Inicializar()
        {
            InfoResult result = new InfoResult { Sucesso = true };

            // Enables TLS 1.0, 1.1 and 1.2 process-wide before the token request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            string url = this.Url.TrimEnd('/') + "/oauth/token";
            RestClient client = new RestClient(url);
            client.ClientCertificates = this.ClientCertificates;

            var request = new RestRequest(Method.POST);
            // Basic authentication carries Base64 of "ClientID:ClientSecret" as the client
            // credentials.
            request.AddHeader("Authorization", "Basic " + Base64Encode(this.ClientID + ":" + this.ClientSecret));
            request.AddHeader("Content-Type", "application/json");
            request.AddParameter("grant_type", "client_credentials");

            IRestResponse response;
            JObject obj;
            try
            {
                response = this.Execute(client, request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    obj = JObject.Parse(response.Content);
                    // The token is kept in fields for the later Bearer headers, so Inicializar
                    // must succeed before TestePix, Receber or Devolver; scope is split on spaces.
                    fAccessToken = obj["access_token"].ToString();
                    fTypeToken = obj["token_type"].ToString();
                    fScope = obj["scope"].ToString().Split(' ');
                }
                else
                {
                    result.Sucesso = false;
                    // The response body is preferred as error text; the transport exception
                    // message is used only when the body is empty.
                    result.Mensagem = response.Content;
                    if (string.IsNullOrEmpty(result.Mensagem) && response.ErrorException != null)
                    {
                        result.Mensagem = response.ErrorException.Message;
                    }
                }
            }
            catch (Exception e)
            {
                result.Sucesso = false;
                result.Mensagem = e.Message;
            }

            return result;
        }

        public override InfoResult TestePix()
        {
            InfoResult result = new InfoResult { Sucesso = true };

            DateTime dia = DateTime.Now;
            // The window starts at the current time converted to UTC, marked with Z, and ends 25
            // minutes later.
            Ajustar(ref dia);

            //PERÍODO PRA PESQUISAR
            string inicio = dia.ToString("yyyy-MM-ddTHH:mm:ss") + "Z";
            string fim = dia.AddMinutes(25).ToString("yyyy-MM-ddTHH:mm:ss") + "Z";

            string url = this.Url.TrimEnd('/') + "/v2/pix";

            RestClient client = new RestClient(url);
            client.ClientCertificates = this.ClientCertificates;

            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddParameter("inicio", inicio);
            request.AddParameter("fim", fim);

            IRestResponse response;
            try
            {
                response = this.Execute(client, request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // On 200 the body is only parsed; a body that is not JSON throws, is caught
                    // below and becomes a failure carrying the exception text.
                    JObject.Parse(response.Content);
                }
                else
                {
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        result.Mensagem = response.Content;
                    }
                    else if (response.ErrorException != null)
                    {
                        result.Mensagem = response.ErrorException.ToString();
                    }
                    result.Sucesso = false;
                }
            }
            catch (Exception e)
            {
                result.Mensagem = e.ToString();
                result.Sucesso = false;
            }

            return result;
        }

        public override InfoResult Receber(string nome, string cpf, string chave, string solicitacao, decimal valor, string txid)
        {
            // Starts as a timeout failure, so leaving the loop without a match returns this
            // message.
            InfoResult result = new InfoResult { Sucesso = false, Mensagem = "Limite de tempo (" + fAguardarSegundosRecebimento.ToString() + " segundos) atingido para confirmação de Pix." };

            // Processando is the stop flag: a match clears it, and anything that clears it while
            // DoEvents runs ends the wait.
            this.Processando = true;

            DateTime dia = DateTime.Now;
            Ajustar(ref dia);

            //PERÍODO PRA PESQUISAR
            string inicio = dia.ToString("yyyy-MM-ddTHH:mm:ss") + "Z";
            string fim = dia.AddMinutes(25).ToString("yyyy-MM-ddTHH:mm:ss") + "Z";

            // The request, time window included, is built once and resent on every cycle.
            string url = this.Url.TrimEnd('/') + "/v2/pix";

            RestClient client = new RestClient(url);
            client.ClientCertificates = this.ClientCertificates;

            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddParameter("inicio", inicio);
            request.AddParameter("fim", fim);

            // Two cycles count as one second for the waiting event, and each unmatched cycle adds
            // five 40 ms sleeps to the request time. E.g. AguardarSegundosRecebimento = 30 gives
            // 60 cycles, and Segundos reaches 30 on the last one.
            int ciclos = this.AguardarSegundosRecebimento * 2, ciclosNoSegundo = 0;
            EsperaEventArgs e = new EsperaEventArgs();

            IRestResponse response;
            JObject obj;
            for (int i = 0; i < ciclos; i++)
            {
                Application.DoEvents();
                response = this.Execute(client, request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    obj = JObject.Parse(response.Content);
                    var items = obj["pix"].Children();
                    foreach (var item in items)
                    {
                        // An entry matches only when both amount and txid are equal; its
                        // endToEndId becomes result.Codigo.
                        if (Convert.ToDecimal(item["valor"]) == valor && (string)item["txid"] == txid)
                        {
                            this.Processando = false;
                            result.Sucesso = true;
                            result.Codigo = item["endToEndId"].ToString();
                            // This break leaves only the foreach; the outer loop ends through the
                            // Processando check below.
                            break;
                        }
                    }

                }

                if (Processando)
                {
                    Thread.Sleep(40);
                    Application.DoEvents();
                    Thread.Sleep(40);
                    Application.DoEvents();
                    Thread.Sleep(40);
                    Application.DoEvents();
                    Thread.Sleep(40);
                    Application.DoEvents();
                    Thread.Sleep(40);
                    Application.DoEvents();
                }


                if (!Processando)
                {
                    // When Foi_Cancelado_PIX_Com_Conferencia is set, the timeout text is replaced
                    // by a cancellation notice.
                    if (Foi_Cancelado_PIX_Com_Conferencia)
                    {
                        result.Mensagem = "Cancelado pelo usuário";
                    }
                    break;
                }

                ciclosNoSegundo++;
                if (ciclosNoSegundo == 2)
                {
                    ciclosNoSegundo = 0;
                    e.Segundos += 1;
                    OnAguardandoRecebimento(e);
                }

                // On the last cycle the user is asked whether to keep waiting. Yes sets i to 0, so
                // after the loop's increment polling resumes at 1 with the seconds count
                // restarted. No sets the Program flag, and the loop then ends.
                if (i == ciclos - 1)
                {
                    if (MessageBox.Show("Tempo de espera excedido. Deseja continuar aguardando?", "Caption",
                        MessageBoxButtons.YesNo) == DialogResult.Yes)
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

            Processando = false;
            return result;
        }

        private ItemResult<JToken> SolicitarDevolucao(string e2eId, decimal valor)
        {
            ItemResult<JToken> result = new ItemResult<JToken> { Sucesso = false };
            // The refund id is a new GUID in "N" format (32 hex digits, no hyphens); it goes into
            // the URL and is returned in Codigo, so ConfirmarDevolucao polls the same refund.
            string id = Guid.NewGuid().ToString("N");
            result.Codigo = id;

            JObject body = new JObject();
            // The amount is sent as text with two decimals and a dot, e.g. 12.5 formats as "12,50"
            // under a comma culture and becomes "12.50".
            body["valor"] = valor.ToString("0.00").Replace(",", ".");

            string url = this.Url.TrimEnd('/') + string.Format("/v2/pix/{0}/devolucao/{1}", e2eId, id);
            RestClient client = new RestClient(url);
            client.ClientCertificates = this.ClientCertificates;

            var request = new RestRequest(Method.PUT);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddParameter("application/json", body.ToString(), ParameterType.RequestBody);

            var response = this.Execute(client, request);
            // Only 201 Created counts as accepted; any other status returns the body as the
            // message.
            if (response.StatusCode == HttpStatusCode.Created)
            {
                result.Dados = JObject.Parse(response.Content);
                result.Sucesso = true;
            }
            else
            {
                result.Mensagem = response.Content;
            }

            return result;
        }

        private ItemResult<JToken> ConfirmarDevolucao(string e2eId, string id)
        {
            ItemResult<JToken> result = new ItemResult<JToken> { Sucesso = false, Mensagem = "Limite de tempo (" + fAguardarSegundosDevolucao.ToString() + " segundos) atingido para devolução de Pix." };

            string url = this.Url.TrimEnd('/') + string.Format("/v2/pix/{0}/devolucao/{1}", e2eId, id);
            RestClient client = new RestClient(url);
            client.ClientCertificates = this.ClientCertificates;

            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);

            // Unlike in Receber, the sleeps run on every cycle; a 200 whose status is not
            // DEVOLVIDO keeps polling, with the last parsed body left in Dados.
            int ciclos = this.AguardarSegundosDevolucao * 2, ciclosNoSegundo = 0;
            EsperaEventArgs e = new EsperaEventArgs();

            IRestResponse response;
            for (int i = 0; i < ciclos; i++)
            {
                Application.DoEvents();
                response = this.Execute(client, request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result.Dados = JObject.Parse(response.Content);
                    if (result.Dados["status"].ToString() == "DEVOLVIDO")
                    {
                        result.Sucesso = true;
                        break;
                    }
                }

                Thread.Sleep(40);
                Application.DoEvents();
                Thread.Sleep(40);
                Application.DoEvents();
                Thread.Sleep(40);
                Application.DoEvents();
                Thread.Sleep(40);
                Application.DoEvents();
                Thread.Sleep(40);
                Application.DoEvents();

                // Devolver sets Processando before calling, so this ends the loop only when
                // something clears the flag during the DoEvents calls.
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
        /// The PUT must succeed before its refund id is polled, and the message of whichever step
        /// fails is passed on; Processando stays true for the whole call.
        /// </summary>
        public override InfoResult Devolver(string e2eId, decimal valor)
        {
            this.Processando = true;
            InfoResult result = new InfoResult { Sucesso = false };

            var solicitar = SolicitarDevolucao(e2eId, valor);
            if (!solicitar.Sucesso)
                result.Mensagem = solicitar.Mensagem;
            else
            {
                var confirmar = ConfirmarDevolucao(e2eId, solicitar.Codigo);
                if (confirmar.Sucesso)
                    result.Sucesso = true;
                else
                    result.Mensagem = confirmar.Mensagem;
            }

            this.Processando = false;
            return result;
        }

        /// <summary>
        /// Converte a data e hora para UTC, como o banco a lê.
        /// </summary>
        public void Ajustar(ref DateTime dia)
        {
            dia = dia.ToUniversalTime();
        }

        private X509CertificateCollection fClientCertificates;
        /// <summary>
        /// Loaded on first use from the Certificados folder under Program.BasePath and cached;
        /// while the file is missing or Certificado is empty it stays null and is looked up again
        /// on the next access.
        /// </summary>
        private X509CertificateCollection ClientCertificates
        {
            get
            {
                if (fClientCertificates == null && !string.IsNullOrEmpty(Certificado))
                {
                    string p12 = Path.Combine(Program.BasePath, "Certificados");
                    p12 = Path.Combine(p12, Certificado);
                    if (File.Exists(p12))
                    {
                        X509Certificate2 cert = new X509Certificate2(p12, "");
                        fClientCertificates = new X509CertificateCollection() { cert };
                    }
                }
                return fClientCertificates;
            }
        }

        string fCaminho;
        /// <summary>
        /// Resolves the Certificados folder next to DbSql.ArquivoPadrao once and reuses it on later
        /// calls.
        /// </summary>
        private string GetCaminho()
        {
            if (fCaminho == null)
            {
                fCaminho = Path.Combine(Path.GetDirectoryName(DbSql.ArquivoPadrao), "Certificados");
            }
            return fCaminho;
        }

        protected override ConfigEditor OnCriarEditor()
        {
            // Returns the settings editor paired with this provider type.
            return new PixBancoGerencianetConfig();
        }

        private string fAccessToken;
        private string fTypeToken;
        private string[] fScope;

        public PixBancoGerencianet()
        {
        }

        private static System.Net.Security.RemoteCertificateValidationCallback fValidacaoCertificado;
    }
}
