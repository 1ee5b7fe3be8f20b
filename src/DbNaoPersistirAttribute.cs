/*
 * Marker that keeps a property out of the rows gravarLinha writes, and sets DbCampo.Persistir to
 * false.
 */
namespace Garlavel {
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property)]
    public class DbNaoPersistirAttribute : Attribute
    {
        public static bool IsDefined(PropertyInfo info) { return Attribute.IsDefined(info, typeof(DbNaoPersistirAttribute)); }
    }
}
