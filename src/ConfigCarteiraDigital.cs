/*
 * Hosts the settings screen for a digital wallet payment record. A combo lists the concrete PSP
 * subclasses found by reflection, and the chosen one's editor control is placed below it.
 * Credentials are kept as one '|'-separated string in Tabela_Pgto.Credenciais, and its first field
 * names the PSP type. Carregar reads that string and selects the matching item, and Gravar writes
 * back what the active editor's PSP produces. fActiveEditor links the combo selection to Gravar,
 * Critica and the CREDENCIAIS.GET command. OnInitInterface must run before Carregar, because
 * Carregar only matches items already in the combo.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garlavel.Controls;

namespace Garlavel
{
	public class ConfigCarteiraDigital : ExCadastroLocal
	{
		private System.ComponentModel.IContainer components;
		private ComboEdit comboTipo;
		private LabelEdit labelTipo;
		
		/// <summary>
		/// Editor of the selected PSP while it is on screen; null when nothing is selected or after
		/// Limpar.
		/// </summary>
		private ConfigEditor fActiveEditor;

		public ConfigCarteiraDigital()
		{
			// Lets the control itself take focus and be reached with Tab.
			SetStyle(ControlStyles.Selectable, true);
			TabStop = true;

			InitializeComponent();
		}

		/// <summary>
		/// SetHost creates Config before calling this, so the window settings can be written here.
		/// </summary>
		protected override void OnSetHost()
		{
			base.OnSetHost();
			Config.FixedSizeForm = true;
			Config.MinButton = false;
			Config.MaxButton = true;
			Config.Caption = "Configuração";
		}

		private void Parent_LostFocus(object sender, EventArgs e)
		{
			comboTipo.Focus();
		}

		protected override void OnInitInterface()
		{
			TemaUtil.BasePath = System.IO.Path.GetDirectoryName(Config.DbArquivo);
			TemaUtil.SetTema(TemaUtil.Lista.Where(item => item.ID == Config.TemaAtual).FirstOrDefault());
			TemaUtil.UpdateControlsLayout(this);

			// Cleared first so a second call does not list each type twice; the old InfoPSP items
			// and their cached PSP instances are replaced.
			comboTipo.Items.Clear();

			var excluir = new string[0];
			// Unless the license CNPJ equals this literal, the PixBancoGerencianet type is left
			// out of the list.
			if (Config.LicCNPJ != "11222333000181")
			{
				excluir = new string[] { typeof(PixBancoGerencianet).Name };
			}

			// Every non-abstract subclass of PSP in this assembly becomes an option, shown by its
			// DisplayName when the attribute is present, else by its type name.
			var types = Assembly.GetExecutingAssembly().GetTypes().Where(item => item.IsSubclassOf(typeof(PSP)) && !item.IsAbstract && !excluir.Contains(item.Name));
			foreach (var type in types)
			{
				var nome = type.Name;
				if (Attribute.IsDefined(type, typeof(DisplayNameAttribute)))
				{
					var attr = type.GetCustomAttribute<DisplayNameAttribute>();
					nome = attr.DisplayName;
				}

				comboTipo.Items.Add(
					new InfoPSP() { Type = type, Name = nome }
				);
			}
		}

		/// <summary>
		/// Forms are tested in this order: ':=', then a trailing '.GET', then ':'. Because ':='
		/// also contains ':', that text never reaches the last switch. 'Credenciais.Get' returns
		/// the active PSP's credential string, or empty when no editor is shown. 'LIMPAR:' clears
		/// the screen. Text matching none of the forms returns an empty string.
		/// </summary>
		protected override string OnExecutar(string parametros)
		{
			string retorno = string.Empty;

			if (parametros == null) parametros = string.Empty;

			string[] tokens = null;
			if (parametros.Contains(":="))
			{
				tokens = parametros.Split(new string[] { ":=" }, 2, StringSplitOptions.None);
			}
			else if (parametros.Trim().ToUpper().EndsWith(".GET"))
			{
				tokens = parametros.Split(new string[] { "." }, StringSplitOptions.None);
				retorno = "";

				switch (tokens[0].ToUpper())
				{
					case "CREDENCIAIS":
						if (fActiveEditor != null)
						{
							retorno = PSP.Credenciais(fActiveEditor.PSP);
						}
						break;
				}
			}
			else if (parametros.Contains(":"))
			{
				tokens = parametros.Split(new string[] { ":" }, 2, StringSplitOptions.None);

				switch (tokens[0].ToUpper())
				{
					case "CRITICA":
						retorno = Critica();
						break;
					case "LIMPAR":
						Limpar();
						retorno = "";
						break;
					default:
						// Unknown names are reported and an empty string is returned.
						MessageBox.Show("Comando não implementado, ou definido errado: " + parametros, "Garlavel", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
				}
			}

			return retorno;
		}

		public void Carregar(string codigo)
		{
			var credenciais = "";

			long id;
			// A codigo that does not parse leaves id at 0, so the query then looks up Codigo = 0.
			long.TryParse(codigo, out id);

			using (var sql = new DbSql(Config))
			{
				var value = sql.ExecuteScalar("SELECT Credenciais FROM Tabela_Pgto WHERE Codigo = " + id);
				if (value != null)
				{
					credenciais = value.ToString();
				}
			}

			if (!string.IsNullOrEmpty(credenciais))
			{
				var notSelected = true;

				var valores = credenciais.Split('|');
				var psps = comboTipo.Items.OfType<InfoPSP>();
				foreach (var psp in psps)
				{
					// An item matches when the first field equals its type name, ignoring case and
					// outer spaces; for example 'PixBancoItau|...' selects the PixBancoItau item.
					if (valores[0].Trim().ToUpper() == psp.ID.Trim().ToUpper())
					{
						// The PSP gets the credentials first. Setting SelectedItem then, if the
						// selection changes, shows the editor and calls ValoresPadrao, and
						// Editor.Carregar runs last.
						PSP.Credenciais(credenciais, psp.PSP);
						comboTipo.SelectedItem = psp;
						psp.PSP.Editor.Carregar();
						notSelected = false;
					}
				}
				// A stored type missing from the combo, such as one left out by the license check,
				// clears the screen.
				if (notSelected) Limpar();
			}
			else
			{
				Limpar();
			}

			// Reset last so that loading leaves the screen marked as unchanged.
			Config.Alterado = false;
		}

		public void Gravar(string codigo)
		{
			string credenciais = "";
			// With no editor shown the column is set from an empty string.
			if (fActiveEditor != null)
			{
				credenciais = PSP.Credenciais(fActiveEditor.PSP);
			}

			long id;
			long.TryParse(codigo, out id);

			using (DbSql sql = new DbSql(Config))
			{
				var result = sql.ExecuteNonQueryResult(string.Format("UPDATE Tabela_Pgto SET Credenciais = {0} WHERE Codigo = {1}", sql.Con_Texto(credenciais), id));
				// A failed update is shown and the screen stays changed.
				if (!result.Sucesso)
				{
					MessageBox.Show(result.Mensagem);
					return;
				}
			}
			if (fActiveEditor != null)
			{
				// The editor is told of the save only after the UPDATE succeeded.
				fActiveEditor.Gravou();
			}

			Config.Alterado = false;
		}

		public void Limpar()
		{
			// Reading PSP creates each item's instance if needed, so every listed type is
			// instantiated and each editor is cleared, not only the active one.
			comboTipo.Items.OfType<InfoPSP>().ToList().ForEach(f => f.PSP.Editor.Limpar());
			// This raises SelectedIndexChanged with no item, which the handler ignores, so the
			// editor is detached below.
			comboTipo.SelectedItem = null;

			if (fActiveEditor != null)
			{
				if (Controls.Contains(fActiveEditor))
				{
					Controls.Remove(fActiveEditor);
				}
				fActiveEditor.Visible = false;
				fActiveEditor = null;
			}
		}

		/// <summary>
		/// Only the screen is cleared and marked unchanged; no row is deleted here.
		/// </summary>
		public void Excluir(string codigo)
		{
			Excluir();
		}

		public void Excluir()
		{
			Limpar();
			Config.Alterado = false;
		}

		public string Critica()
		{
			// With no type chosen an error is shown and "false" is returned; otherwise the active
			// editor's Critica result is returned as text.
			if (fActiveEditor == null)
			{
				MessageBox.Show("Nenhum tipo de Carteira Digital informado.", Program.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				return fActiveEditor.PSP.Editor.Critica().ToString();
			}
			return "false";
		}

		private void comboTipo_SelectedIndexChanged(object sender, EventArgs e)
		{
			var item = comboTipo.SelectedItem as InfoPSP;
			if (item != null)
			{
				// The previous editor is detached and hidden only when a different PSP is chosen;
				// reselecting the same one keeps it.
				if (fActiveEditor != null && !fActiveEditor.Equals(item.PSP.Editor))
				{
					if (Controls.Contains(fActiveEditor))
					{
						Controls.Remove(fActiveEditor);
					}
					fActiveEditor.Visible = false;
					fActiveEditor = null;
				}

				fActiveEditor = item.PSP.Editor;
				fActiveEditor.Config = Config;
				Controls.Add(fActiveEditor);
				// Placed 3 pixels below the combo, for example y = 9 + 21 + 3 = 33 with the
				// designer sizes.
				fActiveEditor.Location = new System.Drawing.Point(0, comboTipo.Top + comboTipo.Height + 3);
				// SendToBack keeps the combo and label above the editor; Config is set before
				// Controls.Add runs the editor's OnLoad, which reads it.
				fActiveEditor.SendToBack();
				fActiveEditor.Visible = true;
				fActiveEditor.ValoresPadrao();
			}
		}

		/// <summary>
		/// Combo item pairing a PSP type with its display text. The PSP is created on first use
		/// through the type's parameterless constructor and then reused, so its editor keeps its
		/// state while the item stays in the combo.
		/// </summary>
		public class InfoPSP
		{
			private PSP fPSP;
			public string ID { get { return Type.Name; } }
			public string Name { get; set; }
			public Type Type { get; set; }

			public PSP PSP
			{
				get
				{
					if (fPSP == null)
					{
						fPSP = (PSP)Activator.CreateInstance(Type);
					}
					return fPSP;
				}
			}

			public override string ToString()
			{
				return Name;
			}
		}

		public void Testar()
		{
			// Fills the combo before loading, as Carregar needs.
			OnInitInterface();
			Carregar("1000038");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Code generated by the Windows Form Designer

		private void InitializeComponent()
		{
			this.comboTipo = new Garlavel.Controls.ComboEdit();
			this.labelTipo = new Garlavel.Controls.LabelEdit();
			this.SuspendLayout();
			// 
			// comboTipo
			// 
			this.comboTipo.DataField = null;
			this.comboTipo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboTipo.FormattingEnabled = true;
			this.comboTipo.Location = new System.Drawing.Point(107, 9);
			this.comboTipo.Name = "comboTipo";
			this.comboTipo.Size = new System.Drawing.Size(130, 21);
			this.comboTipo.TabIndex = 3;
			this.comboTipo.SelectedIndexChanged += new System.EventHandler(this.comboTipo_SelectedIndexChanged);
			// 
			// labelTipo
			// 
			this.labelTipo.Location = new System.Drawing.Point(11, 7);
			this.labelTipo.Name = "labelTipo";
			this.labelTipo.Size = new System.Drawing.Size(94, 23);
			this.labelTipo.TabIndex = 4;
			this.labelTipo.Text = "Tipo";
			this.labelTipo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ConfigCarteiraDigital
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
			this.Controls.Add(this.comboTipo);
			this.Controls.Add(this.labelTipo);
			this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.Name = "ConfigCarteiraDigital";
			this.Size = new System.Drawing.Size(401, 97);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
