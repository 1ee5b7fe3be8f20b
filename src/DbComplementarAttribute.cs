/*
 * Marks a property whose value gravarLinha flags as complementar in the row and copies back from
 * the row after a write.
 */
namespace Garlavel {

    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DbComplementarAttribute : Attribute
    {
        /// <summary>
        /// No constructor or setter changes this, so Complementar always reads 1000000.
        /// </summary>
        private int fComplementar = 1000000;

        public static bool IsDefined(PropertyInfo info) { return Attribute.IsDefined(info, typeof(DbComplementarAttribute)); }

        public int Complementar { get { return this.fComplementar; } }
    }

}
