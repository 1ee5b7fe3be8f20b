using System.Windows.Forms;

namespace Garlavel {
    /// <summary>
    /// The host's settings. Caption, Alterado, MaxButton, MinButton and FixedSizeForm are written
    /// through to the host (and kept here for a host without them); Parametros is kept here only.
    /// </summary>
    public class DbConfig : HostInfo {
        private string fParametros = null;
        private string fCaption = "";
        private bool fAlterado = false;
        private bool fMaxButton = false;
        private bool fMinButton = false;
        private bool fFixedSizeForm = false;

        public DbConfig(Control host) : base(host) {
        }

        public string Parametros {
            get {
                return fParametros;
            }
            set {
                fParametros = value;
            }
        }

        public string Caption {
            get {
                return Existe("Caption") ? LerTexto("Caption") : fCaption;
            }
            set {
                fCaption = value;
                Escrever("Caption", value);
            }
        }

        public bool Alterado {
            get {
                return Existe("Alterado") ? LerLogico("Alterado") : fAlterado;
            }
            set {
                fAlterado = value;
                Escrever("Alterado", value);
            }
        }

        public bool MaxButton {
            get {
                return Existe("MaxButton") ? LerLogico("MaxButton") : fMaxButton;
            }
            set {
                fMaxButton = value;
                Escrever("MaxButton", value);
            }
        }

        public bool MinButton {
            get {
                return Existe("MinButton") ? LerLogico("MinButton") : fMinButton;
            }
            set {
                fMinButton = value;
                Escrever("MinButton", value);
            }
        }

        public bool FixedSizeForm {
            get {
                return Existe("FixedSizeForm") ? LerLogico("FixedSizeForm") : fFixedSizeForm;
            }
            set {
                fFixedSizeForm = value;
                Escrever("FixedSizeForm", value);
            }
        }

        public int IdUsuario {
            get {
                return LerInteiro("IdUsuario");
            }
        }

        public string DbArquivo {
            get {
                return LerTexto("DbArquivo");
            }
        }

        public int TemaAtual {
            get {
                return LerInteiro("TemaAtual");
            }
        }

        public string LicCNPJ {
            get {
                return LerTexto("LicCNPJ");
            }
        }

        /// <summary>
        /// 0 Jet OLEDB on DbArquivo, 1 SQL Server, 2 MySql.
        /// </summary>
        public int DbTipo {
            get {
                return LerInteiro("DbTipo");
            }
        }

        public string DbServidor {
            get {
                return LerTexto("DbServidor");
            }
        }

        public string DbDatabase {
            get {
                return LerTexto("DbDatabase");
            }
        }

        public string DbUsuario {
            get {
                return LerTexto("DbUsuario");
            }
        }

        public string DbSenha {
            get {
                return LerTexto("DbSenha");
            }
        }
    }
}
