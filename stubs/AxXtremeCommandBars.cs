// Stand-in for the Codejock XtremeCommandBars ActiveX command bars (not available here):
// a plain WinForms Control, no COM and no AxHost, that only keeps its VisualTheme and OcxState.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxXtremeCommandBars
{
    public class AxCommandBars : Control, ISupportInitialize
    {
        public int VisualTheme { get; set; }

        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
