using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Garlavel
{
	/// <summary>
	/// Tema visual: cores das telas e tema das barras de comando.
	/// </summary>
	public class Tema
	{
		public int ID { get; set; }
		public string Nome { get; set; }
		/// <summary>
		/// Valor para AxCommandBars.VisualTheme.
		/// </summary>
		public int VisualTheme { get; set; }
		public Color CorFundo { get; set; }
		public Color CorTexto { get; set; }
		public Color CorEditFundo { get; set; }
		public Color CorEditTexto { get; set; }

		public override string ToString()
		{
			return Nome;
		}
	}

	/// <summary>
	/// Temas embutidos e aplicação do tema atual às telas.
	/// </summary>
	public static class TemaUtil
	{
		private static readonly List<Tema> fLista = new List<Tema>
		{
			new Tema { ID = 1, Nome = "Padrão", VisualTheme = 2,
				CorFundo = SystemColors.Control, CorTexto = SystemColors.ControlText,
				CorEditFundo = SystemColors.Window, CorEditTexto = SystemColors.WindowText },
			new Tema { ID = 2, Nome = "Azul", VisualTheme = 5,
				CorFundo = Color.FromArgb(214, 227, 242), CorTexto = Color.FromArgb(21, 66, 139),
				CorEditFundo = Color.White, CorEditTexto = Color.Black },
			new Tema { ID = 3, Nome = "Prata", VisualTheme = 6,
				CorFundo = Color.FromArgb(233, 236, 239), CorTexto = Color.FromArgb(60, 60, 60),
				CorEditFundo = Color.White, CorEditTexto = Color.Black },
			new Tema { ID = 4, Nome = "Escuro", VisualTheme = 7,
				CorFundo = Color.FromArgb(45, 45, 48), CorTexto = Color.FromArgb(241, 241, 241),
				CorEditFundo = Color.FromArgb(30, 30, 30), CorEditTexto = Color.FromArgb(241, 241, 241) },
		};

		private static Tema fAtual = fLista[0];

		/// <summary>
		/// Temas disponíveis; o primeiro é o padrão.
		/// </summary>
		public static IList<Tema> Lista
		{
			get { return fLista.AsReadOnly(); }
		}

		/// <summary>
		/// Tema em uso (nunca nulo).
		/// </summary>
		public static Tema Atual
		{
			get { return fAtual; }
		}

		/// <summary>
		/// Pasta base das telas (a pasta do banco de dados).
		/// </summary>
		public static string BasePath { get; set; }

		/// <summary>
		/// Escolhe o tema pelo código; um código desconhecido escolhe o primeiro.
		/// </summary>
		public static void SetTema(int id)
		{
			SetTema(fLista.FirstOrDefault(item => item.ID == id));
		}

		/// <summary>
		/// Escolhe o tema; null escolhe o primeiro.
		/// </summary>
		public static void SetTema(Tema tema)
		{
			fAtual = tema ?? fLista[0];
		}

		/// <summary>
		/// Aplica o tema visual atual às barras de comando.
		/// </summary>
		public static void Configurar(AxXtremeCommandBars.AxCommandBars bars)
		{
			if (bars != null)
				bars.VisualTheme = fAtual.VisualTheme;
		}

		/// <summary>
		/// Dá ao controle e a todos os seus filhos as cores do tema atual; os filhos adicionados
		/// depois também recebem as cores.
		/// </summary>
		public static void UpdateControlsLayout(Control control)
		{
			if (control == null)
				return;

			Aplicar(control, fAtual);

			// Remove antes de adicionar para não assinar duas vezes.
			control.ControlAdded -= Control_ControlAdded;
			control.ControlAdded += Control_ControlAdded;

			foreach (Control filho in control.Controls)
				UpdateControlsLayout(filho);
		}

		private static void Control_ControlAdded(object sender, ControlEventArgs e)
		{
			UpdateControlsLayout(e.Control);
		}

		private static void Aplicar(Control control, Tema tema)
		{
			if (control is TextBoxBase || control is ComboBox || control is ListBox)
			{
				control.BackColor = tema.CorEditFundo;
				control.ForeColor = tema.CorEditTexto;
			}
			else if (control is ButtonBase && !(control is CheckBox) && !(control is RadioButton))
			{
				// Botões mantêm o desenho do sistema.
			}
			else if (control is PictureBox)
			{
				// Imagens (QR Code) mantêm o próprio fundo.
			}
			else
			{
				// Fundo transparente continua transparente.
				if (control.BackColor != Color.Transparent)
					control.BackColor = tema.CorFundo;
				control.ForeColor = tema.CorTexto;
			}
		}

		/// <summary>
		/// Aplica o tema ao form e o mostra de modo modal.
		/// </summary>
		public static DialogResult ShowDialog(Form form, IWin32Window owner)
		{
			UpdateControlsLayout(form);

			if (owner == null)
			{
				if (form.StartPosition == FormStartPosition.CenterParent)
					form.StartPosition = FormStartPosition.CenterScreen;
				return form.ShowDialog();
			}
			return form.ShowDialog(owner);
		}
	}
}
