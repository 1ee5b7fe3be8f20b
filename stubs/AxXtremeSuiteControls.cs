// Stand-in for the Codejock XtremeSuiteControls ActiveX push button (not available here):
// a plain WinForms Button, no COM and no AxHost. A click (mouse, keyboard or PerformClick)
// raises ClickEvent. The caption would come from OcxState, which is absent (null), so a
// button without Text shows its Name.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxXtremeSuiteControls
{
    public class AxPushButton : Button, ISupportInitialize
    {
        public event EventHandler ClickEvent;

        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            if (string.IsNullOrEmpty(Text))
                Text = Name;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ClickEvent?.Invoke(this, e);
        }
    }
}
