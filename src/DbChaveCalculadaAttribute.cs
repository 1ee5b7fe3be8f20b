/*
 * Marks a property as a calculated key. DbTabelaDef records it as the key property and gives it
 * DbCampoChaves.Calculada.
 */
namespace Garlavel {

    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DbChaveCalculadaAttribute : Attribute
    {
        private bool fAutoIncrement;
        private string fName;


        /// <summary>
        /// The parameterless and named constructors both chain to this(true), so AutoIncrement is
        /// true unless the bool constructor receives false.
        /// </summary>
        public DbChaveCalculadaAttribute()
            : this(true) {
        }

        public DbChaveCalculadaAttribute(string name)
            : this(true) {
            this.fName = name;
        }

        public DbChaveCalculadaAttribute(bool autoIncrement) { this.fAutoIncrement = autoIncrement; }

        public static bool IsDefined(PropertyInfo info) { return Attribute.IsDefined(info, typeof(DbChaveCalculadaAttribute)); }

        public bool AutoIncrement { get { return this.fAutoIncrement; } }

        public string Name { get { return this.fName; } }
    }
}
