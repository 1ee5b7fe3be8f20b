using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Garlavel
{
	/// <summary>
	/// Observa as caixas de texto, combos e caixas de marcação de uma coleção de controles e avisa
	/// (Alterou) quando um valor passa a diferir do valor de referência. Enquanto Suspenso nada é
	/// avisado; Reset toma os valores presentes como nova referência.
	/// </summary>
	public class EditorUtil
	{
		private readonly List<Control> fControles = new List<Control>();
		private readonly Dictionary<Control, object> fValores = new Dictionary<Control, object>();

		/// <summary>
		/// Verdadeiro enquanto o código (e não o usuário) preenche os controles.
		/// </summary>
		public bool Suspenso { get; set; }

		public event EventHandler Alterou;

		/// <param name="controles">Controles observados.</param>
		/// <param name="recursivo">Observa também os controles dos contêineres filhos.</param>
		public EditorUtil(Control.ControlCollection controles, bool recursivo)
		{
			if (controles != null)
				Registrar(controles, recursivo);

			Reset();
		}

		private void Registrar(Control.ControlCollection controles, bool recursivo)
		{
			foreach (Control control in controles)
			{
				if (control is TextBox)
				{
					((TextBox)control).TextChanged += Controle_Alterado;
					fControles.Add(control);
				}
				else if (control is ComboBox)
				{
					ComboBox combo = (ComboBox)control;
					combo.SelectedIndexChanged += Controle_Alterado;
					combo.TextChanged += Controle_Alterado;
					fControles.Add(control);
				}
				else if (control is CheckBox)
				{
					((CheckBox)control).CheckStateChanged += Controle_Alterado;
					fControles.Add(control);
				}
				else if (recursivo && control.HasChildren)
				{
					Registrar(control.Controls, true);
				}
			}
		}

		private static object Valor(Control control)
		{
			CheckBox check = control as CheckBox;
			if (check != null)
				return check.CheckState;

			// Para TextBox e ComboBox (inclusive DropDownList) o texto mostrado é o valor.
			return control.Text ?? string.Empty;
		}

		/// <summary>
		/// Toma os valores presentes como referência.
		/// </summary>
		public void Reset()
		{
			foreach (Control control in fControles)
				fValores[control] = Valor(control);
		}

		private void Controle_Alterado(object sender, EventArgs e)
		{
			if (Suspenso)
				return;

			Control control = (Control)sender;
			object referencia;
			if (fValores.TryGetValue(control, out referencia) && Equals(referencia, Valor(control)))
				return;

			if (Alterou != null)
				Alterou(this, EventArgs.Empty);
		}
	}
}
