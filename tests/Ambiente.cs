using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

// The tests share the database, the bank stand-in and the UI thread's modal windows.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garlavel.Tests
{
    /// <summary>
    /// What the host gives the controls in these tests: the local MariaDB of db/garlavel.sql,
    /// culture pt-BR, and a data folder of their own for the Certificados.
    /// </summary>
    public static class Ambiente
    {
        public static readonly string Pasta = Path.Combine(Path.GetTempPath(), "garlavel-tests");

        public static TestControl Host()
        {
            var cultura = new CultureInfo("pt-BR");
            CultureInfo.DefaultThreadCurrentCulture = cultura;
            Thread.CurrentThread.CurrentCulture = cultura;
            Directory.CreateDirectory(Path.Combine(Pasta, "Certificados"));
            Program.BasePath = Pasta;
            return new TestControl
            {
                DbTipo = 2,
                DbServidor = "localhost",
                DbDatabase = "garlavel",
                DbUsuario = "garlavel",
                DbSenha = "garlavel",
                DbArquivo = Path.Combine(Pasta, "Garlavel.mdb"),
            };
        }

        public static DbConfig Config()
        {
            return new DbConfig(Host());
        }

        public static T Controle<T>() where T : ExBase, new()
        {
            var controle = new T();
            controle.SetHost(Host());
            controle.InitInterface();
            return controle;
        }

        public static void Executar(string sql)
        {
            using (var db = new DbSql(Config()))
                db.ExecuteNonQuery(sql);
        }
    }

    /// <summary>
    /// The bank stand-in of stubs/PixServer, started once on a free port with one client per bank
    /// and an Itau temporary token.
    /// </summary>
    public static class PixServidor
    {
        public const string Id = "cliente", Secret = "segredo", IdNovo = "cliente-novo", TokenTemporario = "token-temporario";
        private static string fUrl;

        public static string Url(string banco)
        {
            if (fUrl == null)
            {
                var raiz = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(raiz.FullName, "stubs", "PixServer")))
                    raiz = raiz.Parent;
                var dll = Path.Combine(raiz.FullName, "stubs", "PixServer", "bin", "Debug", "net10.0", "PixServer.dll");
                var livre = new TcpListener(IPAddress.Loopback, 0);
                livre.Start();
                int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
                livre.Stop();
                var url = "http://127.0.0.1:" + porta;
                var processo = Process.Start(new ProcessStartInfo("dotnet",
                    $"\"{dll}\" --urls {url} --cliente bb:{Id}:{Secret} --cliente itau:{Id}:{Secret} --cliente gerencianet:{Id}:{Secret} --token-temporario itau:{IdNovo}:{TokenTemporario}")
                { UseShellExecute = false, RedirectStandardOutput = true });
                processo.OutputDataReceived += (s, e) => { };
                processo.BeginOutputReadLine();
                // The test runner unloads the tests' AppDomain without ending the process.
                AppDomain.CurrentDomain.DomainUnload += (s, e) => { try { processo.Kill(); } catch (Exception) { } };
                for (int i = 0; i < 100; i++)
                {
                    try { using (new TcpClient("127.0.0.1", porta)) break; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                fUrl = url;
            }
            return fUrl + "/" + banco;
        }

        /// <summary>
        /// The payer's call: pays the BR Code at that bank and answers the Pix's endToEndId.
        /// </summary>
        public static string Pagar(string banco, string brCode)
        {
            using (var web = new WebClient())
                return (string)JObject.Parse(web.UploadString(Url(banco) + "/pagar", brCode))["endToEndId"];
        }

        /// <summary>
        /// Pays from another thread after a moment, while the provider waits on this one.
        /// </summary>
        public static void PagarDepois(string banco, Func<string> brCode)
        {
            new Thread(() => { Thread.Sleep(1500); Pagar(banco, brCode()); }) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// Answers the modal windows that the code opens on this thread while it lives: each message box
    /// is recorded and answered "No" (which also closes an OK box); any other form goes to the
    /// handler given, once.
    /// </summary>
    public sealed class Janelas : IDisposable
    {
        public readonly List<string> Mensagens = new List<string>();
        private readonly System.Windows.Forms.Timer fTimer = new System.Windows.Forms.Timer { Interval = 100 };
        private readonly HashSet<Form> fVistas = new HashSet<Form>();

        public Janelas(Action<Form> outra = null)
        {
            fTimer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        Mensagens.Add((string)form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form));
                        form.DialogResult = DialogResult.No;
                    }
                    else if (outra != null && form.Visible && fVistas.Add(form))
                    {
                        outra(form);
                    }
                }
            };
            fTimer.Start();
        }

        public void Dispose()
        {
            fTimer.Dispose();
        }
    }
}
