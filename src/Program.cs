using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Garlavel
{
	/// <summary>
	/// Início do programa no papel do host: "Garlavel.exe CLASSE" cria o host (TestControl), a
	/// classe pedida e executa, na thread da interface, cada linha lida da entrada padrão.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Pasta base (a do banco de dados), onde fica a pasta Certificados. Vazia até um editor
		/// a preencher.
		/// </summary>
		public static string BasePath = "";

		public static string AppName = "Garlavel";

		/// <summary>
		/// Posto pelos PSP quando o usuário responde "Não" a "Deseja continuar aguardando?".
		/// </summary>
		public static bool bSair_Timer_Continuar_Aguardando_Nao;

		private static Form fForm;
		private static object fInstancia;

		[STAThread]
		public static int Main(string[] args)
		{
			CultureInfo cultura = new CultureInfo("pt-BR");
			CultureInfo.DefaultThreadCurrentCulture = cultura;
			CultureInfo.DefaultThreadCurrentUICulture = cultura;
			Thread.CurrentThread.CurrentCulture = cultura;
			Thread.CurrentThread.CurrentUICulture = cultura;

			try
			{
				Console.InputEncoding = new UTF8Encoding(false);
				Console.OutputEncoding = new UTF8Encoding(false);
			}
			catch (Exception)
			{
			}

			if (args.Length < 1)
			{
				Console.Error.WriteLine("Uso: Garlavel.exe CLASSE   (ex.: ConfigCarteiraDigital, OpCarteiraDigital, FormPixLog)");
				return 1;
			}

			Type tipo = typeof(Program).Assembly.GetTypes().FirstOrDefault(t => t.Name == args[0] || t.FullName == args[0])
				?? typeof(Program).Assembly.GetTypes().FirstOrDefault(t => string.Equals(t.Name, args[0], StringComparison.OrdinalIgnoreCase));
			if (tipo == null || !(typeof(ExBase).IsAssignableFrom(tipo) || typeof(Form).IsAssignableFrom(tipo)) || tipo.IsAbstract)
			{
				Console.Error.WriteLine("Classe não encontrada (um controle ExBase ou um Form): " + args[0]);
				return 1;
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			TestControl host = new TestControl();
			ConfigurarHost(host);

			Form formHost = new Form();
			formHost.Text = AppName;
			formHost.StartPosition = FormStartPosition.CenterScreen;
			host.Visible = false;
			formHost.Controls.Add(host);

			fInstancia = Activator.CreateInstance(tipo);

			ExBase controle = fInstancia as ExBase;
			if (controle != null)
			{
				controle.SetHost(host);
				controle.InitInterface();
				controle.Inicializar();

				formHost.ClientSize = controle.Size;
				controle.Dock = DockStyle.Fill;
				formHost.Controls.Add(controle);

				formHost.Text = string.IsNullOrEmpty(controle.Config.Caption) ? AppName : controle.Config.Caption;
				formHost.MaximizeBox = controle.Config.MaxButton;
				formHost.MinimizeBox = controle.Config.MinButton;
				formHost.FormBorderStyle = controle.Config.FixedSizeForm ? FormBorderStyle.FixedSingle : FormBorderStyle.Sizable;

				// Um controle que ganha filhos depois (o editor do provedor em
				// ConfigCarteiraDigital) aumenta a janela para que caibam.
				controle.Layout += (sender, e) => AjustarTamanho(formHost, controle);

				fForm = formHost;
			}
			else
			{
				fForm = (Form)fInstancia;
			}

			fForm.Shown += (sender, e) =>
			{
				Thread leitor = new Thread(LerEntrada);
				leitor.IsBackground = true;
				leitor.Name = "Entrada";
				leitor.Start();
			};

			Application.Run(fForm);

			Console.Out.Flush();
			// A thread de leitura pode estar parada em ReadLine; termina sem esperar por ela.
			Environment.Exit(0);
			return 0;
		}

		private static void AjustarTamanho(Form form, Control controle)
		{
			int largura = form.ClientSize.Width;
			int altura = form.ClientSize.Height;
			foreach (Control filho in controle.Controls)
			{
				largura = Math.Max(largura, filho.Right);
				altura = Math.Max(altura, filho.Bottom);
			}
			if (largura != form.ClientSize.Width || altura != form.ClientSize.Height)
				form.ClientSize = new System.Drawing.Size(largura, altura);
		}

		/// <summary>
		/// Cada chave de appSettings com o nome de uma propriedade do host (sem diferenciar
		/// maiúsculas) substitui o valor dela, convertido ao tipo da propriedade.
		/// </summary>
		private static void ConfigurarHost(TestControl host)
		{
			foreach (string chave in ConfigurationManager.AppSettings.AllKeys)
			{
				PropertyInfo info = host.GetType().GetProperty(chave, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (info == null || !info.CanWrite)
				{
					Console.Error.WriteLine("Configuração ignorada (o host não tem esta propriedade): " + chave);
					continue;
				}

				try
				{
					info.SetValue(host, Convert.ChangeType(ConfigurationManager.AppSettings[chave], info.PropertyType, CultureInfo.InvariantCulture), null);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(string.Format("Configuração {0} inválida: {1}", chave, ex.Message));
				}
			}
		}

		/// <summary>
		/// Lê a entrada padrão linha a linha; cada linha roda na thread da interface e o
		/// resultado é escrito numa linha da saída padrão. O fim da entrada fecha o programa.
		/// </summary>
		private static void LerEntrada()
		{
			try
			{
				string linha;
				while ((linha = Console.In.ReadLine()) != null)
				{
					string comando = linha.TrimEnd('\r');
					string saida = (string)fForm.Invoke(new Func<string>(() => Executar(comando)));

					Console.Out.WriteLine(saida);
					Console.Out.Flush();
				}

				fForm.BeginInvoke(new Action(() => fForm.Close()));
			}
			catch (ObjectDisposedException)
			{
				// A janela foi fechada pelo usuário.
			}
			catch (InvalidOperationException)
			{
				// A janela foi fechada pelo usuário.
			}
		}

		/// <summary>
		/// "Metodo arg…" chama o método público com esse nome e esse número de parâmetros (o
		/// último parâmetro recebe o resto da linha); qualquer outra linha vai para Executar.
		/// Um método void responde uma linha vazia.
		/// </summary>
		private static string Executar(string comando)
		{
			try
			{
				object resultado;
				if (!TentarMetodo(comando, out resultado))
				{
					MethodInfo executar = fInstancia.GetType().GetMethod("Executar", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
					if (executar == null)
						return "Erro|Método não encontrado: " + comando;

					resultado = executar.Invoke(fInstancia, new object[] { comando });
				}

				return resultado == null ? string.Empty : Convert.ToString(resultado, CultureInfo.CurrentCulture);
			}
			catch (Exception ex)
			{
				Exception erro = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
				Console.Error.WriteLine(erro.ToString());
				return "Erro|" + erro.Message.Replace(Environment.NewLine, " ");
			}
		}

		private static bool TentarMetodo(string comando, out object resultado)
		{
			resultado = null;

			string[] partes = comando.Split(new char[] { ' ' }, 2);
			string nome = partes[0];
			string resto = partes.Length > 1 ? partes[1] : string.Empty;

			if (nome.Length == 0)
				return false;

			var metodos = fInstancia.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name == nome && !m.IsGenericMethodDefinition && !m.IsSpecialName)
				.ToList();

			foreach (MethodInfo metodo in metodos.OrderBy(m => m.GetParameters().Length))
			{
				ParameterInfo[] parametros = metodo.GetParameters();
				string[] args;
				if (parametros.Length == 0)
				{
					if (resto.Length > 0)
						continue;
					args = new string[0];
				}
				else
				{
					if (resto.Length == 0)
						continue;
					// O último argumento leva o resto da linha: "AddText linha um" → AddText("linha um").
					args = resto.Split(new char[] { ' ' }, parametros.Length);
					if (args.Length != parametros.Length)
						continue;
				}

				object[] valores = new object[args.Length];
				try
				{
					for (int i = 0; i < args.Length; i++)
						valores[i] = Convert.ChangeType(args[i], parametros[i].ParameterType, CultureInfo.CurrentCulture);
				}
				catch (Exception)
				{
					// Argumentos que não convertem: tenta a próxima sobrecarga.
					continue;
				}

				resultado = metodo.Invoke(fInstancia, valores);
				return true;
			}
			return false;
		}
	}
}
