using System;
using System.Drawing;
using System.Drawing.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Text;

#pragma warning disable 0659

namespace Garlavel
{
	/// <summary>
	/// Base for hosted controls. The host is reached only by reflection on "Parametros" and
	/// "ObjectClassEvent", so a host lacking either member still works.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class ExBase : UserControl
	{
		private Control fHostContainer;
		private DbConfig fConfig;
		private HostInfo fHostInfo;
		private DbSeguranca fSeguranca;
		private object fObjectClassEvent;
		/// <summary>
		/// Null until read; once set it is reused for any funcionario a later call passes.
		/// </summary>
		private bool? fMestre = null;

		public ExBase() : base()
		{
		}
			
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
			base.OnPaint(e);
		}

		public void SetHost(Control hostContainer)
		{
			fHostContainer = hostContainer;
			// Config stays null until this runs, so SetHost must come before GetParametros or
			// permission checks.
			fConfig = new DbConfig(hostContainer);

			// Runs after fConfig exists, so overrides can already set Config properties.
			OnSetHost();
		}

		public void InitInterface()
		{
			try
			{
				OnInitInterface();
			}
			catch (Exception ex)
			{
				StringBuilder sbErro = new StringBuilder();
				sbErro.AppendFormat("Erro ao inicializar a interface [{0}.OnInitInterface]: {1}", GetType().Name, ex.ToString());
				MessageBox.Show(sbErro.ToString(), "Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public void Inicializar()
		{
			try
			{
				OnInicializar();
			}
			catch (Exception ex)
			{
				StringBuilder sbErro = new StringBuilder();
				sbErro.AppendFormat("Erro ao inicializar o componente [{0}.OnInitInterface]: {1}", GetType().Name, ex.ToString());
				MessageBox.Show(sbErro.ToString(), "Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		
		protected virtual void OnInicializar()
		{
		}

		protected virtual void OnSetHost()
		{
		}

		protected virtual void OnInitInterface()
		{
		}

		public Control HostContainer
		{
			get { return fHostContainer; }
		}
		
		public DbConfig Config
		{
			get { return fConfig; }
		}
		
		/// <summary>
		/// The host property is set only if the host declares "Parametros"; a failing setter is
		/// ignored.
		/// </summary>
		public void SetParametros(string parametros)
		{
			if (fConfig != null)
				fConfig.Parametros = parametros;

			if (fHostContainer != null)
			{
				PropertyInfo propInfo = fHostContainer.GetType().GetProperty("Parametros");
				if (propInfo != null)
				{
					try
					{
						propInfo.SetValue(fHostContainer, parametros, null);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		public string GetParametros()
		{
			// The host value wins when present and non-null; Config's value is the fallback.
			string parametros = fConfig.Parametros;
			if (fHostContainer != null)
			{
				PropertyInfo propInfo = fHostContainer.GetType().GetProperty("Parametros");
				if (propInfo != null)
				{
					try
					{
						object valor = propInfo.GetValue(fHostContainer, null);
						if (valor != null)
						{
							parametros = valor.ToString();
						}
					}
					catch (Exception)
					{
					}
				}
			}
			return parametros;
		}
		
		protected HostInfo HostInfo
		{
			get
			{
				// Built once; if read before SetHost it keeps a null container.
				if (fHostInfo == null)
					fHostInfo = new HostInfo(fHostContainer);

				return fHostInfo;
			}
		}

		/// <summary>
		/// The Mestre shortcut applies only to read checks without ignoraMestre, as soon as
		/// fMestre is read (on the call that reads it too).
		/// </summary>
		public bool PermissoesV6(int codigo, int funcionario, bool escrita = false, bool defaultValue = false, bool ignoraMestre = false)
		{
			if (escrita == false && ignoraMestre == false)
			{
				if (fMestre == null)
				{
					using (var sql = new DbSql(Config))
					{
						if (sql.CampoExiste("Tabela_Fun", "Mestre"))
						{
							var valor = sql.ExecuteScalar($"SELECT Mestre FROM Tabela_Fun WHERE Codigo = {funcionario}");
							// A null or DBNull value leaves fMestre null, so the query runs again
							// on the next call.
							if (valor != null && valor != DBNull.Value)
							{
								fMestre = Convert.ToBoolean(valor);
							}
						}
						else
						{
							// Para qualquer valor que não seja True, entende-se que é um usuário comum.
							fMestre = false;
						}
					}
				}
				{
					// Somente em caso do Usuário Mestre, que pode ser definido
					// na tabela Tabela_Fun, que vai definir todas as permissões de leitura como TRUE
					// sem precisar definir na tabela Permissou
					// mas continua a obedecer as permissões que contiver na tabela Permissou.
					// O desenvolvedor que definir tela que apenas o usuário Mestre pode acessar,
					// deve passar o parâmetro ignoraMestre como TRUE para a função.
					if (fMestre == true && funcionario == Config.IdUsuario && codigo >= 1010000 && codigo <= 9030500)
					{
						return true;
					}
				}
			}

			if (fSeguranca == null)
			{
				fSeguranca = new DbSeguranca(Config);
			}
			return fSeguranca.PermissoesV6(codigo, funcionario, escrita, defaultValue);
		}

		public int OrdenacoesV6(int codigo, int funcionario, bool escrita = false, int defaultValue = 0)
		{
			if (fSeguranca == null)
			{
				fSeguranca = new DbSeguranca(Config);
			}
			return fSeguranca.Ordenacao(codigo, funcionario, escrita, defaultValue);
		}

		public void OnEvento(string parametro)
		{
			// Cached only when the host returns a non-null object, otherwise looked up again next
			// time. Any error raising the event is swallowed.
			if (fObjectClassEvent == null && fHostContainer != null)
			{
				PropertyInfo propObjectClassEvent = fHostContainer.GetType().GetProperty("ObjectClassEvent");
				if (propObjectClassEvent != null)
				{
					try
					{
						fObjectClassEvent = propObjectClassEvent.GetValue(fHostContainer, null);
					}
					catch (Exception)
					{
						fObjectClassEvent = null;
					}
				}
			}

			if (fObjectClassEvent != null)
			{
				try
				{
					fObjectClassEvent.GetType().InvokeMember("DotNetRaiseEvent", BindingFlags.InvokeMethod, null, fObjectClassEvent, new object[] { parametro });
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
