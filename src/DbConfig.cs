/*
 * Exposes the host's settings as typed properties, each reading or writing through the inherited
 * HostInfo helpers with a key equal to the property name. Only the five window and state flags
 * have setters; the user, database, theme and license values are read-only here. DbSql reads
 * DbTipo, DbArquivo, DbServidor, DbDatabase, DbUsuario and DbSenha from this class to choose a
 * provider and build its connection string.
 */
using System.Windows.Forms;

namespace Garlavel {
    /// <summary>
    /// The host's settings. Caption, Alterado, MaxButton, MinButton and FixedSizeForm are written
    /// through to the host; Parametros is kept here only.
    /// </summary>
    public class DbConfig : HostInfo {
        /// <summary>
        /// Backing field for Parametros; null until assigned and never passed to the host.
        /// </summary>
        private string fParametros = null;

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
                // The getter keeps no copy of its own; each read calls LerTexto with the key
                // again.
                return LerTexto("Caption");
            }
            set {
                Escrever("Caption", value);
            }
        }

        public bool Alterado {
            get {
                return LerLogico("Alterado");
            }
            set {
                Escrever("Alterado", value);
            }
        }

        public bool MaxButton {
            get {
                return LerLogico("MaxButton");
            }
            set {
                Escrever("MaxButton", value);
            }
        }

        public bool MinButton {
            get {
                return LerLogico("MinButton");
            }
            set {
                Escrever("MinButton", value);
            }
        }

        public bool FixedSizeForm {
            get {
                return LerLogico("FixedSizeForm");
            }
            set {
                Escrever("FixedSizeForm", value);
            }
        }

        public int IdUsuario {
            get {
                // No setter, so this class never writes IdUsuario back.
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
                // DbSql throws NotSupportedException for any other value when it first needs the
                // provider.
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
                // DbSql adds this as the Jet database password when non-empty, or pairs it with
                // DbUsuario as the SQL Server or MySql login.
                return LerTexto("DbSenha");
            }
        }
    }
}
