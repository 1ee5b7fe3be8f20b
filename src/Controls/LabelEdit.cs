using System.ComponentModel;
using System.Windows.Forms;

namespace Garlavel.Controls
{
	/// <summary>
	/// Rótulo dos campos dos editores.
	/// </summary>
	[ToolboxItem(true)]
	public class LabelEdit : Label
	{
	}
}
