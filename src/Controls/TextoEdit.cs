using System.ComponentModel;
using System.Windows.Forms;

namespace Garlavel.Controls
{
	/// <summary>
	/// Caixa de texto dos editores; DataField guarda o nome do campo do banco que ela edita.
	/// </summary>
	[ToolboxItem(true)]
	public class TextoEdit : TextBox
	{
		/// <summary>
		/// Nome do campo do banco de dados ligado a este controle.
		/// </summary>
		[DefaultValue(null)]
		[Category("Data")]
		public string DataField { get; set; }
	}
}
