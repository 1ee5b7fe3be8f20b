/*
 * Gives a property a size that DbTamanhoAttribute.GetTamanho reports and gravarLinha uses to cut
 * strings that are too long.
 */
namespace Garlavel {
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property)]
    public class DbTamanhoAttribute : Attribute
    {
        private int fTamanho;

        /// <summary>
        /// 0 becomes 50. The parameterless constructor passes -2, which is kept, and like -1 from
        /// GetTamanho it is not positive, so no cutting happens.
        /// </summary>
        public DbTamanhoAttribute(int tamanho) { if (tamanho == 0) { tamanho = 50; } this.fTamanho = tamanho; }

        public DbTamanhoAttribute()
            : this(-2) {
        }

        public static bool IsDefined(PropertyInfo info) { return Attribute.IsDefined(info, typeof(DbTamanhoAttribute)); }

        /// <summary>
        /// Returns -1 when the property has no DbTamanhoAttribute.
        /// </summary>
        public static int GetTamanho(PropertyInfo info)
        {
            int result = -1;
            DbTamanhoAttribute attr = Attribute.GetCustomAttribute(info, typeof(DbTamanhoAttribute)) as DbTamanhoAttribute;
            if (attr != null)
            {
                result = attr.Tamanho;
            }
            return result;
        }

        public int Tamanho { get { return this.fTamanho; } }
    }
}
