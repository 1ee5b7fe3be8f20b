/*
 * Integration tests run DbTabelaDef against a live database with MySQL syntax (AUTO_INCREMENT,
 * InnoDB, GROUP_CONCAT), using four small record classes whose names match their tables. Each test
 * starts from freshly created empty tables and ends by dropping them, so tests share no rows. A
 * test seeds rows through Ambiente.Executar or Linhas, calls a DbTabelaDef method through fDb, and
 * then checks the table directly with Ler.
 */
using System;
using System.Linq;
using Xunit;

namespace Garlavel.Tests
{
    public class TesteRegistro : DbTabelaDef
    {
        [DbChaveSimples] public int Id { get; set; }
        /// <summary>
        /// The tests expect Codigo to be filled on insert: 1000000 in an empty table, otherwise the
        /// highest stored value plus one (1000001 becomes 1000002). An update keeps it unchanged.
        /// </summary>
        [DbComplementar] public int Codigo { get; set; }
        /// <summary>
        /// The tests expect a longer text to be cut to 10 characters, both in the object and in the
        /// row.
        /// </summary>
        [DbTamanho(10)] public string Nome { get; set; }
        public decimal Valor { get; set; }
        /// <summary>
        /// The tests expect this value to stay out of the table, so the column reads back as NULL.
        /// </summary>
        [DbNaoPersistir] public string Memoria { get; set; }
    }

    public class TesteCalculado : DbTabelaDef
    {
        /// <summary>
        /// The tests expect an unsaved record to get the highest stored Numero plus one: with row 5
        /// present, Gravar yields 6.
        /// </summary>
        [DbChaveCalculada] public int Numero { get; set; }
        public string Texto { get; set; }
    }

    public class TesteUnico : DbTabelaDef
    {
        public string Texto { get; set; }
        /// <summary>
        /// Returning true makes the tests expect a second Gravar to replace the first row rather
        /// than add one.
        /// </summary>
        public override bool Unico() { return true; }
    }

    public class TesteSigla : DbTabelaDef
    {
        /// <summary>
        /// A text key, used to check that Excluir handles non-numeric keys.
        /// </summary>
        [DbChaveSimples] public string Sigla { get; set; }
    }

    /// <summary>
    /// DbTabelaDef against tables of its own, made afresh for each test and dropped after it.
    /// </summary>
    public class TabelaTests : IDisposable
    {
        /// <summary>
        /// TesteFilho is dropped before TesteRegistro because its foreign key references
        /// TesteRegistro; IF EXISTS lets the statement run when the tables are already gone.
        /// </summary>
        private const string Apagar = "DROP TABLE IF EXISTS TesteFilho, TesteRegistro, TesteCalculado, TesteUnico, TesteSigla;";
        private readonly DbSql fDb;

        public TabelaTests()
        {
            // Dropping before creating clears tables left behind by a run that stopped before
            // Dispose, so every test begins with empty tables.
            Ambiente.Executar(Apagar +
                "CREATE TABLE IF NOT EXISTS TesteRegistro (Id INT AUTO_INCREMENT PRIMARY KEY, Codigo INT NULL, Nome VARCHAR(10) NOT NULL, Valor DECIMAL(10,2) NOT NULL DEFAULT 0, Memoria VARCHAR(20) NULL) ENGINE=InnoDB;" +
                "CREATE TABLE IF NOT EXISTS TesteFilho (Pai INT NOT NULL, FOREIGN KEY (Pai) REFERENCES TesteRegistro (Id)) ENGINE=InnoDB;" +
                "CREATE TABLE IF NOT EXISTS TesteCalculado (Numero INT NOT NULL PRIMARY KEY, Texto VARCHAR(20) NULL) ENGINE=InnoDB;" +
                "CREATE TABLE IF NOT EXISTS TesteUnico (Texto VARCHAR(20) NULL) ENGINE=InnoDB;" +
                "CREATE TABLE IF NOT EXISTS TesteSigla (Sigla VARCHAR(5) NOT NULL PRIMARY KEY) ENGINE=InnoDB;");
            // The connection is opened only after the tables exist.
            fDb = new DbSql(Ambiente.Config());
        }

        public void Dispose()
        {
            // The test connection is closed first; the tables are then dropped through Ambiente.
            fDb.Dispose();
            Ambiente.Executar(Apagar);
        }

        private void Linhas()
        {
            // Fixed Ids and Codigo values let tests predict the next key (3) and the next Codigo
            // (1000002).
            Ambiente.Executar("INSERT INTO TesteRegistro (Id, Codigo, Nome, Valor) VALUES (1, 1000000, 'Beta', 1.50), (2, 1000001, 'Alfa', 2.25)");
        }

        /// <summary>
        /// Returns the raw scalar, with DBNull for a NULL column, so callers convert it themselves.
        /// </summary>
        private object Ler(string sql)
        {
            return fDb.ExecuteScalar(sql);
        }

