using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Garlavel {
    /// <summary>
    /// Reads the host control's properties by name (ignoring case) by reflection; a property the
    /// host lacks, or a null host, reads as empty, 0 or false.
    /// </summary>
    public class HostInfo {
        private Control fHost;

        public HostInfo(Control host) {
            fHost = host;
        }

        protected Control Host {
            get {
                return fHost;
            }
        }

        public string LicNome {
            get {
                return LerTexto("LicNome");
            }
        }

        public string LicCidade {
            get {
                return LerTexto("LicCidade");
            }
        }

        public string LicUF {
            get {
                return LerTexto("LicUF");
            }
        }

        /// <summary>
        /// The host's public property of that name; the exact spelling wins over another case.
        /// </summary>
        protected PropertyInfo Propriedade(string nome) {
            if (fHost == null) {
                return null;
            }
            var propriedades = fHost.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where((p) => p.GetIndexParameters().Length == 0 && string.Equals(p.Name, nome, StringComparison.OrdinalIgnoreCase))
                .ToList();
            return propriedades.FirstOrDefault((p) => p.Name == nome) ?? propriedades.FirstOrDefault();
        }

        protected object Ler(string nome) {
            var info = Propriedade(nome);
            if (info == null || !info.CanRead) {
                return null;
            }
            try {
                return info.GetValue(fHost, null);
            } catch (Exception) {
                return null;
            }
        }

        protected string LerTexto(string nome) {
            var valor = Ler(nome);
            return valor == null ? "" : valor.ToString();
        }

        protected int LerInteiro(string nome) {
            try {
                var valor = Ler(nome);
                return valor == null ? 0 : Convert.ToInt32(valor);
            } catch (Exception) {
                return 0;
            }
        }

        protected bool LerLogico(string nome) {
            try {
                var valor = Ler(nome);
                return valor == null ? false : Convert.ToBoolean(valor);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Sets the host's property when it has a writable one; a failing setter is ignored.
        /// </summary>
        protected void Escrever(string nome, object valor) {
            var info = Propriedade(nome);
            if (info == null || !info.CanWrite) {
                return;
            }
            try {
                var tipo = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
                info.SetValue(fHost, valor == null ? null : Convert.ChangeType(valor, tipo), null);
            } catch (Exception) {
            }
        }
    }
}
