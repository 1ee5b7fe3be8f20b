/*
 * Marks a property with a name. IsDefined tests for the attribute directly on a property, and a
 * property can carry it at most once.
 */
namespace Garlavel {
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
    [ComVisible(false)]
    public class DbChaveAttribute : Attribute
    {
        private string fName;

        public DbChaveAttribute(string name) { this.fName = name; }

        public static bool IsDefined(PropertyInfo info) { return Attribute.IsDefined(info, typeof(DbChaveAttribute)); }

        public string Name { get { return this.fName; } }
    }
}
