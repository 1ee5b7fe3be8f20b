/*
 * Supplies the shared base for Pix payment service providers. Concrete subclasses receive, refund
 * and validate payments. The static Factory and Validar find the subclass whose class name matches
 * the first field of a pipe-separated credential string, create it, and fill its PSPAttribute
 * properties from the "Name:=value" fields through Credenciais. The other Credenciais overload
 * writes those same fields back out. Subclasses share Processando as a run/cancel flag, report
 * waiting progress through the three events, and send HTTP calls through Execute, which retries
 * while no response arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Text;

using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garlavel
{
    public abstract class PSP
    {
        /// <summary>
        /// Subclasses set this to true while a long operation runs. Their polling loops stop as
        /// soon as it turns false, so code run from the message pump can clear it to cancel a wait.
        /// </summary>
        public bool Processando { get; set; }
        protected ConfigEditor fEditor;
        /// <summary>
        /// Receber reads this only to choose the "Cancelado pelo usuário" message when a wait ends
        /// early. Setting it does not stop anything by itself.
        /// </summary>
        public bool Foi_Cancelado_PIX_Com_Conferencia { get; set; }

        // aguardar segundos
        public int fAguardarSegundosRecebimento = 45;
        /// <summary>
        /// Subclass loops poll twice per counted second, so the default 45 gives 90 polling cycles
        /// for a payment.
        /// </summary>
        public int AguardarSegundosRecebimento { get { return fAguardarSegundosRecebimento; } set { fAguardarSegundosRecebimento = value; } }

        /// <summary>
        /// Counts refund-confirmation wait the same way as AguardarSegundosRecebimento: 45 gives 90
        /// polling cycles.
        /// </summary>
        public int fAguardarSegundosDevolucao = 45;
        public int AguardarSegundosDevolucao { get { return fAguardarSegundosDevolucao; } set { fAguardarSegundosDevolucao = value; } }

        // eventos de tempo de espera
        public event EventHandler<EsperaEventArgs> AguardandoRecebimento;
        public event EventHandler<EsperaEventArgs> AguardandoDevolucao;
        public event EventHandler<EsperaEventArgs> AguardandoSemConferencia;

        public abstract InfoResult Inicializar();

        public abstract InfoResult Receber(string nome, string cpf, string chave, string solicitacao, decimal valor, string txid);

        public abstract InfoResult Devolver(string e2eId, decimal valor);

        internal abstract InfoResult Validar(decimal valor);

        protected abstract ConfigEditor OnCriarEditor();

        /// <summary>
        /// Because it is marked with PSPAttribute, the Credenciais pair writes and reads it along
        /// with the marked properties of subclasses.
        /// </summary>
        [PSPAttribute]
        public string Chave { get; set; } // chave destino

        // evento de tempo de espera
        protected void OnAguardandoRecebimento(EsperaEventArgs e)
        {
            // Raised only when a handler is attached. Callers pass the same EsperaEventArgs
            // instance each time and advance its Segundos themselves.
            if (AguardandoRecebimento != null)
                AguardandoRecebimento(this, e);
        }

        protected void OnAguardandoDevolucao(EsperaEventArgs e)
        {
            if (AguardandoDevolucao != null)
                AguardandoDevolucao(this, e);
        }

        protected void OnAguardandoSemConferencia(EsperaEventArgs e)
        {
            if (AguardandoSemConferencia != null)
                AguardandoSemConferencia(this, e);
        }

        /// <summary>
        /// Returns Sucesso false with a message when no subclass has that name, or when creating or
        /// filling it throws. For example, "pixbancoitau|1.02.003|ClientID:=x" creates PixBancoItau
        /// and sets ClientID to "x".
        /// </summary>
        public static ItemResult<PSP> Factory(string credenciais)
        {
            ItemResult<PSP> result = new ItemResult<PSP> { Sucesso = false };

            string[] partes = credenciais.Split('|');

            // Only the executing assembly is searched, and only the simple class name is compared,
            // after trimming and lowering case. The abstract PixBanco also matches its own name;
            // CreateInstance then throws, and the catch reports the error.
            Type type = Assembly.GetExecutingAssembly().GetTypes().Where(item => item.IsSubclassOf(typeof(PSP)) && item.Name.ToLower() == partes[0].Trim().ToLower()).FirstOrDefault();

            try
            {
                if (type != null)
                {
                    result.Dados = (PSP)Activator.CreateInstance(type);

                    Credenciais(credenciais, result.Dados);

                    result.Sucesso = true;
                }
                else
                {
                    result.Mensagem = "PSP: " + partes[0] + " não implementado, ou não disponível!";
                }
            }
            catch (Exception ex)
            {
                result.Mensagem = "Erro ao tentar inicializar o PSP: " + partes[0] + ".\n" + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Builds a throwaway instance from the credentials and returns that instance's own Validar
        /// result. An unknown name gives Sucesso false without creating anything.
        /// </summary>
        public static InfoResult Validar(string credenciais, decimal valor)
        {
            InfoResult result = new InfoResult { Sucesso = true };

            string[] partes = credenciais.Split('|');

            Type type = Assembly.GetExecutingAssembly().GetTypes().Where(item => item.IsSubclassOf(typeof(PSP)) && item.Name.ToLower() == partes[0].Trim().ToLower()).FirstOrDefault();
            if (type == null)
            {
                result.Sucesso = false;
                result.Mensagem = "PSP: " + partes[0] + " não implementado, ou não disponível!";
            }
            else
            {
                // criando a config para o PSP informado
                PSP psp = (PSP)Activator.CreateInstance(type);

                Credenciais(credenciais, psp);

                result = psp.Validar(valor);
            }
            return result;
        }

        /// <summary>
        /// Created on first read through OnCriarEditor and linked back to this instance. A null
        /// result is not cached, so the next read tries again.
        /// </summary>
        public ConfigEditor Editor
        {
            get
            {
                if (fEditor == null)
                {
                    fEditor = OnCriarEditor();
                    if (fEditor != null)
                        fEditor.PSP = this;
                }
                return fEditor;
            }
        }

        private static string GetVersaoAtual()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // Pads the minor and build parts of the assembly version; for example, version 1.2.3
            // gives "1.02.003".
            return string.Format("{0}.{1:00}.{2:000}", version.Major, version.Minor, version.Build);
        }

        /// <summary>
        /// Produces "ClassName|version|Prop:=value|…" for each PSPAttribute property, in the order
        /// reflection returns them. A null value is written as "Prop:=".
        /// </summary>
        public static string Credenciais(PSP psp)
        {
            List<string> valores = new List<string>();
            valores.Add(psp.GetType().Name);
            valores.Add(GetVersaoAtual());

            psp.GetType().GetProperties().Where(info => Attribute.IsDefined(info, typeof(PSPAttribute))).ToList().ForEach(info => valores.Add(string.Format("{0}:={1}", info.Name, info.GetValue(psp, null))));

            return string.Join("|", valores.ToArray());
        }

        /// <summary>
        /// Reads the form that the other overload writes. Fields without ":=" (the class name and
        /// version) are skipped, and names match properties case-insensitively. When a name appears
        /// twice, the first field wins; properties with no field keep their value.
        /// Convert.ChangeType turns "True" into a bool, and a value that fails to convert leaves
        /// its property unchanged. A '|' inside a value would cut it, because the whole string is
        /// split on '|' first.
        /// </summary>
        public static void Credenciais(string credenciais, PSP psp)
        {
            string[] partes = credenciais.Split('|');

            // Each field is split once, into name and value, so a value may hold ":=". A field like
            // "a:=" gives an empty Valor.
            var query = partes.Where(parte => parte.Contains(":=")).Select(parte => parte.Split(new string[] { ":=" }, 2, StringSplitOptions.None)).Select(item => new { Nome = item[0], Valor = item[1] }); 

            foreach (PropertyInfo info in psp.GetType().GetProperties().Where(info => Attribute.IsDefined(info, typeof(PSPAttribute))))
            {
                var parametro = query.Where(item => item.Nome.Trim().ToLower() == info.Name.ToLower()).FirstOrDefault();
                if (parametro != null)
                {
                    try
                    {
                        info.SetValue(psp, Convert.ChangeType(parametro.Valor, info.PropertyType));
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                }
            }
        }

        protected string Base64Encode(string plainText) 
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Sends the request up to five times while StatusCode is 0, which means no HTTP response
        /// arrived. Between tries it waits about 300 ms in 10 ms steps, pumping window messages so
        /// the UI keeps responding. The last response is returned even if its status is still 0.
        /// </summary>
        protected IRestResponse Execute(RestClient client, RestRequest request)
        {
            IRestResponse response = null;

            for (int i=0; i<5; i++)
            {
                response = client.Execute(request);
                if (response.StatusCode != 0)
                    break;

                for (int j = 0; j < 30; j++)
                {
                    System.Threading.Thread.Sleep(10);
                    Application.DoEvents();
                }
            }
            return response;
        }
    }

    /// <summary>
    /// Adds ClientID and ClientSecret as credential-string fields for bank subclasses. TestePix
    /// lets them check API access without making a charge.
    /// </summary>
    public abstract class PixBanco : PSP
    {
        [PSPAttribute]
        public string ClientID { get; set; }

        [PSPAttribute]
        public string ClientSecret { get; set; }

        public abstract InfoResult TestePix();
    }
}
