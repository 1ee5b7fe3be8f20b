using System.Windows.Forms;

namespace Garlavel
{
    /// <summary>
    /// Host and database settings, with fixed values filled in by the constructor.
    /// </summary>
    public class TestControl : Control
    {
        /// <summary>
        /// Nome do arquivo do banco de dados (.mdb)
        /// </summary>
        public string DbArquivo { get; set; }
        /// <summary>
        /// CNPJ da empresa (sem formatação)
        /// </summary>
        public string LicCNPJ { get; set; }
        /// <summary>
        /// Tipo do banco de dados
        /// 0 - Microsoft Jet OLEDB 4.0
        /// 1 - SQL Server
        /// 2 - MySql
        /// </summary>
        public int DbTipo { get; set; }
        /// <summary>
        /// Código da unidade da empresa 
        /// </summary>
        public int IDUnidade { get; set; }
        /// <summary>
        /// Código do usuário logado
        /// </summary>
        public int IDUsuario { get; set;}
        /// <summary>
        /// Código do tema atual.
        /// </summary>
        public int TemaAtual { get; set; }
        /// <summary>
        /// Nome da empresa ou razão social.
        /// </summary>
        public string LicNome { get; set; }
        /// <summary>
        /// Cidade da empresa.
        /// </summary>
        public string LicCidade { get; set; }
        /// <summary>
        /// Versão do Garlavel.
        /// </summary>
        public string LicVersao { get; set; }
        /// <summary>
        /// Nome do servidor.
        /// </summary>
        public string DbServidor { get; set; }
        /// <summary>
        /// Nome do database.
        /// </summary>
        public string DbDatabase { get; set; }
        /// <summary>
        /// Nome do usuario para login.
        /// </summary>
        public string DbUsuario { get; set; }
        /// <summary>
        /// Senha de acesso.
        /// </summary>
        public string DbSenha { get; set; }
        /// <summary>
        /// Título do FormTransacao
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// Altera propriedade que avisa se houve alteraçãoao conteudo do programa.
        /// </summary>
        public bool Alterado { get; set; }
        /// <summary>
        /// Exibir o botão maximizar.
        /// </summary>
        public bool MaxButton { get; set; }
        /// <summary>
        /// Exibir o botão minimizar.
        /// </summary>
        public bool MinButton { get; set; }
        /// <summary>
        /// Exibir o Form em tamanho fixo.
        /// </summary>
        public bool FixedSizeForm { get; set; }
        /// <summary>
        /// Parametros passados na chamada do programa.
        /// </summary>
        public string Parametros { get; set; }
        /// <summary>
        /// Indica se usa unidades de negocios.
        /// </summary>
        public bool UsaUN { get; set; }

        /// <summary>
        /// DbTipo 0 selects Microsoft Jet OLEDB 4.0 per its property comment, so DbArquivo names
        /// the database file and DbServidor, DbDatabase and DbUsuario are left unset. Properties
        /// not set here keep their defaults: strings null, bools false, ints 0. That means Caption,
        /// Parametros and the form-button flags start empty or false.
        /// </summary>
        public TestControl()
        {
            LicNome = "Empresa Exemplo Ltda";
            LicCidade = "Porto Alegre";
            LicVersao = "9.00.000";
            DbTipo = 0;
            IDUnidade = 1;
            IDUsuario = 2000009;
            TemaAtual = 2899;
            DbSenha = "SENHA_DO_BANCO";
            DbArquivo = @"C:\ProjetoGarlavel\Projeto10\Garlavel\PDV\Garlavel.mdb";
            LicCNPJ = "00000000000000";
        }
    }
}
