/*
 * Checks that FormPixLog.Copiar on an empty log leaves no text on the clipboard, and that two
 * AddText calls are copied as two lines joined by Environment.NewLine.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace Garlavel.Tests
{
    public class FormPixLogTests
    {
        [Fact]
        public void AddTextSeparaAsLinhasECopiarLevaOLogParaAAreaDeTransferencia()
        {
            using (var form = new FormPixLog())
            {
                Clipboard.SetText("antes");
                form.Copiar();
                Assert.False(Clipboard.ContainsText());

                form.AddText("linha um");
                form.AddText("linha dois");
                form.Copiar();
                Assert.Equal("linha um" + Environment.NewLine + "linha dois", Clipboard.GetText());
            }
        }
    }
}