        [Fact]
        public void CarregaPrimeiro_LeAPrimeiraLinha()
        {
            var registro = new TesteRegistro();
            // On an empty table the call returns false.
            Assert.False(registro.CarregaPrimeiro(fDb));
            Linhas();
            // Row Id 1 ('Beta') comes back although 'Alfa' sorts first, so "first" is not ordered
            // by Nome.
            Assert.True(registro.CarregaPrimeiro(fDb));
            Assert.Equal(1, registro.Id);
            Assert.Equal("Beta", registro.Nome);
            Assert.Equal(1.50m, registro.Valor);
        }

        [Fact]
        public void Carregar_LeALinhaDoFiltro()
        {
            Linhas();
            var registro = new TesteRegistro();
            Assert.True(registro.Carregar(fDb, "Nome = 'Alfa'"));
            Assert.Equal(2, registro.Id);
            Assert.Equal(1000001, registro.Codigo);
            // A filter that matches no row returns false.
            Assert.False(new TesteRegistro().Carregar(fDb, "Nome = 'Gama'"));
        }

        [Fact]
        public void CarregarTodos_LeTodasAsLinhasNaOrdemPedida()
        {
            Linhas();
            // With no order given, the row order is not fixed, so the test sorts the Ids before
            // comparing; passing "Nome" orders Alfa before Beta.
            Assert.Equal(new[] { 1, 2 }, DbTabelaDef.CarregarTodos<TesteRegistro>(fDb).Select(r => r.Id).OrderBy(i => i));
            Assert.Equal(new[] { "Alfa", "Beta" }, DbTabelaDef.CarregarTodos<TesteRegistro>(fDb, "Nome").Select(r => r.Nome));
        }

        [Fact]
        public void CarregarT_LeAsLinhasDoFiltro_EFiltroVazioNaoLeNada()
        {
            Linhas();
            var lidos = DbTabelaDef.Carregar<TesteRegistro>(fDb, "Valor > 2");
            Assert.Equal("Alfa", Assert.Single(lidos).Nome);
            // An empty filter returns no rows rather than all of them.
            Assert.Empty(DbTabelaDef.Carregar<TesteRegistro>(fDb, ""));
        }

        [Fact]
        public void CarregarSql_ConverteOsValoresAosTiposDasPropriedades()
        {
            // The text '42' must become int 42 and the integer 7 must become decimal 7; a NULL
            // column must load without error.
            var lido = Assert.Single(DbTabelaDef.CarregarSql<TesteRegistro>(fDb, "SELECT '42' AS Id, 7 AS Valor, 'Delta' AS Nome, NULL AS Memoria"));
            Assert.Equal(42, lido.Id);
            Assert.Equal(7m, lido.Valor);
            Assert.Equal("Delta", lido.Nome);
        }

        [Fact]
        public void GetTamanho_DaODbTamanhoDoCampo()
        {
            var registro = new TesteRegistro();
            // The name lookup ignores case ("nome" finds Nome), and an unknown field gives 0.
            Assert.Equal(10, registro.GetTamanho("nome"));
            Assert.Equal(0, registro.GetTamanho("Inexistente"));
        }

        [Fact]
        public void Indexador_DaOCampoAntesDeCamposSerLido()
        {
            // A fresh instance must expose field metadata through the indexer with no prior call.
            Assert.Equal(10, new TesteRegistro()["Nome"].Tamanho);
        }

        [Fact]
        public void Gravar_NovoRegistro_PreencheAChaveEOCodigoComplementar()
        {
            Linhas();
            var registro = new TesteRegistro { Nome = "Gama", Valor = 3m };
            Assert.True(registro.Gravar(fDb));
            // Rows 1 and 2 exist, so AUTO_INCREMENT gives the new row Id 3.
            Assert.Equal(3, registro.Id);
            Assert.Equal(1000002, registro.Codigo);
            Assert.Equal(1000002, Convert.ToInt32(Ler("SELECT Codigo FROM TesteRegistro WHERE Id = 3")));

            Ambiente.Executar("INSERT INTO TesteCalculado (Numero, Texto) VALUES (5, 'cinco')");
            var calculado = new TesteCalculado { Texto = "seis" };
            // Numero is 0 before the save and is computed during it.
            calculado.Gravar(fDb);
            Assert.Equal(6, calculado.Numero);
            Assert.Equal("seis", Ler("SELECT Texto FROM TesteCalculado WHERE Numero = 6"));
        }

        [Fact]
        public void Gravar_RegistroCarregado_Atualiza()
        {
            Linhas();
            var registro = DbTabelaDef.Carregar<TesteRegistro>(fDb, "Id = 2").Single();
            registro.Valor = 9.75m;
            registro.Gravar(fDb);
            // The count stays at 2, which proves a loaded record is updated rather than inserted
            // again.
            Assert.Equal(2L, Convert.ToInt64(Ler("SELECT COUNT(*) FROM TesteRegistro")));
            Assert.Equal(9.75m, Convert.ToDecimal(Ler("SELECT Valor FROM TesteRegistro WHERE Id = 2")));
            Assert.Equal(1000001, Convert.ToInt32(Ler("SELECT Codigo FROM TesteRegistro WHERE Id = 2")));
        }

