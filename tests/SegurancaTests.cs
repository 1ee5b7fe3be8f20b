/*
 * Exercises DbSeguranca and ExBase against the database. It covers permission and ordering rows in
 * TABELA_HABILITA with their defaults, master employees, business units with access, and login and
 * password checks on encrypted passwords. It also covers the master password, encryption round
 * trips and the host link for parameters and events. xUnit builds a new instance per test, so the
 * constructor clears the test ranges before each one. Funcionario creates employees, and Controle
 * creates a control bound to a host for a given user.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Garlavel.Tests
{
    /// <summary>
    /// Permissions, login and the host link against MariaDB: employees 9101..9199, business units
    /// 9100001.., the permission rows of those employees.
    /// </summary>
    public class SegurancaTests
    {
        public SegurancaTests()
        {
            // Permission rows go first, then employees and units, so every test starts without
            // leftover rows in these ranges.
            Ambiente.Executar("DELETE FROM TABELA_HABILITA WHERE FUNCIONARIO BETWEEN 9100 AND 9199");
            Ambiente.Executar("DELETE FROM TABELA_FUN WHERE Codigo BETWEEN 9100 AND 9199");
            Ambiente.Executar("DELETE FROM Tabela_Unidade_Negocio WHERE Codigo BETWEEN 9100000 AND 9199999");
        }

        private static object Ler(string sql)
        {
            using (var db = new DbSql(Ambiente.Config()))
                return db.ExecuteScalar(sql);
        }

        private static object Habilitado(int codigo, int funcionario)
        {
            return Ler($"SELECT HABILITADO FROM TABELA_HABILITA WHERE CODIGO = {codigo} AND FUNCIONARIO = {funcionario}");
        }

        private static void Funcionario(int codigo, string senha, bool mestre = false, bool gerente = true)
        {
            // Gerente and Mestre become 1 or 0, every test employee is a seller, and the password
            // is stored exactly as given.
            Ambiente.Executar($"INSERT INTO TABELA_FUN (Codigo, Nome, Senha, Gerente, Vendedor, Mestre) VALUES ({codigo}, 'FUN {codigo}', '{senha}', {(gerente ? 1 : 0)}, 1, {(mestre ? 1 : 0)})");
        }

        private static ExBase Controle(int idUsuario)
        {
            var host = Ambiente.Host();
            // Each call gets its own host with the user id set before SetHost binds it.
            host.IDUsuario = idUsuario;
            var controle = new ExBase();
            controle.SetHost(host);
            return controle;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PermissoesV6GuardaODefaultLeEEscreve(bool estatico)
        {
            using (var db = new DbSql(Ambiente.Config()))
            {
                var seguranca = new DbSeguranca(Ambiente.Config());
                // The static call with an open DbSql and the instance method must behave the same.
                // The third argument asks for a write and the fourth is the default.
                Func<int, bool, bool, bool> permissao = (funcionario, escrita, padrao) => estatico
                    ? DbSeguranca.PermissoesV6(db, 9100001, funcionario, escrita, padrao)
                    : seguranca.PermissoesV6(9100001, funcionario, escrita, padrao);

                // The first read of a missing row returns the default true and stores it, so a
                // later read with default false still gives true.
                Assert.True(permissao(9101, false, true));
                Assert.Equal(true, Habilitado(9100001, 9101));
                Assert.True(permissao(9101, false, false));
                // A write stores the given value false, and later reads ignore the default true.
                permissao(9101, true, false);
                Assert.Equal(false, Habilitado(9100001, 9101));
                Assert.False(permissao(9101, false, true));
                // Employee -1 is allowed even with default false, and no row is written for it.
                Assert.True(permissao(-1, false, false));
                Assert.Null(Habilitado(9100001, -1));
            }
        }

        [Fact]
        public void PermissoesV6DoMestreLiberaJaNaPrimeiraLeitura()
        {
            Funcionario(9102, "X", mestre: true);
            // A master employee gets true with no stored row for this code.
            using (var controle = Controle(9102))
                Assert.True(controle.PermissoesV6(5000000, 9102));
        }

        [Fact]
        public void PermissoesV6DoMestreSoParaLeiturasDaFaixaDoUsuario()
        {
            Funcionario(9102, "X", mestre: true);
            Funcionario(9103, "Y");
            using (var mestre = Controle(9102))
            {
                // For the master, codes 1010000 to 9030500 inclusive are allowed, while the
                // neighbours 1009999 and 9030501 are not, nor is any code when ignoraMestre is
                // set. A non-master employee gets false even through the master's control.
                Assert.True(mestre.PermissoesV6(1010000, 9102));
                Assert.True(mestre.PermissoesV6(9030500, 9102));
                Assert.False(mestre.PermissoesV6(1009999, 9102));
                Assert.False(mestre.PermissoesV6(9030501, 9102));
                Assert.False(mestre.PermissoesV6(5000000, 9102, ignoraMestre: true));
                Assert.False(mestre.PermissoesV6(5000000, 9103));
            }
            using (var comum = Controle(9103))
                Assert.False(comum.PermissoesV6(5000000, 9103));
        }

        [Fact]
        public void OrdenacoesV6LeGuardaEDaODefault()
        {
            using (var controle = Controle(9101))
            {
                // A read with a default returns that default without writing an order, so ORDEM
                // stays null.
                Assert.Equal(7, controle.OrdenacoesV6(9100002, 9101, false, 7));
                Assert.Null(Ler("SELECT ORDEM FROM TABELA_HABILITA WHERE FUNCIONARIO = 9101"));
                // Writes overwrite: 5, then 9, each read back without a default.
                controle.OrdenacoesV6(9100002, 9101, true, 5);
                Assert.Equal(5, controle.OrdenacoesV6(9100002, 9101));
                controle.OrdenacoesV6(9100002, 9101, true, 9);
                Assert.Equal(9, controle.OrdenacoesV6(9100002, 9101));
                // A row created by a permission read carries no order, so the default 4 still
                // applies.
                controle.PermissoesV6(9100003, 9101);
                Assert.Equal(4, controle.OrdenacoesV6(9100003, 9101, false, 4));
                // Employee -1 gets the given default.
                Assert.Equal(3, controle.OrdenacoesV6(9100002, -1, false, 3));
            }
        }

        [Fact]
        public void ConsultaUnidadesComAcessoDevolveAsUnidadesPermitidas()
        {
            // Two units, plus one disabled row for employee 9104 at 16120002; only 9100001 should
            // come back.
            Ambiente.Executar("INSERT INTO Tabela_Unidade_Negocio (Codigo) VALUES (9100001), (9100002)");
            Ambiente.Executar("INSERT INTO TABELA_HABILITA (CODIGO, FUNCIONARIO, HABILITADO) VALUES (16120002, 9104, 0)");
            var unidades = new DbSeguranca(Ambiente.Config()).ConsultaUnidadesComAcesso(9104, 2);
            Assert.Contains("9100001", unidades);
            Assert.DoesNotContain("9100002", unidades);
            // The query also stores an enabled row at 16120001 for this employee.
            Assert.Equal(true, Habilitado(16120001, 9104));
        }

        [Fact]
        public void LogarAchaOFuncionarioPelaSenhaCriptografada()
        {
            // The stored password is encrypted once, and Logar is given it encrypted a second
            // time, with no employee code.
            string senha = CriptografiaUtil.Criptografar("SENHA9105");
            Funcionario(9105, senha, mestre: true);
            var seguranca = new DbSeguranca(Ambiente.Config());

            var usuario = new FuncionarioInfo { Senha = CriptografiaUtil.Criptografar(senha) };
            Assert.True(seguranca.Logar(usuario));
            // Found by password alone: every flag of this master is true except Menos and Flag.
            Assert.Equal(new object[] { 9105, "FUN 9105", true, true, true, true, false, false },
                new object[] { usuario.Codigo, usuario.Nome, usuario.SenhaOk, usuario.Gerencia, usuario.Vendedor, usuario.Mestre, usuario.Menos, usuario.Flag });

            // A "-" appended before encrypting is still accepted and sets Menos. Any other suffix
            // fails and leaves SenhaOk false.
            var menos = new FuncionarioInfo { Codigo = 9105, Senha = CriptografiaUtil.Criptografar(senha + "-") };
            Assert.True(seguranca.Logar(menos));
            Assert.True(menos.Menos);

            var errada = new FuncionarioInfo { Codigo = 9105, Senha = CriptografiaUtil.Criptografar(senha + "X") };
            Assert.False(seguranca.Logar(errada));
            Assert.False(errada.SenhaOk);
        }

        [Fact]
        public void ValidarSenhaFuncionarioAchaPelaSenhaCriptografada()
        {
            Funcionario(9106, CriptografiaUtil.Criptografar("ABC9106"));
            Funcionario(9107, CriptografiaUtil.Criptografar("ABC9107"), gerente: false);
            var seguranca = new DbSeguranca(Ambiente.Config());

            // Code 0 searches by password, and the lowercase text still matches the uppercase one
            // stored.
            var achado = seguranca.ValidarSenhaFuncionario(0, "abc9106");
            Assert.Equal(new object[] { 9106, "FUN 9106", true, true, true, false, false, false },
                new object[] { achado.Codigo, achado.Nome, achado.SenhaOk, achado.Gerencia, achado.Vendedor, achado.Mestre, achado.Menos, achado.Flag });
            // Another employee's password fails for 9106. Employee 9107, stored as a non-manager,
            // fails even with its own password.
            Assert.True(seguranca.ValidarSenhaFuncionario(9106, "ABC9106-").Menos);
            Assert.False(seguranca.ValidarSenhaFuncionario(9106, "ABC9107").SenhaOk);
            Assert.False(seguranca.ValidarSenhaFuncionario(9107, "ABC9107").SenhaOk);

            // The instance's own config, not the default DbSql() connection, which now names another database.
            var outro = Ambiente.Host();
            outro.DbDatabase = "garlavel_outro";
            // Building a DbSql from the other config points the default connection elsewhere
            // before each check.
            new DbSql(new DbConfig(outro)).Dispose();
            Assert.True(seguranca.ValidarSenhaFuncionario(9106, "ABC9106").SenhaOk);
            // Repeated so the -1 case also runs while the default names the other database.
            new DbSql(new DbConfig(outro)).Dispose();
            Assert.False(seguranca.ValidarSenhaFuncionario(-1, "ERRADA91").SenhaOk);
            // Points the default connection back to the test database for later tests.
            new DbSql(Ambiente.Config()).Dispose();
        }

        [Fact]
        public void ValidarMestreAceitaASenhaDaConfigEADoDia()
        {
            using (var db = new DbSql(Ambiente.Config()))
            {
                // The current password is kept and restored in finally, where a database null
                // becomes a null string.
                object antiga = db.ExecuteScalar("SELECT Senha FROM Tabela_Config");
                try
                {
                    db.ExecuteNonQuery("UPDATE Tabela_Config SET Senha = " + db.Con_Texto(CriptografiaUtil.Criptografar("MESTRE91")));
                    // Accepted in lower case, and the day's password from StringUtil.SenhaDia also
                    // passes.
                    Assert.True(DbSeguranca.ValidarMestre("mestre91"));
                    Assert.True(DbSeguranca.ValidarMestre(StringUtil.SenhaDia));
                    Assert.False(DbSeguranca.ValidarMestre("MESTRE92"));
                    // Empty text is refused.
                    Assert.False(DbSeguranca.ValidarMestre(""));
                    // Employee -1 with the master password comes back named MESTRE.
                    Assert.Equal("MESTRE", new DbSeguranca(Ambiente.Config()).ValidarSenhaFuncionario(-1, "MESTRE91").Nome);
                }
                finally
                {
                    db.ExecuteNonQuery("UPDATE Tabela_Config SET Senha = " + db.Con_Texto(antiga as string));
                }
            }
        }

        [Fact]
        public void CriptografiaLeDeVoltaOQueEscreveu()
        {
            string cifrada = CriptografiaUtil.Criptografar("TESTE 91");
            // Encryption changes the text and decryption restores it, with the default key and
            // with an explicit key given to both calls.
            Assert.NotEqual("TESTE 91", cifrada);
            Assert.Equal("TESTE 91", CriptografiaUtil.Descriptografar(cifrada));
            cifrada = CriptografiaUtil.Criptografar("Senha de teste 91", "CHAVE");
            Assert.NotEqual("Senha de teste 91", cifrada);
            Assert.Equal("Senha de teste 91", CriptografiaUtil.Descriptografar(cifrada, "CHAVE"));
        }

        [Fact]
        public void ParametrosPassamPeloHost()
        {
            using (var controle = Controle(9101))
            {
                var host = (TestControl)controle.HostContainer;
                // SetParametros writes through to the host.
                controle.SetParametros("A=1");
                Assert.Equal("A=1", host.Parametros);
                host.Parametros = "B=2";
                // A value set on the host is what GetParametros reads.
                Assert.Equal("B=2", controle.GetParametros());
                host.Parametros = null;
                // With the host's value null, GetParametros falls back to the last value set
                // through the control.
                Assert.Equal("A=1", controle.GetParametros());
            }
        }

        /// <summary>
        /// Records each parameter passed to DotNetRaiseEvent, in order.
        /// </summary>
        public class Evento
        {
            public readonly List<string> Recebidos = new List<string>();

            public void DotNetRaiseEvent(string parametro)
            {
                Recebidos.Add(parametro);
            }
        }

        /// <summary>
        /// A host exposing ObjectClassEvent, which OnEvento is expected to reach.
        /// </summary>
        public class HostComEvento : TestControl
        {
            public Evento ObjectClassEvent { get; } = new Evento();
        }

        [Fact]
        public void OnEventoChamaOObjectClassEventDoHost()
        {
            var host = new HostComEvento();
            using (var controle = new ExBase())
            {
                controle.SetHost(host);
                controle.OnEvento("Pago");
                // The event text reaches the host's DotNetRaiseEvent exactly once.
                Assert.Equal(new[] { "Pago" }, host.ObjectClassEvent.Recebidos);
            }
            using (var simples = Controle(9101))
                Assert.Null(Record.Exception(() => simples.OnEvento("Pago")));
        }
    }
}
