/*
 * Picks the fields of a DbSqlRow that match the primary key columns of a DataTable. It reports
 * whether any of them is auto-increment and whether all of them have values.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Garlavel {
    public class DbUniqueFields {
        private List<DbSqlField> fFields = null;
        private string[] fArrayFieldName = null;

        /// <summary>
        /// Created on first read, so Fields is never null.
        /// </summary>
        public List<DbSqlField> Fields {
            get {
                if (fFields == null) {
                    fFields = new List<DbSqlField>();
                }
                return fFields;
            }
        }
        public string[] ArrayFieldName {
            get {
                if (fArrayFieldName == null) {
                    fArrayFieldName = new string[] { };
                }
                return fArrayFieldName;
            }
        }
        /// <summary>
        /// The row's indexer ignores case and returns null for absent names, so primary key columns
        /// missing from the row are simply skipped.
        /// </summary>
        public DbUniqueFields(DbSqlRow row, DataTable model) {
            Fields.AddRange(
                model.PrimaryKey.Where((item) => ((row[item.ColumnName] != null)) ).Select((item) => row[item.ColumnName])
                );
            fArrayFieldName = Fields.Select((item) => item.FieldName).ToArray();
        }

        public bool AutoIncrement {
            get {
                return Fields.FirstOrDefault((DbSqlField f)=>f.AutoIncrement) != null;
            }
        }

        /// <summary>
        /// An empty set counts as having no value. Otherwise every field must pass, so a key of
        /// (ID=5, SEQ=0) with int types gives false.
        /// </summary>
        public bool HasValue() {
            var result = Fields.Count > 0;
            foreach (var field in Fields) {
                result = result && field.HasValue();
            }
            return result;
        }

    }
}