        [Fact]
        public void Gravar_CortaTextosLongos_ENaoGravaDbNaoPersistir()
        {
            var registro = new TesteRegistro { Nome = "Nome comprido demais", Memoria = "só na memória" };
            registro.Gravar(fDb);
            // The cut is also applied to the object's own property.
            Assert.Equal("Nome compr", registro.Nome);
            Assert.Equal("Nome compr", Ler("SELECT Nome FROM TesteRegistro WHERE Id = " + registro.Id));
            Assert.Equal(DBNull.Value, Ler("SELECT Memoria FROM TesteRegistro WHERE Id = " + registro.Id));
        }

        [Fact]
        public void Gravar_TabelaUnica_MantemUmaLinha()
        {
            new TesteUnico { Texto = "primeiro" }.Gravar(fDb);
            new TesteUnico { Texto = "segundo" }.Gravar(fDb);
            // GROUP_CONCAT returns only "segundo", which proves a single row remains.
            Assert.Equal("segundo", Ler("SELECT GROUP_CONCAT(Texto) FROM TesteUnico"));
        }

        [Fact]
        public void Excluir_ApagaPelaChave_EDevolveAExcecaoDoBanco()
        {
            Linhas();
            // This child row references Id 1, so deleting that parent must fail.
            Ambiente.Executar("INSERT INTO TesteFilho (Pai) VALUES (1)");

            // A null result means the delete succeeded.
            Assert.Null(DbTabelaDef.Excluir(fDb, new TesteRegistro { Id = 2 }));
            Assert.Equal("1", Convert.ToString(Ler("SELECT GROUP_CONCAT(Id) FROM TesteRegistro")));

            // The failure comes back as a returned exception, not a thrown one, and the row stays
            // in place.
            var falha = DbTabelaDef.Excluir(fDb, new TesteRegistro { Id = 1 });
            Assert.NotNull(falha);
            // The text checked here is the database's own foreign key error message.
            Assert.Contains("foreign key", falha.Message);
            Assert.Equal(1L, Convert.ToInt64(Ler("SELECT COUNT(*) FROM TesteRegistro")));

            // A text key goes as a parameter; a table with no key gives its exception back too.
            Ambiente.Executar("INSERT INTO TesteSigla (Sigla) VALUES ('AB'), ('CD')");
            Assert.Null(DbTabelaDef.Excluir(fDb, new TesteSigla { Sigla = "AB" }));
            Assert.Equal("CD", Ler("SELECT GROUP_CONCAT(Sigla) FROM TesteSigla"));
            Assert.NotNull(DbTabelaDef.Excluir(fDb, new TesteUnico()));
        }

        [Fact]
        public void INSERT_InsereERelataARecusaDoBanco()
        {
            var registro = new TesteRegistro { Nome = "Novo", Valor = 4m };
            var result = registro.INSERT(fDb);
            Assert.True(result.Sucesso, result.Mensagem);
            Assert.True(registro.Id > 0);
            // This is the first Codigo in an empty table.
            Assert.Equal(1000000, registro.Codigo);
            Assert.Equal("Novo", Ler("SELECT Nome FROM TesteRegistro WHERE Id = " + registro.Id));

            // A null Nome violates the NOT NULL column, and the message names that column.
            result = new TesteRegistro { Nome = null }.INSERT(fDb);
            Assert.False(result.Sucesso);
            Assert.Contains("Nome", result.Mensagem);
            // Reusing the Id that was just inserted triggers the database's duplicate key error.
            result = new TesteRegistro { Id = registro.Id, Nome = "Repetido" }.INSERT(fDb);
            Assert.False(result.Sucesso);
            Assert.Contains("Duplicate", result.Mensagem);
            // Only the first, successful insert is left in the table.
            Assert.Equal(1L, Convert.ToInt64(Ler("SELECT COUNT(*) FROM TesteRegistro")));
        }

        [Fact]
        public void UPDATE_AtualizaPelaChave_ERelataChaveAusenteERecusa()
        {
            Linhas();
            var registro = DbTabelaDef.Carregar<TesteRegistro>(fDb, "Id = 1").Single();
            registro.Nome = "Novo nome";
            var result = registro.UPDATE(fDb);
            Assert.True(result.Sucesso, result.Mensagem);
            Assert.Equal("Novo nome", Ler("SELECT Nome FROM TesteRegistro WHERE Id = 1"));

            // A null Nome fails the update through the same NOT NULL rule, again naming the
            // column.
            registro.Nome = null;
            result = registro.UPDATE(fDb);
            Assert.False(result.Sucesso);
            Assert.Contains("Nome", result.Mensagem);

            // One record has an Id with no row (99) and one has the default Id 0; both updates
            // must fail with a message.
            foreach (var semLinha in new[] { new TesteRegistro { Id = 99, Nome = "x" }, new TesteRegistro { Nome = "y" } })
            {
                result = semLinha.UPDATE(fDb);
                Assert.False(result.Sucesso);
                Assert.False(string.IsNullOrEmpty(result.Mensagem));
            }
            // The failed updates add no rows.
            Assert.Equal(2L, Convert.ToInt64(Ler("SELECT COUNT(*) FROM TesteRegistro")));
        }
    }
}
