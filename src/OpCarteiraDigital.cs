/*
 * Runs Pix receipts and refunds from text commands, each returning a "Status|detail" string such
 * as "Sucesso|123" or "Erro|message". Executar parses a command string. A "name:=value" command
 * sets a property, a "name.Get" command reads one, and a "name:arg" command runs Configurar,
 * Receber or Devolver. Configurar loads Credenciais from Tabela_Pgto, and Valor and Mensagem are
 * set before Receber is run. Receber validates the credentials and value, builds and initializes a
 * PSP, stores it in Util and opens FormPixRecebimento with this instance as Carteiras. Criar and
 * Aguardar read Util, so they depend on Receber having set it.
 */
using System;
using System.Data;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace Garlavel
{
    /// <summary>
    /// Event data carrying a number of seconds in Segundos.
    /// </summary>
    public class EsperaEventArgs : EventArgs
    {
        public int Segundos { get; set; }
    }

    public class OpCarteiraDigital : Garlavel.ExBase
    {
        private System.ComponentModel.IContainer components = null;
        private AxXtremeCommandBars.AxCommandBars axCommandBars;

        public string Credenciais { get; set; }
        public string Mensagem { get; set; }
        public decimal Valor { get; set; }
        public string NomePgto { get; set; }
        /// <summary>
        /// Assigned only by Receber; Criar and Aguardar read Chave and call Receber on it, so both
        /// need a prior Receber on this instance.
        /// </summary>
        public PSP Util { get; set; }

        public OpCarteiraDigital()
        {
            InitializeComponent();
        }

        protected override void OnSetHost()
        {
            base.OnSetHost();

            // Makes the host window resizable with minimize and maximize buttons and an empty
            // caption.
            Config.FixedSizeForm = false;
            Config.MinButton = true;
            Config.MaxButton = true;
            Config.Caption = "";
        }

        public string Receber()
        {
            // Credentials and value are checked before any PSP is created, so a failed check
            // returns "Erro|" without calling Factory.
            InfoResult validacao = PSP.Validar(Credenciais, Valor);
            if (!validacao.Sucesso)
                return "Erro|" + validacao.Mensagem;

            ItemResult<PSP> resultado = PSP.Factory(Credenciais);
            if (!resultado.Sucesso)
                return "Erro|" + resultado.Mensagem;

            // Stored before Inicializar so the dialog opened below can reach the provider through
            // Carteiras.
            Util = resultado.Dados;

            string retorno = string.Empty;

            try
            {
                var inicializacao = resultado.Dados.Inicializar();
                if (inicializacao.Sucesso)
                {
                    using (FormPixRecebimento form = new FormPixRecebimento())
                    {
                        form.Carteiras = this;

                        // OK returns the NSU from the form; any other result returns "Cancelado|"
                        // with the form's message.
                        if (TemaUtil.ShowDialog(form, null) == DialogResult.OK)
                            retorno = "Sucesso|" + form.NSU;
                        else
                            retorno = "Cancelado|" + form.Mensagem;
                    }
                }
                else
                {
                    retorno = "Erro|" + inicializacao.Mensagem;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from Inicializar or from the dialog are turned into an "Erro|" result
                // instead of reaching the caller.
                retorno = "Erro|Erro ao inicializar o PSP: " + ex.Message;
            }

            return retorno;
        }

        public string Devolver(string nsu)
        {
            // Builds its own PSP from Credenciais and leaves Util unchanged; the refund amount is
            // the current Valor, not a stored one.
            ItemResult<PSP> resultado = PSP.Factory(Credenciais);
            if (!resultado.Sucesso)
                return "Erro|" + resultado.Mensagem;

            string retorno = "";

            try
            {
                var inicializacao = resultado.Dados.Inicializar();

                if (inicializacao.Sucesso)
                {
                    var devolucao = resultado.Dados.Devolver(nsu, Valor);
                    if (devolucao.Sucesso)
                        retorno = "Sucesso|";
                    else
                        retorno = "Erro|" + devolucao.Mensagem;
                }
                else
                {
                    retorno = "Erro|" + inicializacao.Mensagem;
                }
            }
            catch (Exception ex)
            {
                retorno = "Erro|" + ex.Message;
            }

            return retorno;
        }

        public PixCobranca Criar(int qrCodeTamanho)
        {
            PixCobranca cobranca = new PixCobranca();

            // "N" formats the Guid as 32 hex digits with no dashes, and the first 25 of them are
            // kept as the transaction id.
            cobranca.Txid = Guid.NewGuid().ToString("N").Substring(0, 25);

            // The licensed name is trimmed, upper-cased and stripped of accents, then cut to 25
            // characters, so a 30-character name keeps only its first 25.
            string empresaNome = StringUtil.SemAcentos(HostInfo.LicNome.Trim().ToUpper());

            if (empresaNome.Length > 25)
                empresaNome = empresaNome.Substring(0, 25);

            string empresaCidade = StringUtil.SemAcentos(HostInfo.LicCidade.Trim().ToUpper());

            Cobranca c = new Cobranca(Util.Chave);
            // The amount is written as text with exactly two decimal places.
            c.Valor.Original = Valor.ToString("0.00");

            // The payload combines the transaction id and the merchant name and city; its string
            // form is the copy-and-paste code, and the QR image is rendered from that same string
            // at the requested size.
            Payload payload = c.ToPayload(cobranca.Txid, new Merchant(empresaNome, empresaCidade));

            cobranca.QrCodeString = payload.GenerateStringToQrCode();

            cobranca.QrCodeImage = new CodeQrCode().Generate(cobranca.QrCodeString, qrCodeTamanho);

            return cobranca;
        }

        public PixPagamento Aguardar(PixCobranca cobranca)
        {
            // Starts as a failure, so any path that does not match the condition below reports
            // Sucesso false.
            PixPagamento pagamento = new PixPagamento() {  Sucesso = false };

            // The first two arguments are passed empty; the key, message, value and this charge's
            // txid identify the payment to query.
            InfoResult recebimento = Util.Receber("", "", Util.Chave, Mensagem, Valor, cobranca.Txid);
            pagamento.Mensagem = recebimento.Mensagem;

            // Success is reported when the provider confirms receipt or when the Program flag is
            // set; in both cases NSU takes the result's Codigo.
            if (recebimento.Sucesso || Program.bSair_Timer_Continuar_Aguardando_Nao)
            {
                pagamento.Sucesso = true;
                pagamento.NSU = recebimento.Codigo;
            }
            else
            {
                pagamento.Mensagem = recebimento.Mensagem;
            }

            return pagamento;
        }

        public string Configurar(int id)
        {
            // Cleared first, so any failed lookup leaves Credenciais empty.
            Credenciais = string.Empty;

            using (DbSql sql = new DbSql(Config))
            {
                var ret = sql.FillResult(@"SELECT Descricao, Credenciais FROM Tabela_Pgto WHERE Codigo = " + id.ToString(), null);

                // Requires the query to succeed and return at least one row; only the first row is
                // read.
                if (ret.Sucesso && ret.Dados.Rows.Count > 0)
                {
                    Credenciais = ret.Dados.Rows[0][@"Credenciais"].ToString();

                    if (String.IsNullOrEmpty(Credenciais))
                    {
                        // A row whose credentials are empty counts as an error, and NomePgto is
                        // then left as it was.
                        return string.Format("Erro|Não foi possível carregar as credenciais da Forma de Pagamento [{0}].", ret.Dados.Rows[0]["Descricao"]);
                    }
                    else
                        NomePgto = ret.Dados.Rows[0][@"Descricao"].ToString();
                }
                else
                    return string.Format("Erro|Não foi possível encontrar a Forma de Pagamento código [{0}]!", id);
            }

            return "Sucesso";
        }

        protected override void OnInitInterface()
        {
            // The theme base path comes from the database file's folder and must be set before
            // Configurar and SetTema load the theme.
            TemaUtil.BasePath = Path.GetDirectoryName(Config.DbArquivo);

            TemaUtil.Configurar(axCommandBars);
            TemaUtil.SetTema(Config.TemaAtual);

            this.axCommandBars.VisualTheme = TemaUtil.Atual.VisualTheme;

            // Método para atualizar o Layout de todos os controles da interface.
            TemaUtil.UpdateControlsLayout(this);
        }

        /// <summary>
        /// The id argument is not used; this only runs the interface setup.
        /// </summary>
        public void Testar(int id)
        {
            OnInitInterface();
        }

        public string Executar(string parametros)
        {
            string retorno = string.Empty;

            // A null command is treated as empty, and an empty command falls through every branch
            // and returns an empty string.
            if (parametros == null)
                parametros = string.Empty;

            string[] prms = null;

            // ":=" is tested before ":" because every assignment also contains ":"; the split is
            // limited to 2 parts, so a value may itself contain ":=".
            if (parametros.Contains(@":="))
            {
                prms = parametros.Split(new string[] { ":=" }, 2, StringSplitOptions.None);

                switch (prms[0].ToUpper())
                {
                    case "VALOR":
                        // An empty value becomes 0. Dots become commas before conversion, so
                        // "12.50" is converted as "12,50".
                        if (String.IsNullOrEmpty(prms[1])) prms[1] = @"0";
                        Valor = Convert.ToDecimal(prms[1].Replace(".", ","));
                        break;
                    case "MENSAGEM":
                        Mensagem = prms[1];
                        break;
                    default:
                        // Any other name goes to reflection, so "NomePgto:=abc" sets NomePgto;
                        // unknown names are ignored.
                        SetPropertyValue(prms[0], prms[1]);
                        break;
                }
            }
            else if (parametros.Trim().ToUpper().EndsWith(@".GET"))
            {
                // "Valor.Get" yields "Valor" as the property name; only the text before the first
                // dot is used.
                prms = parametros.Split('.');
                retorno = GetPropertyValue(prms[0]);
            }
            else if (parametros.Contains(@":"))
            {
                // Limited to 2 parts, so "DEVOLVER:abc" passes "abc" to Devolver. RECEBER needs
                // the colon even though its argument is ignored.
                prms = parametros.Split(new string[] { @":" }, 2, StringSplitOptions.None);

                switch (prms[0].ToUpper())
                {
                    case "RECEBER":
                        retorno = this.Receber();
                        break;

                    case "DEVOLVER":
                        retorno = this.Devolver(prms[1]);
                        break;

                    case "CONFIGURAR":
                        // The argument must be an integer; any other text makes Convert.ToInt32
                        // throw out of Executar.
                        retorno = this.Configurar(Convert.ToInt32(prms[1]));
                        break;

                    default:

                        // An unknown command shows a message box and returns an empty string.
                        MessageBox.Show(@"Comando não implementado, ou definido errado: " + parametros, @"Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        break;
                }
            }

            return retorno;
        }

        /// <summary>
        /// Sets a public property by exact name. String values default to empty and empty booleans
        /// to false. Floats go through cFloat, and every other type goes through
        /// Convert.ChangeType. A name that matches no property is ignored.
        /// </summary>
        void SetPropertyValue(string propertyName, object value)
        {
            PropertyInfo pi = this.GetType().GetProperty(propertyName);
            if (pi != null)
            {
                if (pi.PropertyType.Equals(typeof(string)))
                {
                    if (value == null)
                        value = string.Empty;

                    pi.SetValue(this, value.ToString(), null);
                    return;
                }

                if (pi.PropertyType.Equals(typeof(bool)))
                {
                    if (value == null || String.IsNullOrEmpty(value.ToString()))
                        value = "false";

                    pi.SetValue(this, Convert.ToBoolean(value), null);
                    return;
                }

                if (pi.PropertyType.Equals(typeof(float)))
                {
                    float valor = cFloat(value.ToString());
                    pi.SetValue(this, valor, null);
                    return;
                }

                pi.SetValue(this, Convert.ChangeType(value, pi.PropertyType), null);
            }
        }

        /// <summary>
        /// Swaps dots for commas before conversion, so "1.5" is parsed as "1,5".
        /// </summary>
        float cFloat(string value)
        {
            return Convert.ToSingle(value.Replace(@".",@","));
        }

        /// <summary>
        /// Floats are returned with two decimals, so 3 becomes "3.00" or "3,00" depending on
        /// culture. Other values use ToString. Nulls and unknown names return an empty string.
        /// </summary>
        string GetPropertyValue(string propertyName)
        {
            string ret = string.Empty;
            PropertyInfo pi = this.GetType().GetProperty(propertyName);
            if (pi != null)
            {
                if (pi.PropertyType.Equals(typeof(float)))
                {
                    object value = pi.GetValue(this, new object[] { });
                    if (value != null)
                        ret = Convert.ToSingle(value).ToString("0.00");
                    else
                        ret = @"0";
                }
                else
                {
                    object value = pi.GetValue(this, new object[] { });
                    if (value != null) 
                        ret = value.ToString();
                }
            }
            return ret;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OpCarteiraDigital));
            this.axCommandBars = new AxXtremeCommandBars.AxCommandBars();
            ((System.ComponentModel.ISupportInitialize)(this.axCommandBars)).BeginInit();
            this.SuspendLayout();
            // 
            // axCommandBars
            // 
            this.axCommandBars.Enabled = true;
            this.axCommandBars.Location = new System.Drawing.Point(63, 63);
            this.axCommandBars.Name = "axCommandBars";
            this.axCommandBars.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axCommandBars.OcxState")));
            this.axCommandBars.Size = new System.Drawing.Size(24, 24);
            this.axCommandBars.TabIndex = 5;
            // 
            // OpCarteiraDigital
            // 
            this.Controls.Add(this.axCommandBars);
            this.Name = "CobrancaPix";
            ((System.ComponentModel.ISupportInitialize)(this.axCommandBars)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
