/*
 * Reads and writes per-employee rows of TABELA_HABILITA, which holds an enabled flag and an
 * ordering value keyed by code and employee, and checks employee passwords against TABELA_FUN and
 * the password stored in Tabela_Config. Instance methods each open their own DbSql from Config
 * inside a using block, so every call disposes its own connection; the static PermissoesV6 runs on
 * a DbSql the caller supplies and leaves it open. An employee id of -1 skips the permission
 * lookup, and in ValidarSenhaFuncionario it switches to the master-password check. Both password
 * checks run their query at most twice, retrying once with a trailing "-" removed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Security.Cryptography;

namespace Garlavel
{
    public class DbSeguranca
    {
        /// <summary>
        /// Passed to every DbSql the instance methods create; it is null when the parameterless
        /// constructor is used.
        /// </summary>
        public DbConfig Config { set; get; }

        public DbSeguranca() : this(null)
        {
        }

        public DbSeguranca(DbConfig config)
        {
            this.Config = config;
        }

        /// <summary>
        /// Runs on the caller's DbSql and does not dispose it. When no row exists or HABILITADO is
        /// NULL, it inserts a row holding defaultValue and treats defaultValue as the stored value.
        /// In read mode it returns the stored flag. In write mode it sets HABILITADO to
        /// defaultValue and returns false, because habilitado is never assigned on that branch.
        /// </summary>
        public static bool PermissoesV6(DbSql dbSql, int codigo, int idFuncionario, bool escrita = false, bool defaultValue = false)
        {
            if (idFuncionario == -1)
                return true;
            bool habilitado = false;
            string sql = $"SELECT HABILITADO FROM TABELA_HABILITA WHERE CODIGO = {codigo} AND FUNCIONARIO = {idFuncionario}";
            object obj = dbSql.ExecuteScalar(sql);
            if (obj == null || obj == DBNull.Value)
            {
                sql = $"INSERT INTO TABELA_HABILITA (CODIGO, FUNCIONARIO, HABILITADO) VALUES ({codigo}, {idFuncionario}, {dbSql.Con_Boolean(defaultValue)})";
                dbSql.ExecuteNonQuery(sql);
                obj = defaultValue;
            }
            if (escrita)
            {
                sql = $"UPDATE TABELA_HABILITA SET HABILITADO = {dbSql.Con_Boolean(defaultValue)} WHERE CODIGO = {codigo} AND FUNCIONARIO = {idFuncionario}";
                dbSql.ExecuteNonQuery(sql);
            }
            else
            {
                // Unboxing with (bool) throws InvalidCastException unless the provider returned a
                // boolean for HABILITADO.
                habilitado = (bool)obj;
            }
            return habilitado;
        }

        /// <summary>
        /// Same steps as the static overload, but on a DbSql built from Config that is disposed
        /// when the using block ends.
        /// </summary>
        public bool PermissoesV6(int codigo, int idFuncionario, bool escrita = false, bool defaultValue = false)
        {
            if (idFuncionario == -1)
                return true;
            bool habilitado = false;
            using (DbSql dataBase = new DbSql(this.Config))
            {
                string sql = $"SELECT HABILITADO FROM TABELA_HABILITA WHERE CODIGO = {codigo} AND FUNCIONARIO = {idFuncionario}";
                object obj = dataBase.ExecuteScalar(sql);
                if (obj == null || obj == DBNull.Value)
                {
                    sql = $"INSERT INTO TABELA_HABILITA (CODIGO, FUNCIONARIO, HABILITADO) VALUES ({codigo}, {idFuncionario}, {dataBase.Con_Boolean(defaultValue)})";
                    dataBase.ExecuteNonQuery(sql);
                    obj = defaultValue;
                }
                if (escrita)
                {
                    sql = $"UPDATE TABELA_HABILITA SET HABILITADO = {dataBase.Con_Boolean(defaultValue)} WHERE CODIGO = {codigo} AND FUNCIONARIO = {idFuncionario}";
                    dataBase.ExecuteNonQuery(sql);
                }
                else
                {
                    habilitado = (bool)obj;
                }
            }
            return habilitado;
        }

        /// <summary>
        /// Returns defaultValue without touching the database when funcionario is -1, when
        /// FillResult reports failure, or when no row exists in read mode. In write mode it updates
        /// the existing row or inserts a new one. An existing row returns defaultValue; after an
        /// insert, ordem also still holds defaultValue.
        /// </summary>
        public int Ordenacao(int codigo, int funcionario, bool escrita = false, int defaultValue = 0)
        {
            int ordem = defaultValue;
            if (funcionario != -1)
            {
                using (DbSql sql = new DbSql(this.Config))
                {
                    string strSQL = "SELECT ORDEM FROM TABELA_HABILITA WHERE CODIGO = " + codigo + " AND FUNCIONARIO = " + funcionario;
                    ItemResult<DataTable> result = sql.FillResult(strSQL, null);
                    if (result.Sucesso)
                    {
                        DataTable dados = result.Dados;
                        if (dados.Rows.Count > 0)
                        {
                            if (escrita)
                            {
                                strSQL = "UPDATE TABELA_HABILITA SET ORDEM = " + defaultValue + " WHERE CODIGO = " + codigo + " AND FUNCIONARIO = " + funcionario;
                                sql.ExecuteNonQuery(strSQL);
                                ordem = defaultValue;
                            }
                            else
                            {
                                if (dados.Rows[0].IsNull("ORDEM"))
                                {
                                    // Only the in-memory row changes, so Convert.ToInt32 reads
                                    // defaultValue instead of DBNull; the database keeps NULL.
                                    dados.Rows[0]["ORDEM"] = defaultValue;
                                }
                                ordem = Convert.ToInt32(dados.Rows[0]["ORDEM"]);
                            }
                        }
                        else if (escrita)
                        {
                            strSQL = "INSERT INTO TABELA_HABILITA (CODIGO, FUNCIONARIO, ORDEM) VALUES (" + codigo + ", " + funcionario + ", " + defaultValue + ")";
                            sql.ExecuteNonQuery(strSQL);
                        }
                    }
                }
            }
            return ordem;
        }

        /// <summary>
        /// Scans every row of Tabela_Unidade_Negocio and builds one permission code per unit. For
        /// example, unit 5 with tipo 2 gives 5 + 7000000 + 10000 * 2 = 7020005. The call passes
        /// defaultValue true, so a unit with no stored row gets an enabled row inserted and is
        /// included. Each check opens a second DbSql while this one is still open.
        /// </summary>
        public string[] ConsultaUnidadesComAcesso(int usuario, int tipo)
        {
            List<string> result = new List<string>();
            using (DbSql dataBase = new DbSql(this.Config))
            {
                string sql = "SELECT Codigo FROM Tabela_Unidade_Negocio";
                using (DataTable data = dataBase.Fill(sql))
                {
                    foreach (DataRow un in data.Rows)
                    {
                        if (this.PermissoesV6(un.Field<int>("Codigo") + 7000000 + 10000 * tipo, usuario, false, true))
                        {
                            result.Add(un["Codigo"].ToString());
                        }
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Decrypts usuario.Senha and looks for an employee whose Senha, or Senha followed by
        /// Senha_Auxiliar, equals the plain text. The employee must have at least one of the four
        /// role flags set and Loja -1 or in Minha_UN. A positive usuario.Codigo restricts the
        /// search to that employee. On a match, the fields of usuario are filled from the first
        /// row.
        /// </summary>
        public bool Logar(FuncionarioInfo usuario)
        {
            string senha = CriptografiaUtil.Descriptografar(usuario.Senha);
            bool senhaOk = false;

            using (DbSql sql = new DbSql(Config))
            {
                object objM = sql.ExecuteScalar("SELECT Senha FROM Tabela_Config");

                if (objM != null)
                {
                    CriptografiaUtil.Descriptografar(objM.ToString());
                }

                // Mestre is selected only if the column exists, so the query still runs on tables
                // without it; placeholder {2} receives either nothing or ", Mestre".
                string campoMestre = "";
                if (sql.CampoExiste("TABELA_FUN", "Mestre"))
                {
                    campoMestre = ", Mestre";
                }
                // First pass k=1. When nothing matches and the text ends in "-", one "-" is
                // removed and pass k=2 runs. For example, "abc-" fails and "abc" is tried. A match
                // sets k=2, then k++ makes 3 and ends the loop. No match without a trailing "-"
                // leaves through the break.
                int k = 1;
                while (k <= 2)
                {
                    // Doubling apostrophes keeps the password inside its SQL string literal; the
                    // role flags are compared with the literal DbSql builds for true.
                    string strSQL = string.Format(@"SELECT Codigo, Nome, Gerente, Vendedor, Senha {2} FROM TABELA_FUN 
WHERE (Senha = '{0}' OR (Senha + Senha_Auxiliar) = '{0}') 
AND (Gerente = {1} OR Vendedor = {1} OR Operador = {1} OR Administrativo = {1}) AND (Loja = -1 OR Loja IN(SELECT Minha_UN FROM Tabela_Config))",
                            senha?.Replace("'", "''"), sql.Con_Boolean(true), campoMestre);
                    if (usuario.Codigo > 0)
                    {
                        strSQL += " AND Codigo = " + usuario.Codigo;
                    }
                    using (DataTable dados = sql.Fill(strSQL))
                    {
                        if (dados.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dados.Rows)
                            {
                                senhaOk = true;
                                // The employee code is filled in only when the caller passed 0; a
                                // positive code was already part of the filter.
                                if (usuario.Codigo == 0)
                                {
                                    usuario.Codigo = dados.Rows[0].Field<int?>("Codigo") ?? 0;
                                }
                                usuario.SenhaOk = false;
                                usuario.Nome = dados.Rows[0]["Nome"].ToString();
                                usuario.Gerencia = dados.Rows[0].Field<bool?>("Gerente") ?? false;
                                usuario.Vendedor = dados.Rows[0].Field<bool?>("Vendedor") ?? false;
                                usuario.Menos = k == 2;
                                if (!usuario.Menos)
                                {
                                    // Set only on a first-pass match when the stored Senha length
                                    // differs from the typed text. For example, Senha "ab" with
                                    // Senha_Auxiliar "cd" matches input "abcd", and 4 ≠ 2 gives
                                    // true.
                                    usuario.Flag = senha.Length != dados.Rows[0]["Senha"].ToString().Length;
                                }
                                else
                                {
                                    usuario.Flag = false;
                                }
                                if (dados.Columns.Contains("Mestre"))
                                {
                                    usuario.Mestre = dados.Rows[0].Field<bool?>("Mestre") ?? false;
                                }
                                k = 2;
                                // Leaves only the foreach; setting k to 2 lets k++ end the while
                                // loop.
                                break;
                            }
                        }
                        else if (senha.EndsWith("-"))
                        {
                            senha = senha.Substring(0, senha.Length - 1);
                        }
                        else
                        {
                            break;
                        }
                    }
                    k++;
                }
            }
            // Overrides the false written during the match, so SenhaOk ends up as the result of
            // the search.
            usuario.SenhaOk = senhaOk;
            return senhaOk;
        }

        /// <summary>
        /// Starts from a result that reports failure and fills it only on success. Code -1
        /// delegates to ValidarMestre and, on success, reports employee -1 with both role flags.
        /// Logar receives an encrypted password and decrypts it; this method instead takes plain
        /// text and encrypts it before comparing. Only Gerente or Administrativo employees qualify.
        /// </summary>
        public FuncionarioInfo ValidarSenhaFuncionario(int codigo, string senha)
        {
            FuncionarioInfo result = new FuncionarioInfo();
            result.SenhaOk = false;
            result.Codigo = 0;
            result.Nome = "";
            result.Gerencia = false;
            result.Vendedor = false;
            result.Menos = false;
            if (codigo == -1)
            {
                if (ValidarMestre(senha, Config))
                {
                    result.SenhaOk = true;
                    result.Codigo = -1;
                    result.Nome = "MESTRE";
                    result.Gerencia = true;
                    result.Vendedor = true;
                }
            }
            else
            {
                int i = 0;
                using (DbSql sql = new DbSql(Config))
                {
                    // i=0 is the first pass. With no match and a trailing "-", one "-" is removed
                    // and i=1 retries. Otherwise i=2 ends the loop. A match sets i=2 directly.
                    while (i < 2)
                    {
                        // Encrypting again on each pass is needed because the second pass compares
                        // the shortened password.
                        string senhaCriptografada = CriptografiaUtil.Criptografar(senha)?.Replace("'", "''");
                        string strSQL = "";
                        strSQL += "SELECT * FROM TABELA_FUN WHERE ";
                        strSQL = strSQL + "(SENHA = '" + senhaCriptografada + "' OR ";
                        strSQL = strSQL + "SENHA + SENHA_AUXILIAR = '" + senhaCriptografada + "') ";
                        strSQL = strSQL + " AND (GERENTE = " + sql.Con_Boolean(true) + " OR ADMINISTRATIVO = " + sql.Con_Boolean(true) + ")";
                        if (codigo > 0)
                        {
                            strSQL = strSQL + " AND CODIGO = " + codigo.ToString();
                        }
                        DataTable dados = sql.Fill(strSQL);
                        if (dados != null && dados.Rows.Count > 0)
                        {
                            result.SenhaOk = true;
                            result.Codigo = Convert.ToInt32(dados.Rows[0]["Codigo"]);
                            result.Nome = dados.Rows[0]["Nome"].ToString();
                            result.Gerencia = Convert.ToBoolean(dados.Rows[0]["Gerente"]);
                            result.Vendedor = Convert.ToBoolean(dados.Rows[0]["Vendedor"]);
                            if (dados.Columns.Contains("Mestre"))
                            {
                                result.Mestre = dados.Rows[0].Field<bool?>("Mestre") ?? false;
                            }
                            // Menos marks a match found only after the trailing "-" was removed.
                            result.Menos = i == 1;
                            if (!result.Menos)
                            {
                                result.Flag = senha.Length != dados.Rows[0]["Senha"].ToString().Length;
                            }
                            else
                            {
                                result.Flag = false;
                            }
                            i = 2;
                        }
                        else
                        {
                            if (senha.EndsWith("-"))
                            {
                                senha = senha.Substring(0, senha.Length - 1);
                                i = 1;
                            }
                            else
                            {
                                i = 2;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the password stored in tabela_config and returns an empty string when no row or a
        /// NULL value comes back.
        /// </summary>
        private static string DevolverMestre(DbConfig config = null)
        {
            using (DbSql dataBase = new DbSql(config))
            {
                object obj = dataBase.ExecuteScalar("Select senha from tabela_config");
                if (obj != null && obj != DBNull.Value)
                {
                    return obj.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// StringUtil.SenhaDia is compared before the empty check, so it is accepted before
        /// anything else. Null or empty input is then rejected. Any other input is encrypted and
        /// compared with the stored value, with both sides in upper case, so letter case does not
        /// affect the result.
        /// </summary>
        public static bool ValidarMestre(string senha, DbConfig config = null)
        {
            if (senha == StringUtil.SenhaDia) return true;
            if (string.IsNullOrEmpty(senha)) return false;
            return DevolverMestre(config).ToUpper() == CriptografiaUtil.Criptografar(senha).ToUpper();
        }

    }
}
