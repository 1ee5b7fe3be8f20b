/*
 * Holds the description of one mapped property that DbTabelaDef builds by reflection: its key
 * kind, size, type and whether it is persisted.
 */
namespace Garlavel {
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class DbCampo
    {
        public bool Autocontador { get; set; }

        public PropertyInfo Info { get; set; }

        public DbCampoChaves Chave { get; set; }

        public string Nome { get; set; }

        public bool Persistir { get; set; }

        /// <summary>
        /// -1 when the property has no DbTamanhoAttribute. Only positive sizes make gravarLinha cut
        /// string values.
        /// </summary>
        public int Tamanho { get; set; }

        public Type Tipo { get; set; }
    }
}
