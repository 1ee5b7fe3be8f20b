/*
 * Drives Pix payments through the Banco do Brasil API: it gets an OAuth token, checks access,
 * waits for an incoming Pix and refunds one. Inicializar must succeed first, because it stores the
 * bearer token that every later request sends in its Authorization header. Receber and
 * ConfirmarDevolucao poll the bank in a loop that keeps the WinForms UI responsive and raises a
 * progress event. Both loops stop early when Processando becomes false. Devolver chains
 * SolicitarDevolucao and ConfirmarDevolucao, passing the generated refund id from the first to the
 * second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Garlavel
{
    [DisplayName("Pix Banco do Brasil")]
    public class PixBancoBB : PixBanco
    {
        /// <summary>
        /// Bearer token written by Inicializar and read by every other request; it stays null until
        /// a token request succeeds.
        /// </summary>
        string fAccessToken;
        string fTypeToken;


        /// <summary>
        /// Base address of the token service; "/oauth/token" is appended after any trailing slash
        /// is trimmed.
        /// </summary>
        [PSP]
        public string UrlToken { get; set; }
        /// <summary>
        /// Base address of the Pix API; each request appends a path under "/pix/v1" to it.
        /// </summary>
        [PSP]
        public string UrlPix { get; set; }
        /// <summary>
        /// Sent as the gw-dev-app-key parameter on every request to the bank.
        /// </summary>
        [PSP]
        public string developer_application_key { get; set; }
        [PSP]
        public bool PedeNSU { get; set; }


        /// <summary>
        /// Requests a client-credentials token using ClientID and ClientSecret as Basic
        /// credentials, and stores the token for later calls.
        /// </summary>
        public override InfoResult Inicializar()
        {
            InfoResult result = new InfoResult() { Sucesso = true };
            //
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // These ServicePointManager settings apply to the whole process, not only to this
            // class. The callback accepts a server certificate only when there are no SSL policy
            // errors.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificado, cadeia, erros) => { return erros == SslPolicyErrors.None; };
            //
            var client = new RestClient( UrlToken.TrimEnd('/') + "/oauth/token");
            //
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Basic " + Base64Encode(ClientID + ":" + ClientSecret));
            request.AddHeader("Content-Type", "application/json");
            request.AddParameter("grant_type", "client_credentials");
            request.AddParameter("gw-dev-app-key", developer_application_key);
            // The scope asks for read and write access to both charges (cob) and received Pix.
            request.AddParameter("scope", "cob.read cob.write pix.read pix.write");
            //
            try
            {
                var response = Execute(client, request);
                //
                if (response.StatusCode == System.Net.HttpStatusCode.OK ||
                    response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    // If the reply has no access_token, the indexer returns null and ToString
                    // throws. The catch below then reports that as a failure.
                    var obj = JObject.Parse(response.Content);
                    //
                    fAccessToken = obj["access_token"].ToString();
                    fTypeToken = obj["token_type"].ToString();
                }
                else
                {
                    result.Sucesso = false;
                    result.Mensagem = response.Content;
                    //
                    if (string.IsNullOrEmpty(result.Mensagem) && response.ErrorException != null)
                    {
                        result.Mensagem = response.ErrorException.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                result.Sucesso = false;
                result.Mensagem = ex.Message;
            }
            //
            return result;
        }

        /// <summary>
        /// Tests the token and key by listing received Pix for a 25-minute window starting now. A
        /// 200 reply counts as success, and so does the bank's "Não há informações" error, which
        /// only means no records were found.
        /// </summary>
        public override InfoResult TestePix()
        {
            InfoResult result = new InfoResult() { Sucesso = true };
            //
            var agora = DateTime.Now;
            string inicio = agora.ToString("yyyy-MM-ddTHH:mm:ss") + "Z";
            string fim = agora.AddMinutes(25).ToString("yyyy-MM-ddTHH:mm:ss") + "Z";
            string url = UrlPix.TrimEnd('/') + "/pix/v1";
            var client = new RestSharp.RestClient(url);
            var request = new RestSharp.RestRequest(RestSharp.Method.GET);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddParameter("inicio", inicio);
            request.AddParameter("fim", fim);
            request.AddParameter("gw-dev-app-key", developer_application_key);
            //
            try
            {
                var resposta = Execute(client, request);
                //
                if (resposta.StatusCode == HttpStatusCode.OK)
                { // 200
                    // The result is discarded; parsing only confirms that the body is JSON, and a
                    // parse error reaches the outer catch.
                    JObject.Parse(resposta.Content);
                }
                else if (!string.IsNullOrEmpty(resposta.Content))
                {
                    // Only a body with an "erros" key is inspected; any other non-empty error body
                    // fails with Mensagem left unset.
                    if (resposta.Content.Contains("\"erros\""))
                    {
                        result.Sucesso = false;
                        try
                        {

                            JObject res = JObject.Parse(resposta.Content);
                            // If "erros" is not an array, the cast throws and the inner catch
                            // returns the raw body as the message.
                            var erros = (JArray)res["erros"];
                            if (erros.Count > 0)
                            {
                                if (((JObject)erros.First).ContainsKey("mensagem"))
                                {
                                    result.Mensagem = erros.First["mensagem"].ToString();
                                    //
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
                                    result.Mensagem = resposta.Content;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            result.Mensagem = resposta.Content;
                        }
                    }
                    else
                    {
                        result.Sucesso = false;
                    }
                }
                else
                {
                    result.Sucesso = false;
                    //
                    if (resposta.ErrorException != null)
                    {
                        // Here ToString is used, so the message includes the stack trace, unlike
                        // the Message used in Inicializar.
                        result.Mensagem = resposta.ErrorException.ToString();
                    }
                    else
                    {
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
        /// Polls the list of received Pix until one matches valor and txid and arrived at or after
        /// the window start. On a match, the endToEndId is returned in Codigo; that is the id the
        /// refund URLs take as e2eId.
        /// </summary>
        public override InfoResult Receber(string nome, string cpf, string chave, string solicitacao, decimal valor, string txid)
        {
            // This timeout text stays as the result when no match is found, and it is also not
            // cleared on success.
            InfoResult result = new InfoResult() { Sucesso = false, Mensagem = "Limite de tempo (" + fAguardarSegundosRecebimento.ToString() + " segundos) atingido para confirmação de Pix." };
            //
            Processando = true;
            // UI code can end the wait by setting Processando to false; this flag then selects the
            // cancel message.
            Foi_Cancelado_PIX_Com_Conferencia = false;

            //
            // In UTC, as the bank reads it; opens 10 s early so that a payment made at once counts.
            var tempo = DateTime.UtcNow.AddSeconds(-10);
            string inicio = tempo.ToString("yyyy-MM-ddTHH:mm:ss") + "Z";
            //
            string fim = tempo.AddMinutes(250).ToString("yyyy-MM-ddTHH:mm:ss") + "Z";

            string url = UrlPix.TrimEnd('/') + "/pix/v1";
            var client = new RestClient(url);
            //
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddParameter("inicio", inicio);
            request.AddParameter("fim", fim);
            request.AddParameter("gw-dev-app-key", developer_application_key);
            //
            int ciclos = AguardarSegundosRecebimento * 2; // Para facilitar a reducao dos ciclos de tempo a cada 500 ms

            int ciclosNoSegundo = 0;
            
            EsperaEventArgs ev = new EsperaEventArgs();

            //
            for (int i = 0; i < ciclos; i++)
            {
                // Pumping messages lets the UI repaint and lets a cancel button change Processando
                // during the loop.
                Application.DoEvents();
                //
                var res = Execute(client, request);
                //
                if (res.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    // A 400 with this text only means no Pix has arrived yet, so polling
                    // continues. Any other 400 ends the wait with the body as the message.
                    if (!res.Content.Contains("Não há informações para os dados informados."))
                    {
                        result.Sucesso = false;
                        result.Mensagem = res.Content;
                        break;
                    }
                }
                else if (res.StatusCode == System.Net.HttpStatusCode.OK)
                { // 200
                    var obj = JObject.Parse(res.Content);
                    //
                    var enumerable = obj["pix"].Children();

                    foreach (var item in enumerable)
                    {
                        // The first item matching all three conditions wins. Horario is converted
                        // to UTC so it can be compared with tempo.
                        if (Convert.ToDecimal(item["valor"]) == valor && ((DateTime)item["horario"]).ToUniversalTime() >= tempo && (string)item["txid"] == txid)
                        {
                            Processando = false;
                            result.Sucesso = true;
                            result.Codigo = item["endToEndId"].ToString();
                            
                            break;
                        }
                    }
                    
                    //
                }

                // Processando is false either after a match or after a cancel from the UI; only a
                // cancel changes the message.
                if (!Processando)
                {
                    if (Foi_Cancelado_PIX_Com_Conferencia)
                    {
                        result.Mensagem = "Cancelado pelo usuário";
                    }
                    break;
                }
                
                Thread.Sleep(40); Application.DoEvents(); Thread.Sleep(40); Application.DoEvents(); Thread.Sleep(40); Application.DoEvents(); Thread.Sleep(40); Application.DoEvents(); Thread.Sleep(40); Application.DoEvents(); //

                // Checking again after the sleep means a cancel made during the sleep ends the
                // loop without another request.
                if (!Processando)
                {
                    if (Foi_Cancelado_PIX_Com_Conferencia)
                    {
                        result.Mensagem = "Cancelado pelo usuário";
                    }
                    break;
                }

                ciclosNoSegundo++;

                // Every second cycle adds one to Segundos and raises the progress event.
                if (ciclosNoSegundo == 2)
                {
                    ciclosNoSegundo = 0;
                    ev.Segundos += 1;

                    OnAguardandoRecebimento(ev);
                }

                // On the final cycle the user is asked whether to keep waiting. After i = 0, the
                // loop increment makes i 1, so with 120 cycles the next round runs 119 of them.
                // Answering No sets a flag on Program and lets the loop end, keeping the timeout
                // message.
                if (i == ciclos - 1)
                {
                    if (MessageBox.Show("Tempo de espera excedido. Deseja continuar aguardando?", "Caption", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        i = 0;                   
                        ev.Segundos = 0;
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
        /// <summary>
        /// Asks the bank to refund valor of the Pix identified by e2eId. A new id is placed in
        /// Codigo so ConfirmarDevolucao can query the same refund.
        /// </summary>
        ItemResult<JToken> SolicitarDevolucao(string e2eId, decimal valor)
        {
            ItemResult<JToken> result = new ItemResult<JToken>() { Sucesso = false };
            //
            string id = Guid.NewGuid().ToString("N");
            //
            result.Codigo = id;
            //
            JObject body = new JObject();
            //
            body["valor"] = valor.ToString("0.00").Replace(",", ".");
            //
            string url = UrlPix.TrimEnd('/') + string.Format("/pix/v1/{0}/devolucao/{1}", e2eId, id);
            var client = new RestClient(url);
            //
            var request = new RestRequest(Method.PUT);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddParameter(@"application/json", body.ToString(), RestSharp.ParameterType.RequestBody);
            request.AddParameter("gw-dev-app-key", developer_application_key);
            //
            var response = Execute(client, request);
            //
            if (response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                result.Dados = JObject.Parse(response.Content);
                //
                result.Sucesso = true;
            }
            else
            {
                result.Sucesso = false;
                result.Mensagem = "Não foi possível realizar a devolução do PIX: " + e2eId;
            }
            //
            return result;
        }
        /// <summary>
        /// Polls the refund until its status is DEVOLVIDO. Dados keeps the last 200 reply even when
        /// the wait times out or is cancelled.
        /// </summary>
        ItemResult<JToken> ConfirmarDevolucao(string e2eId, string id)
        {
            ItemResult<JToken> result = new ItemResult<JToken>() { Sucesso = false, Mensagem = "Limite de tempo (" + fAguardarSegundosDevolucao.ToString() + " segundos) atingido para devolução de Pix." };
            //
            string url = UrlPix.TrimEnd('/') + string.Format("/pix/v1/{0}/devolucao/{1}", e2eId, id);
            var client = new RestClient(url);
            //
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + fAccessToken);
            request.AddParameter("gw-dev-app-key", developer_application_key);
            //
            int ciclos = AguardarSegundosDevolucao * 2; // Para facilitar a reducao dos ciclos de tempo a cada 500 ms
            //
            int ciclosNoSegundo = 0;

            EsperaEventArgs ev = new EsperaEventArgs();

            for (int i = 0; i < ciclos; i++)
            {
                Application.DoEvents();
                //
                var response = Execute(client, request);
                //
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    result.Dados = JObject.Parse(response.Content);
                    //
                    if (result.Dados["status"].ToString() == "DEVOLVIDO")
                    {
                        result.Sucesso = true;
                        //
                        result.Mensagem = "";
                        break;
                    }
                }
                //
                Thread.Sleep(40); Application.DoEvents(); Thread.Sleep(40); Application.DoEvents(); Thread.Sleep(40); Application.DoEvents(); Thread.Sleep(40); Application.DoEvents(); Thread.Sleep(40); Application.DoEvents(); //
                //
                if (!Processando) 
                {
                    result.Mensagem = string.Format("Consulta de confirmação de devolução do Pix [{0}] cancelada pelo usuário.", e2eId);
                    //
                    break;
                }

                ciclosNoSegundo++;

                if (ciclosNoSegundo == 2)
                {
                    ciclosNoSegundo = 0;
                    ev.Segundos += 1;

                    OnAguardandoDevolucao(ev);
                }
            }

            return result;
        }
        /// <summary>
        /// Holds Processando true for the whole refund so the confirmation loop can be cancelled.
        /// Confirmation runs only when the request was accepted.
        /// </summary>
        public override InfoResult Devolver(string e2eId, decimal valor)
        {
            Processando = true;
            InfoResult result = new InfoResult() { Sucesso = false };
            //
            var solicitar = SolicitarDevolucao(e2eId, valor);
            //
            if (!solicitar.Sucesso)
            {
                result.Mensagem = solicitar.Mensagem;
            }
            else
            {
                var confirmar = ConfirmarDevolucao(e2eId, solicitar.Codigo);
                if (confirmar.Sucesso)
                {
                    result.Sucesso = true;
                }
                else
                {
                    result.Mensagem = confirmar.Mensagem;
                }
            }
            //
            Processando = false;
            //
            return result;
        }
        /// <summary>
        /// Checks the credentials first and the amount only when both credentials are present.
        /// Missing names are joined, as in "(Client_ID, Client_Secret)".
        /// </summary>
        internal override InfoResult Validar(decimal valor)
        {
            InfoResult result = new InfoResult() { Sucesso = true };
            //
            List<string> lista = new List<string>();
            //
            if (string.IsNullOrEmpty(ClientID))
            {
                lista.Add("Client_ID");
            }
            if (string.IsNullOrEmpty(ClientSecret))
            {
                lista.Add("Client_Secret");
            }
            //
            if (lista.Count > 0)
            {
                result.Sucesso = false;
                result.Mensagem = string.Format("Dados das credencias não informados ({0}).", string.Join(", ", lista.ToArray()));
            }
            else if (valor <= 0)
            {
                result.Sucesso = false;
                result.Mensagem = "Não foi informado valor para cobrança.";
            }
            //
            return result;
        }
        protected override ConfigEditor OnCriarEditor()
        {
            return new PixBancoBBConfig();
        }
    }
}
