/*
 * Carries one column for a DbSqlRow: its name, its value, the declared .NET type, its key kind and
 * flags. HasValue and GetIntValue read the value according to that declared type, not the runtime
 * type of the value.
 */
using System;

namespace Garlavel {
    public class DbSqlField {
        private bool fComplementar = false;
        private Type fDataType = null;
        private string fFieldName = null;
        private object fValue = null;
        private bool fAutoIncrement = false;
        public DbSqlField(string fieldName, object value, Type dataType, bool complementar) {
            // DBNull is stored as null, so the getters only need to test for null.
            if (value == DBNull.Value) { 
                value = null; 
            }
            fFieldName = fieldName;
            fValue = value;
            fDataType = dataType;
            fComplementar = complementar;
        }

        public DbCampoChaves Chave {
            get;
            set;
        }

        public bool Complementar {
            get {
                return fComplementar;
            }
        }

        public Type DataType {
            get {
                return fDataType;
            }
        }

        public string FieldName {
            get {
                return fFieldName;
            }
            set {
                fFieldName = value;
            }
        }

        public object Value {
            get {
                return fValue;
            }
            set {
                fValue = value;
            }
        }

        public bool AutoIncrement {
            get {
                return fAutoIncrement;
            }
            set {
                fAutoIncrement = value;
            }
        }

        /// <summary>
        /// For int or long, only a value above zero counts, so 0, a negative number or null means
        /// the column has no value yet. Any other type counts when its text is non-empty; null
        /// formats as "", so a null DateTime? gives false, while a bool is always true.
        /// </summary>
        public bool HasValue() {
            if (fDataType.Equals(typeof(int)) || fDataType.Equals(typeof(long))) {
                if ((Value == null) || (Value == DBNull.Value)) { return false; }
                return Convert.ToInt64(Value) > 0;
            } else {
                return !string.IsNullOrEmpty(string.Format("{0}", Value));
            }
    }

        /// <summary>
        /// Returns 0 for non-integer types, for null, and for text int cannot parse. For example,
        /// an Int64 of 3000000000 gives 0, because TryParse fails and sets the result to 0.
        /// </summary>
        public int GetIntValue() {
            int result = 0;
            if ((DataType == typeof(Int16)) || (DataType == typeof(Int32)) || (DataType == typeof(UInt32)) || (DataType == typeof(Int64)) || (DataType == typeof(UInt64))) {
                if ((Value != null) && (Value != DBNull.Value)) {
                    int.TryParse(Value.ToString(), out result);
                }
            }
            return result;
        }
    }
}
