/*
 * Runs DbSql against a live MariaDB database. It checks that a failed query reports its error
 * instead of throwing, that string literals come back unchanged, that a DbSqlRow is inserted and
 * then updated, and how column lookup behaves. Tests that write rows remove them again in finally
 * blocks.
 */
using System;
using Xunit;

namespace Garlavel.Tests
{
    /// <summary>
    /// DbSql against the MariaDB of db/garlavel.sql.
    /// </summary>
    public class DbSqlTests
    {
        [Fact]
        public void FillResult_FalhaDevolveAMensagem()
        {
            using (var db = new DbSql(Ambiente.Config()))
            {
                // A missing table makes FillResult report failure with the server's message rather
                // than throw. The message is compared in lower case, so the table name matches
                // however the server cases it.
                var result = db.FillResult("SELECT * FROM TabelaQueNaoExiste", null);
                Assert.False(result.Sucesso);
                Assert.Contains("tabelaquenaoexiste", result.Mensagem.ToLower());
            }
        }

        [Fact]
        public void Con_Texto_AspasEBarraVoltamIguais()
        {
            // Verbatim string, so the backslashes stay literal. The text holds a quote, two
            // backslashes, a non-ASCII letter and a doubled quote, all of which Con_Texto must
            // escape for the SELECT to echo them unchanged.
            const string texto = @"D'Ávila \ C:\n ''";
            using (var db = new DbSql(Ambiente.Config()))
                Assert.Equal(texto, db.ExecuteScalar("SELECT " + db.Con_Texto(texto)));
        }

        [Fact]
        public void Update_InsereComCodigoComplementar_DepoisAtualiza()
        {
            using (var db = new DbSql(Ambiente.Config()))
            {
                var row = new DbSqlRow("Tabela_Pgto");
                // Codigo is added with value 0 and a true third argument. The first Update inserts
                // the row and writes the generated code back into it.
                row.Add("Codigo", 0, true);
                row.Add("Descricao", "Teste DbSql");
                int codigo = 0;
                try
                {
                    Assert.True(db.Update(row, false));
                    codigo = Convert.ToInt32(row["Codigo"].Value);
                    Assert.True(codigo >= 1000000 && codigo != 1000038);
                    Assert.Equal("Teste DbSql", db.ExecuteScalar("SELECT Descricao FROM Tabela_Pgto WHERE Codigo = " + codigo));

                    row["Descricao"].Value = "Teste DbSql alterado";
                    // With the code now set, the same row is updated in place rather than inserted
                    // again.
                    Assert.True(db.Update(row, false));
                    Assert.Equal("Teste DbSql alterado", db.ExecuteScalar("SELECT Descricao FROM Tabela_Pgto WHERE Codigo = " + codigo));

                    db.ExecuteNonQuery("DELETE FROM Tabela_Pgto WHERE Codigo = " + codigo);
                    // Once the row is deleted, Update reports false and does not put the row back,
                    // as the null read shows.
                    Assert.False(db.Update(row, false));
                    Assert.Null(db.ExecuteScalar("SELECT Descricao FROM Tabela_Pgto WHERE Codigo = " + codigo));
                }
                finally
                {
                    // Zero means the insert never produced a code, so there is nothing to remove.
                    if (codigo > 0)
                        db.ExecuteNonQuery("DELETE FROM Tabela_Pgto WHERE Codigo = " + codigo);
                }
            }
        }

        [Fact]
        public void CampoExiste_SoParaColunaDeTabelaQueExiste()
        {
            using (var db = new DbSql(Ambiente.Config()))
            {
                // Lowercase descricao still matches, and an unknown table gives false rather than
                // an error.
                Assert.True(db.CampoExiste("Tabela_Pgto", "descricao"));
                Assert.False(db.CampoExiste("Tabela_Pgto", "Inexistente"));
                Assert.False(db.CampoExiste("TabelaQueNaoExiste", "Codigo"));
            }
        }
    }
}
