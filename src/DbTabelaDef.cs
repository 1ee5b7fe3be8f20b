/*
 * Maps a subclass's public properties to the columns of a table whose name is, by default, the
 * class name. Property metadata is built lazily on first access to Campos or Infos and cached for
 * the object's life, together with the key and complementar properties. Load methods build SELECT
 * text, copy columns whose names match properties, and turn DBNull into null. Gravar, INSERT and
 * UPDATE all go through gravarLinha, which cuts oversized strings, builds a DbSqlRow, hands it to
 * a callback and reads the key back. Excluir deletes by the recorded key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Garlavel {
    public class DbTabelaDef {
        private List<DbCampo> fCampos = new List<DbCampo>();
        private List<PropertyInfo> fInfos = new List<PropertyInfo>();
        /// <summary>
        /// Set only by atualizaCampos; when several properties carry key attributes, the last one
        /// in reflection order wins.
        /// </summary>
        private PropertyInfo fKeyInfo = null;
        private PropertyInfo fComplementarInfo = null;
        /// <summary>
        /// Used by instance methods and Excluir, but the static loaders build their SQL from
        /// typeof(T).Name, so an override here does not reach them.
        /// </summary>
        public virtual string GetNome() {
            return this.GetType().Name;
        }

        public IEnumerable<DbCampo> Campos {
            get {
                atualizaCampos();
                return fCampos;
            }
        }

        public IEnumerable<PropertyInfo> Infos {
            get {
                atualizaCampos();
                return fInfos;
            }
        }

        /// <summary>
        /// Copied into DbSqlRow.Single by gravarLinha.
        /// </summary>
        public virtual bool Unico() {
            return false;
        }

        /// <summary>
        /// Matches the name exactly, with case, and returns null when no property has it.
        /// </summary>
        public DbCampo this[string name] {
            get {
                return Campos.FirstOrDefault((DbCampo f)=>f.Nome == name);
            }
        }

        private void atualizaCampos() {

            // The filled list doubles as the "already built" flag. A class with no own properties
            // is rescanned on each access, which adds nothing.
            if (fCampos.Count > 0) { return; }

            // Only properties declared by the runtime class itself are taken. This leaves out
            // DbTabelaDef's own Campos and Infos, and also anything inherited from an intermediate
            // base class.
            fInfos.AddRange(
                GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where((PropertyInfo f)=> f.DeclaringType.Equals(GetType()))
                );

            foreach (var info in fInfos) {
                bool autoincrement = false;
                if (info.IsDefined(typeof(DbChaveSimplesAttribute)) || info.IsDefined(typeof(DbChaveCalculadaAttribute))) {
                    fKeyInfo = info;
                }
                if (info.IsDefined(typeof(DbComplementarAttribute))) {
                    fComplementarInfo = info;
                }
                
                DbCampoChaves chaves = DbCampoChaves.Nenhuma;
                // The simple key is checked first, so a property carrying both key attributes is
                // treated as Simples.
                if (info.IsDefined(typeof(DbChaveSimplesAttribute))) {
                    var attr = info.GetCustomAttributes(typeof(DbChaveSimplesAttribute), true).FirstOrDefault() as DbChaveSimplesAttribute;
                    if (attr != null && attr.AutoIncrement) {
                        autoincrement = true;
                    }
                    chaves = DbCampoChaves.Simples;
                } else if (info.IsDefined(typeof(DbChaveCalculadaAttribute))) {
                    chaves = DbCampoChaves.Calculada;
                }

                fCampos.Add(
                    new DbCampo() { Info = info, Nome = info.Name, Tipo = info.PropertyType, Chave = chaves, Persistir = !info.IsDefined(typeof(DbNaoPersistirAttribute)), Tamanho = DbTamanhoAttribute.GetTamanho(info), Autocontador = autoincrement } 
                    );
            }
        }

        public override string ToString() {
            return GetNome();
        }

        /// <summary>
        /// With no ORDER BY, the database decides which row is first. Returns false and leaves
        /// properties as they were when the table is empty. Values are assigned without conversion,
        /// so the column type must fit the property type.
        /// </summary>
        public bool CarregaPrimeiro(DbSql dbSql) {
            bool result = false;
            string sql = string.Format("SELECT TOP 1 * FROM {0}", ToString());
            using (DataTable dt = dbSql.Fill(sql)) {
                if (dt != null && dt.Rows.Count > 0) {
                    result = true;
                    foreach (PropertyInfo info in Infos) {
                        if (dt.Columns.Contains(info.Name)) {
                            object value = dt.Rows[0][info.Name];
                            if (value == DBNull.Value) { value = null; }
                            info.SetValue(this, value);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The sort text is appended as given after ORDER BY. For example, "Nome DESC" on class
        /// Cliente gives "SELECT * FROM Cliente ORDER BY Nome DESC". The method returns an empty
        /// list, never null, when there are no rows.
        /// </summary>
        public static List<T> CarregarTodos<T>(DbSql dbSql, string sort="") where T : DbTabelaDef {
            List<T> result = new List<T>();
            if (!string.IsNullOrEmpty(sort)) {
                sort = " ORDER BY " + sort;
            }
            var sql = string.Format("SELECT * FROM {0}{1}", typeof(T).Name, sort);
            using (DataTable dt = dbSql.Fill(sql)) {
                if (dt != null && dt.Rows.Count > 0) {
                    T t;
                    object value;
                    foreach (DataRow row in dt.Rows) {
                        // Each row gets a new instance, so T needs a public parameterless
                        // constructor; that instance builds its own property cache.
                        t = Activator.CreateInstance<T>();
                        foreach (PropertyInfo info in t.Infos) {
                            if (dt.Columns.Contains(info.Name)) {
                                value = row[info.Name];
                                if (value == DBNull.Value) { value = null; }
                                info.SetValue(t, value);
                            }
                        }
                        result.Add(t);
                    }
                }
            }
            return result;
        }

        public static List<T> Carregar<T>(DbSql dbSql, string where) where T : DbTabelaDef {
            List<T> result = new List<T>();
            // An empty filter becomes a condition no row satisfies, so the result is an empty list
            // instead of the whole table.
            if (string.IsNullOrEmpty(where)) {
                where = "1 = 0";
            }
            var sql = string.Format("SELECT * FROM {0} WHERE {1}", typeof(T).Name, where);
            using (DataTable dt = dbSql.Fill(sql)) {
                if (dt != null && dt.Rows.Count > 0) {
                    T t;
                    object value;
                    foreach (DataRow row in dt.Rows) {
                        t = Activator.CreateInstance<T>();
                        foreach (PropertyInfo info in t.Infos) {
                            if (dt.Columns.Contains(info.Name)) {
                                value = row[info.Name];
                                if (value == DBNull.Value) { value = null; }
                                info.SetValue(t, value);
                            }
                        }
                        result.Add(t);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the caller's full SQL. Unlike the other loaders, non-null values are passed through
        /// Convert.ChangeType to the property type, or its underlying type for Nullable. For
        /// example, an Int64 column value 5 fills an int? property as the int 5.
        /// </summary>
        public static List<T> CarregarSql<T>(DbSql dbSql, string sql) where T : DbTabelaDef {
            List<T> result = new List<T>();
            using (DataTable dt = dbSql.Fill(sql)) {
                if (dt != null && dt.Rows.Count > 0) {
                    T t;
                    object value;
                    Type valueType;
                    foreach (DataRow row in dt.Rows) {
                        t = Activator.CreateInstance<T>();
                        foreach (PropertyInfo info in t.Infos) {
                            if (dt.Columns.Contains(info.Name)) {
                                value = row[info.Name];
                                if (value == DBNull.Value) { value = null; }
                                if (value == null) {
                                    info.SetValue(t, value);
                                } else {
                                    valueType = info.PropertyType;
                                    if (Nullable.GetUnderlyingType(valueType) != null) {
                                        valueType = Nullable.GetUnderlyingType(valueType);
                                    }
                                    info.SetValue(t, Convert.ChangeType(value, valueType));
                                }
                            }
                        }
                        result.Add(t);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the exception instead of throwing, and null on success. A class without a key
        /// attribute has no fKeyInfo, and the resulting NullReferenceException is returned the same
        /// way.
        /// </summary>
        public static Exception Excluir<T>(DbSql dbSql, T registro) where T: DbTabelaDef {
            Exception result = null;
            // fKeyInfo is only set while the property cache is built, so the cache must exist
            // before the key is read.
            registro.atualizaCampos();
            try {
                // The doubled braces leave a literal {0} in the text, such as "DELETE FROM Cliente
                // WHERE Codigo = {0}", which is passed to ExecuteNonQuery with the key value.
                var sql = string.Format("DELETE FROM {0} WHERE {1} = {{0}}", registro.GetNome(), registro.fKeyInfo.Name);
                dbSql.ExecuteNonQuery(sql, registro.fKeyInfo.GetValue(registro));
            } catch (Exception e) {
                result = e;
            }
            return result;
        }

        /// <summary>
        /// Whatever dbSql.Update returns is passed back by gravarLinha, and false skips reading the
        /// key back.
        /// </summary>
        public bool Gravar(DbSql dbSql) {
            return gravarLinha((row) => dbSql.Update(row, true));
        }

        /// <summary>
        /// Builds the record's row, hands it to gravar and, when gravar answers true, fills back
        /// the key and the complementar code the database gave it.
        /// </summary>
        private bool gravarLinha(Func<DbSqlRow, bool> gravar) {
            // Stays true; the only failure result is the early return when the callback answers
            // false.
            bool result = true;

            foreach (DbCampo campo in Campos) {
                // Strings longer than a positive Tamanho are cut on the object itself before the
                // row is built, so with Tamanho 10, "ABCDEFGHIJKLM" becomes "ABCDEFGHIJ" even if
                // the write later fails.
                if (campo.Tipo.Equals(typeof(string)) && campo.Tamanho>0) {
                    var  value = campo.Info.GetValue(this);
                    if (value != null && value.ToString().Length > campo.Tamanho) {
                        campo.Info.SetValue(this, value.ToString().Substring(0, campo.Tamanho));
                    }
                }
            }

            DbSqlRow row = new DbSqlRow(ToString());

            {
                // Found again here rather than taken from fComplementarInfo; the last marked
                // property wins.
                PropertyInfo complementarInfo = null;

                foreach (PropertyInfo info in Infos) {

                    bool complementar = info.IsDefined(typeof(DbComplementarAttribute));

                    bool autoincrement = false;

                    if (complementar) {
                        complementarInfo = info;
                    }

                    DbCampoChaves chaves = DbCampoChaves.Nenhuma;

                    if (info.IsDefined(typeof(DbChaveSimplesAttribute))) {
                        var attr = info.GetCustomAttributes(typeof(DbChaveSimplesAttribute), true).FirstOrDefault() as DbChaveSimplesAttribute;
                        if (attr != null) {
                            autoincrement = attr.AutoIncrement;
                        }
                        chaves = DbCampoChaves.Simples;
                    } else if (info.IsDefined(typeof(DbChaveCalculadaAttribute))) {
                        chaves = DbCampoChaves.Calculada;
                    }

                    // Non-persisted properties never reach the row, so the callback cannot see
                    // them and they cannot be read back from it.
                    if (!DbNaoPersistirAttribute.IsDefined(info)) {
                        var field = new DbSqlField(info.Name, info.GetValue(this), info.PropertyType, complementar);
                        field.Chave = chaves;
                        field.AutoIncrement = autoincrement;
                        row.Add(
                            field
                            );
                    }
                }

                row.Single = Unico();

                // On false the method returns before reading anything back, so the key and
                // complementar properties keep their old values.
                if (!gravar(row)) {
                    return false;
                }

                if (fKeyInfo != null) {
                    Type conversionType = fKeyInfo.PropertyType;
                    if (Nullable.GetUnderlyingType(conversionType) != null) {
                        conversionType = Nullable.GetUnderlyingType(fKeyInfo.PropertyType);
                    }
                    // The row value is converted to the property's underlying type, so a long or
                    // decimal in the row fits an int property. A null value with a value-type
                    // target makes ChangeType throw InvalidCastException.
                    fKeyInfo.SetValue(this, Convert.ChangeType(row[fKeyInfo.Name].Value, conversionType));
                }

                if (complementarInfo != null) {
                    Type conversionType = complementarInfo.PropertyType;
                    if (Nullable.GetUnderlyingType(conversionType) != null) {
                        conversionType = Nullable.GetUnderlyingType(complementarInfo.PropertyType);
                    }
                    complementarInfo.SetValue(this, Convert.ChangeType(row[complementarInfo.Name].Value, conversionType));
                }
            }
            return result;
        }
        /// <summary>
        /// The filter is inserted into WHERE as given. Returns false and leaves properties
        /// untouched when no row matches.
        /// </summary>
        public bool Carregar(DbSql dbSql, string filtro) {
            bool result = false;
            string sql = string.Format("SELECT TOP 1 * FROM {0} WHERE {1}", ToString(), filtro);
            using (DataTable dt = dbSql.Fill(sql)) {
                if (dt != null && dt.Rows.Count > 0) {
                    foreach (PropertyInfo info in Infos) {
                        if (dt.Columns.Contains(info.Name)) {
                            var value = dt.Rows[0][info.Name];
                            if (value == DBNull.Value) { value = null; }
                            info.SetValue(this, value);
                        }
                    }
                    result = true;
                }
            }
            return result;
        }

        public int GetTamanho(string campo) {
            // Compares names ignoring case, unlike the indexer. Returns 0 for an unknown name and
            // -1 for a property without DbTamanhoAttribute.
            return Campos.Where((item) => string.Compare(item.Nome, campo, true) == 0).Select((item) => item.Tamanho).FirstOrDefault();
        }

        public SqlINSERTResult INSERT(DbSql dbSql) {
            SqlINSERTResult result = new SqlINSERTResult() { Sucesso = false };
            try {
                // The callback always answers true after Inserir, so Sucesso is false only when
                // something throws, and Mensagem then carries the exception text.
                result.Sucesso = gravarLinha((row) => { dbSql.Inserir(row); return true; });
            } catch (Exception e) {
                result.Mensagem = e.Message;
            }
            return result;
        }

        public SqlUPDATEResult UPDATE(DbSql dbSql) {
            SqlUPDATEResult result = new SqlUPDATEResult() { Sucesso = false };
            try {
                // Short-circuits to false without calling Update when there is no key property or
                // the key has no value (for example an int key of 0). The message below then
                // reports that no record has the key.
                result.Sucesso = gravarLinha((row) => fKeyInfo != null && row[fKeyInfo.Name].HasValue() && dbSql.Update(row, false));
                if (!result.Sucesso) {
                    result.Mensagem = string.Format("Nenhum registro de {0} tem a chave informada.", ToString());
                }
            } catch (Exception e) {
                result.Mensagem = e.Message;
            }
            return result;
        }
    }
}
