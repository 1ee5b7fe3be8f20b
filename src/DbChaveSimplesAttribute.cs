/*
 * Marks a property as a simple key. DbTabelaDef records it as the key property and copies its
 * AutoIncrement flag into DbCampo.Autocontador and DbSqlField.AutoIncrement.
 */
namespace Garlavel {

    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DbChaveSimplesAttribute : Attribute
    {
        private bool fAutoIncrement;
        private string fName;

        /// <summary>
        /// The parameterless and named constructors both chain to this(true), so AutoIncrement is
        /// true unless the bool constructor receives false.
        /// </summary>
        public DbChaveSimplesAttribute()
            : this(true) {
        }

        public DbChaveSimplesAttribute(string name)
            : this(true) {
            this.fName = name;
        }

        public DbChaveSimplesAttribute(bool autoIncrement) { this.fAutoIncrement = autoIncrement; }

        public static bool IsDefined(PropertyInfo info) { return Attribute.IsDefined(info, typeof(DbChaveSimplesAttribute)); }

        public bool AutoIncrement { get { return this.fAutoIncrement; } }

        public string Name { get { return this.fName; } }
    }
}
