/*
 * Gathers DbSqlField objects for one table, keyed by upper-cased column name, so reading or adding
 * a field ignores case. The typed Add overloads create a field or overwrite the value of an
 * existing one.
 */
using System;
using System.Collections.Generic;

namespace Garlavel {
    public class DbSqlRow {
        private string fTableName = null;
        private bool fSingle = false;
        /// <summary>
        /// Keys are always upper-cased, which is why both Add paths and the indexer call ToUpper
        /// before touching the dictionary.
        /// </summary>
        private Dictionary<string, DbSqlField> fFields = new Dictionary<string, DbSqlField>();

        public DbSqlRow(string tableName) {
            fTableName = tableName;
        }
        public string TableName {
            get {
                return fTableName;
            }
        }

        /// <summary>
        /// DbTabelaDef copies its Unico() result here before handing the row on.
        /// </summary>
        public bool Single {
            get {
                return fSingle;
            }
            set {
                fSingle = value;
            }
        }

        public IEnumerable<DbSqlField> Fields {
            get {
                return fFields.Values;
            }
        }

        /// <summary>
        /// Uses Dictionary.Add, so a second field with the same name in any case throws
        /// ArgumentException. The field keeps its FieldName as given, while only the key is
        /// upper-cased.
        /// </summary>
        public DbSqlField Add(DbSqlField field) {
            fFields.Add(field.FieldName.ToUpper(), field);
            return field;
        }

        /// <summary>
        /// When the name already exists, only Value is replaced; the DataType and complementar flag
        /// of the first Add stay. A new field records typeof(T) as its DataType, which drives
        /// HasValue and GetIntValue.
        /// </summary>
        private DbSqlField Add<T>(string fieldName, T value, bool complementar) {
            DbSqlField result = null;
            fieldName = fieldName.ToUpper();
            if (fFields.ContainsKey(fieldName)) {
                result = fFields[fieldName];
                fFields[fieldName].Value = value;
            } else {
                result = new DbSqlField(fieldName, value, typeof(T), complementar);
                fFields.Add(fieldName, result);
            }
            return result;
        }

        public DbSqlField Add(string fieldName, int value, bool complementar=false) {
            return Add<int>(fieldName, value, complementar);
        }

        public DbSqlField Add(string fieldName, string value, bool complementar = false) {
            return Add<string>(fieldName, value, complementar);
        }

        public DbSqlField Add(string fieldName, bool value, bool complementar = false) {
            return Add<bool>(fieldName, value, complementar);
        }

        public DbSqlField Add(string fieldName, DateTime value, bool complementar = false) {
            return Add<DateTime>(fieldName, value, complementar);
        }

        public DbSqlField Add(string fieldName, DateTime? value, bool complementar = false) {
            return Add<DateTime?>(fieldName, value, complementar);
        }

        /// <summary>
        /// Enums are stored as their int value with DataType int, so HasValue treats 0 as "no
        /// value".
        /// </summary>
        public DbSqlField Add(string fieldName, Enum value, bool complementar = false) {
            return Add<int>(fieldName, Convert.ToInt32(value), complementar);
        }

        public DbSqlField Add(string fieldName, decimal value, bool complementar = false) {
            return Add<decimal>(fieldName, value, complementar);
        }

        /// <summary>
        /// Returns null when the name is absent instead of throwing; DbUniqueFields relies on this
        /// to skip columns.
        /// </summary>
        public DbSqlField this[string fieldName] {
            get {
                fieldName = fieldName.ToUpper();
                if (fFields.ContainsKey(fieldName)) {
                    return fFields[fieldName];
                }
                return null;
            }
        }
    }
}
