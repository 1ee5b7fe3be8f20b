using System.ComponentModel;
using System.Windows.Forms;

namespace Garlavel.Controls
{
	/// <summary>
	/// Combo dos editores; DataField guarda o nome do campo do banco que ele edita.
	/// </summary>
	[ToolboxItem(true)]
	public class ComboEdit : ComboBox
	{
		/// <summary>
		/// Nome do campo do banco de dados ligado a este controle.
		/// </summary>
		[DefaultValue(null)]
		[Category("Data")]
		public string DataField { get; set; }
	}
}
