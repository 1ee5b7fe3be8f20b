/*
 * Runs SQL against Jet, SQL Server or MySql over one lazily opened connection, choosing the
 * provider factory and connection string from the config's DbTipo. Every command goes through
 * Comando, which opens the connection when needed and rewrites SELECT TOP for MySql; values travel
 * as parameters made by Parametro, and Nome quotes identifiers for the provider. Update reads the
 * table schema through Modelo, copies auto-increment flags onto the row's fields, then writes
 * through Atualizar or Inserir. The static default config is shared by every instance, and the
 * last non-null config given to a constructor replaces it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Garlavel {
    /// <summary>
    /// One connection to the database the config names (DbTipo 0 Jet OLEDB on DbArquivo,
    /// 1 SQL Server, 2 MySql), opened on first use. A config given to the constructor becomes the
    /// default that DbSql() and DbSql(null) use.
    /// </summary>
    public class DbSql : IDisposable {
        /// <summary>
        /// Values of DbConfig.DbTipo; any other value makes Fabrica throw before a connection is
        /// created.
        /// </summary>
        private const int TipoJet = 0;
        private const int TipoSqlServer = 1;
        private const int TipoMySql = 2;

        /// <summary>
        /// Captures an optional DISTINCT, the row count with or without parentheses, and the rest
        /// of the statement without trailing spaces and semicolons; Singleline lets the rest span
        /// lines. Example: "select top (5) a, b from t;" gives groups "", "5" and "a, b from t".
        /// </summary>
        private static readonly Regex fSelectTop = new Regex(@"^\s*SELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?\s+(.*?)[\s;]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Static, so one default serves every instance; it stays null until some constructor
        /// receives a non-null config.
        /// </summary>
        private static DbConfig fPadrao = null;

        private DbConfig fConfig = null;
        private DbConnection fConexao = null;

        public DbSql() : this(null) {
        }

        /// <summary>
        /// A non-null config replaces the shared default, while instances already built keep the
        /// config they took. With null and no default, fConfig stays null and the first database
        /// call throws from Config.
        /// </summary>
        public DbSql(DbConfig config) {
            if (config != null) {
                fPadrao = config;
            }
            fConfig = config ?? fPadrao;
        }

        /// <summary>
        /// The default config's DbArquivo; empty while there is no default.
        /// </summary>
        public static string ArquivoPadrao {
            get {
                return fPadrao == null ? "" : fPadrao.DbArquivo;
            }
        }

        public string DbArquivo {
            get {
                return fConfig == null ? "" : fConfig.DbArquivo;
            }
        }

        private DbConfig Config {
            get {
                // Every provider-dependent member reads Tipo through here, so any query without a
                // config fails with InvalidOperationException; only the two DbArquivo properties
                // avoid it.
                if (fConfig == null) {
                    throw new InvalidOperationException("Nenhuma configuração de banco de dados foi informada.");
                }
                return fConfig;
            }
        }

        private int Tipo {
            get {
                // Read through the config on each use, not stored.
                return Config.DbTipo;
            }
        }

        private DbProviderFactory Fabrica {
            get {
                switch (Tipo) {
                    case TipoJet:
                        return OleDbFactory.Instance;
                    case TipoSqlServer:
                        return SqlClientFactory.Instance;
                    case TipoMySql:
                        return MySqlConnectorFactory.Instance;
                    default:
                        throw new NotSupportedException(string.Format("Tipo de banco de dados desconhecido: {0}.", Tipo));
                }
            }
        }

        private string StringConexao() {
            switch (Tipo) {
                case TipoJet: {
                        var builder = new OleDbConnectionStringBuilder();
                        builder.Provider = "Microsoft.Jet.OLEDB.4.0";
                        builder.DataSource = Config.DbArquivo;
                        if (!string.IsNullOrEmpty(Config.DbSenha)) {
                            builder["Jet OLEDB:Database Password"] = Config.DbSenha;
                        }
                        return builder.ConnectionString;
                    }
                case TipoSqlServer: {
                        var builder = new SqlConnectionStringBuilder();
                        builder.DataSource = Config.DbServidor;
                        builder.InitialCatalog = Config.DbDatabase;
                        // No user name means Windows integrated login; otherwise a SQL Server
                        // login with DbUsuario and DbSenha.
                        if (string.IsNullOrEmpty(Config.DbUsuario)) {
                            builder.IntegratedSecurity = true;
                        } else {
                            builder.UserID = Config.DbUsuario;
                            builder.Password = Config.DbSenha;
                        }
                        return builder.ConnectionString;
                    }
                default: {
                        var builder = new MySqlConnectionStringBuilder();
                        builder.Server = string.IsNullOrEmpty(Config.DbServidor) ? "localhost" : Config.DbServidor;
                        builder.Database = Config.DbDatabase;
                        builder.UserID = Config.DbUsuario;
                        builder.Password = Config.DbSenha;
                        // UPDATE reports the rows it matched, as Jet and SQL Server do.
                        builder.UseAffectedRows = false;
                        return builder.ConnectionString;
                    }
            }
        }

        private DbConnection Conexao {
            get {
                // The connection object is built once and kept; Dispose clears it, so the next
                // access builds a new one.
                if (fConexao == null) {
                    var conexao = Fabrica.CreateConnection();
                    conexao.ConnectionString = StringConexao();
                    fConexao = conexao;
                }
                // Checked on every access, so a closed connection is opened again before the next
                // command.
                if (fConexao.State != ConnectionState.Open) {
                    fConexao.Open();
                }
                return fConexao;
            }
        }

        /// <summary>
        /// For MySql, "SELECT TOP n ..." runs as "SELECT ... LIMIT n".
        /// </summary>
        private string Traduzir(string sql) {
            // Only MySql is rewritten; Jet and SQL Server accept TOP, and text not matching the
            // pattern passes unchanged.
            if (Tipo == TipoMySql && sql != null) {
                var match = fSelectTop.Match(sql);
                if (match.Success) {
                    // Example: "SELECT DISTINCT TOP 10 nome FROM t;" becomes "SELECT DISTINCT nome
                    // FROM t LIMIT 10"; without DISTINCT, group 1 is empty.
                    return string.Format("SELECT {0}{1} LIMIT {2}", match.Groups[1].Value, match.Groups[3].Value, match.Groups[2].Value);
                }
            }
            return sql;
        }

        private DbCommand Comando(string sql) {
            // Going through Conexao makes this the point where the connection is first opened.
            var comando = Conexao.CreateCommand();
            comando.CommandText = Traduzir(sql);
            return comando;
        }

        /// <summary>
        /// Adds the value as a parameter of the command and answers its placeholder.
        /// </summary>
        private string Parametro(DbCommand comando, object valor) {
            var parametro = comando.CreateParameter();
            // Names follow the command's parameter count: @p0, @p1 and so on. Jet gets a bare ?,
            // which binds by position, so parameters must be added in the order their placeholders
            // appear in the final text.
            parametro.ParameterName = "@p" + comando.Parameters.Count;
            parametro.Value = valor ?? DBNull.Value;
            // DateTime values on OleDb are typed as Date explicitly instead of being left to
            // inference.
            if (valor is DateTime && parametro is OleDbParameter) {
                ((OleDbParameter)parametro).OleDbType = OleDbType.Date;
            }
            comando.Parameters.Add(parametro);
            return Tipo == TipoJet ? "?" : parametro.ParameterName;
        }

        private string Nome(string identificador) {
            // MySql quotes with backticks, the others with brackets; the closing quote inside the
            // name is doubled, so "a]b" becomes "[a]]b]".
            if (Tipo == TipoMySql) {
                return "`" + identificador.Replace("`", "``") + "`";
            }
            return "[" + identificador.Replace("]", "]]") + "]";
        }

        public object ExecuteScalar(string sql) {
            using (var comando = Comando(sql)) {
                return comando.ExecuteScalar();
            }
        }

        public int ExecuteNonQuery(string sql) {
            using (var comando = Comando(sql)) {
                return comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs sql with {0}, {1}... standing for the values, which go as parameters.
        /// </summary>
        public int ExecuteNonQuery(string sql, params object[] valores) {
            // The command starts empty because the parameters must exist on it before the
            // formatted text is known.
            using (var comando = Comando("")) {
                // Each value becomes a parameter whose placeholder fills the matching {n}.
                // Example: ("UPDATE t SET a = {0} WHERE id = {1}", "x", 5) gives "UPDATE t SET a =
                // @p0 WHERE id = @p1" on SQL Server and "... a = ? WHERE id = ?" on Jet. ToArray
                // adds all parameters before Format runs.
                comando.CommandText = Traduzir(string.Format(sql, valores.Select((valor) => (object)Parametro(comando, valor)).ToArray()));
                return comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Dados holds the number of rows affected.
        /// </summary>
        public ItemResult<int> ExecuteNonQueryResult(string sql) {
            var result = new ItemResult<int>();
            // Any exception, a missing config included, is caught: Sucesso goes false and Mensagem
            // carries its message.
            try {
                result.Dados = ExecuteNonQuery(sql);
                result.Sucesso = true;
            } catch (Exception e) {
                result.Sucesso = false;
                result.Mensagem = e.Message;
            }
            return result;
        }

        private DataTable Preencher(string sql, string nomeTabela) {
            using (var comando = Comando(sql))
            using (var adapter = Fabrica.CreateDataAdapter()) {
                adapter.SelectCommand = comando;
                var tabela = nomeTabela == null ? new DataTable() : new DataTable(nomeTabela);
                adapter.Fill(tabela);
                return tabela;
            }
        }

        public DataTable Fill(string sql) {
            return Preencher(sql, null);
        }

        public ItemResult<DataTable> FillResult(string sql, string nomeTabela) {
            var result = new ItemResult<DataTable>();
            try {
                result.Dados = Preencher(sql, nomeTabela);
                result.Sucesso = true;
            } catch (Exception e) {
                result.Sucesso = false;
                result.Mensagem = e.Message;
            }
            return result;
        }

        /// <summary>
        /// False also when the table does not exist.
        /// </summary>
        public bool CampoExiste(string tabela, string campo) {
            // WHERE 1 = 0 returns no rows but still exposes the column list; names are matched
            // without regard to case.
            using (var comando = Comando("SELECT * FROM " + Nome(tabela) + " WHERE 1 = 0")) {
                // Only failures while executing are caught; building the command and opening the
                // connection happen before the try, so their errors propagate.
                try {
                    using (var reader = comando.ExecuteReader()) {
                        for (int i = 0; i < reader.FieldCount; i++) {
                            if (string.Compare(reader.GetName(i), campo, true) == 0) {
                                return true;
                            }
                        }
                    }
                } catch (DbException) {
                    return false;
                }
            }
            return false;
        }

        public string Con_Boolean(bool valor) {
            // Jet takes True and False as boolean literals; SQL Server and MySql get 1 and 0.
            if (Tipo == TipoJet) {
                return valor ? "True" : "False";
            }
            return valor ? "1" : "0";
        }

        public string Con_Texto(string valor) {
            // Builds a literal for concatenation: null becomes the keyword NULL and single quotes
            // are doubled, so O'Neil becomes 'O''Neil', or N'O''Neil' as Unicode text on SQL
            // Server. MySql also doubles backslashes, which it treats as an escape character in
            // strings by default.
            if (valor == null) {
                return "NULL";
            }
            switch (Tipo) {
                case TipoMySql:
                    return "'" + valor.Replace("\\", "\\\\").Replace("'", "''") + "'";
                case TipoSqlServer:
                    return "N'" + valor.Replace("'", "''") + "'";
                default:
                    return "'" + valor.Replace("'", "''") + "'";
            }
        }

        /// <summary>
        /// The table's columns, with its primary key and auto-increment columns as the database
        /// declares them.
        /// </summary>
        private DataTable Modelo(string tabela) {
            // FillSchema with SchemaType.Source fills PrimaryKey and the AutoIncrement flags
            // without reading any row.
            using (var comando = Comando("SELECT * FROM " + Nome(tabela) + " WHERE 1 = 0"))
            using (var adapter = Fabrica.CreateDataAdapter()) {
                adapter.SelectCommand = comando;
                var modelo = new DataTable(tabela);
                adapter.FillSchema(modelo, SchemaType.Source);
                return modelo;
            }
        }

        private static bool EhChave(DataTable modelo, DbSqlField field) {
            // A field counts as key when its name matches any primary key column, ignoring case.
            return modelo.PrimaryKey.Any((coluna) => string.Compare(coluna.ColumnName, field.FieldName, true) == 0);
        }

        private static object Converter(object valor, Type tipo) {
            if (valor == null || valor == DBNull.Value) {
                return null;
            }
            try {
                // Nullable types convert to their underlying type, so a long 7 for an int? field
                // becomes the int 7; when the conversion fails, the value comes back unchanged.
                return Convert.ChangeType(valor, Nullable.GetUnderlyingType(tipo) ?? tipo);
            } catch (Exception) {
                return valor;
            }
        }

        /// <summary>
        /// MAX + 1 of the column among values from minimo up, or minimo when there is none.
        /// </summary>
        private object Proximo(string tabela, DbSqlField field, long minimo) {
            using (var comando = Comando("")) {
                // Example: column values 5, 1000001 and 1000004 with minimo 1000000 give 1000005;
                // values below minimo are ignored, and with none at or above it the answer is
                // minimo itself.
                comando.CommandText = string.Format("SELECT MAX({0}) FROM {1} WHERE {0} >= {2}", Nome(field.FieldName), Nome(tabela), Parametro(comando, minimo));
                var maximo = comando.ExecuteScalar();
                long proximo = (maximo == null || maximo == DBNull.Value) ? minimo : Convert.ToInt64(maximo) + 1;
                return Converter(proximo, field.DataType);
            }
        }

        /// <summary>
        /// Writes the row to its table. Single: the table's one row is updated, or inserted when
        /// there is none. Key with value: UPDATE by key, INSERT when nothing matched and inserir.
        /// No key value: INSERT, filling back an auto-increment key, giving a Calculada key MAX+1
        /// and a Complementar field without value the next code from 1000000 up.
        /// Answers false only when nothing matched the key and inserir is false; a database
        /// failure throws.
        /// </summary>
        public bool Update(DbSqlRow row, bool inserir) {
            // The schema is read first so that auto-increment flags and primary key columns come
            // from the database, not from the row.
            using (DataTable modelo = Modelo(row.TableName)) {
                foreach (DbSqlField field in row.Fields) {
                    var coluna = modelo.Columns[field.FieldName];
                    if (coluna != null) {
                        // Fields without a matching column keep the AutoIncrement they already
                        // had.
                        field.AutoIncrement = coluna.AutoIncrement;
                    }
                }

                // For Single, inserir is ignored and the answer is always true; Atualizar with
                // chave null writes every row of the table.
                if (row.Single) {
                    object total;
                    using (var comando = Comando("SELECT COUNT(*) FROM " + Nome(row.TableName))) {
                        total = comando.ExecuteScalar();
                    }
                    if (Convert.ToInt64(total) > 0) {
                        Atualizar(row, modelo, null);
                    } else {
                        Inserir(row);
                    }
                    return true;
                }

                var chave = new DbUniqueFields(row, modelo);
                // Without a key value the row goes straight to insert, whatever inserir says.
                if (chave.HasValue()) {
                    if (Atualizar(row, modelo, chave) > 0) {
                        return true;
                    }
                    if (!inserir) {
                        return false;
                    }
                }
                Inserir(row);
                return true;
            }
        }

        /// <summary>
        /// Sets the row's fields but its key, auto-increment fields and complementar fields without
        /// value; by key when chave is given, else on every row (Single). Answers the rows matched.
        /// </summary>
        private int Atualizar(DbSqlRow row, DataTable modelo, DbUniqueFields chave) {
            // Keys are left out because they go in the WHERE, auto-increment columns are left to
            // the database, and Complementar fields without value keep what the stored row holds.
            var campos = row.Fields.Where((f) => !EhChave(modelo, f) && !f.AutoIncrement && !(f.Complementar && !f.HasValue())).ToList();
            if (campos.Count == 0) {
                // With nothing left to set, Single returns 0 without touching the table, while a
                // keyed update sets the key fields to their own values so the count still shows
                // whether the row exists.
                if (chave == null) {
                    return 0;
                }
                campos = chave.Fields;
            }
            using (var comando = Comando("")) {
                // SET parameters are added before WHERE parameters, matching their order in the
                // text as Jet's positional placeholders need.
                var sql = "UPDATE " + Nome(row.TableName) + " SET " +
                    string.Join(", ", campos.Select((f) => Nome(f.FieldName) + " = " + Parametro(comando, f.Value)));
                if (chave != null) {
                    sql += " WHERE " + string.Join(" AND ", chave.Fields.Select((f) => Nome(f.FieldName) + " = " + Parametro(comando, f.Value)));
                }
                comando.CommandText = sql;
                return comando.ExecuteNonQuery();
            }
        }

        public void Inserir(DbSqlRow row) {
            // Missing values are filled in place, so after the call the caller's row holds the
            // generated codes and the identity.
            DbSqlField autoIncremento = null;
            foreach (DbSqlField field in row.Fields) {
                if (field.HasValue()) {
                    continue;
                }
                if (field.Complementar) {
                    field.Value = Proximo(row.TableName, field, new DbComplementarAttribute().Complementar);
                } else if (field.Chave == DbCampoChaves.Calculada) {
                    field.Value = Proximo(row.TableName, field, 1);
                } else if (field.AutoIncrement && autoIncremento == null) {
                    autoIncremento = field;
                }
            }

            var campos = row.Fields.Where((f) => f != autoIncremento).ToList();
            using (var comando = Comando("")) {
                // Column names and placeholders come from the same list in the same order, so they
                // line up.
                comando.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})",
                    Nome(row.TableName),
                    string.Join(", ", campos.Select((f) => Nome(f.FieldName))),
                    string.Join(", ", campos.Select((f) => Parametro(comando, f.Value))));
                comando.ExecuteNonQuery();
            }

            if (autoIncremento != null) {
                // Read on the same connection right after the insert; LAST_INSERT_ID() and
                // @@IDENTITY are both per connection, so this reuses fConexao.
                var id = ExecuteScalar(Tipo == TipoMySql ? "SELECT LAST_INSERT_ID()" : "SELECT @@IDENTITY");
                autoIncremento.Value = Converter(id, autoIncremento.DataType);
            }
        }

        public void Dispose() {
            if (fConexao != null) {
                // With fConexao cleared, a later call opens a fresh connection rather than using
                // the disposed one.
                fConexao.Dispose();
                fConexao = null;
            }
        }
    }
}
