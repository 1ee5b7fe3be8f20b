using System.ComponentModel;
using System.Windows.Forms;

namespace Garlavel.Controls
{
	/// <summary>
	/// Provê uma hospedagem para os editores de cadastros locais.
	/// </summary>
	[ToolboxItem(false)]
	public class ExCadastroLocal : ExBase
	{
		#region Virtual Functions

		/// <summary>
		/// Returns an empty string by default; overrides define which commands exist.
		/// </summary>
		protected virtual string OnExecutar(string parametros)
		{
			return string.Empty;
		}

		#endregion
		
		#region Métodos & Funções de Acesso Externo

		public string Executar(string parametros)
		{
			return OnExecutar(parametros);
		}

		#endregion
	}
}
