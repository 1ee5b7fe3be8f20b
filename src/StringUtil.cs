using System;
using System.Globalization;
using System.Text;

namespace Garlavel
{
	/// <summary>
	/// Rotinas de texto de uso geral.
	/// </summary>
	public static class StringUtil
	{
		/// <summary>
		/// Chave que mistura a data na senha do dia.
		/// </summary>
		private const string fChaveSenhaDia = "GARLAVEL";

		/// <summary>
		/// Remove os acentos (e a cedilha) do texto: "São João" vira "Sao Joao". Null volta vazio.
		/// </summary>
		public static string SemAcentos(string texto)
		{
			if (string.IsNullOrEmpty(texto))
				return string.Empty;

			// Na forma D cada letra acentuada se separa em letra + marca; as marcas são descartadas.
			string decomposto = texto.Normalize(NormalizationForm.FormD);
			StringBuilder sbTexto = new StringBuilder(decomposto.Length);
			foreach (char c in decomposto)
			{
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
					sbTexto.Append(c);
			}
			return sbTexto.ToString().Normalize(NormalizationForm.FormC);
		}

		/// <summary>
		/// Senha mestre válida somente no dia de hoje: a data (ddMMyyyy) criptografada com a chave
		/// fixa, 16 dígitos hexadecimais em maiúsculas. Muda à meia-noite e nunca é vazia.
		/// </summary>
		public static string SenhaDia
		{
			get
			{
				string data = DateTime.Today.ToString("ddMMyyyy", CultureInfo.InvariantCulture);
				return CriptografiaUtil.Criptografar(data, fChaveSenhaDia);
			}
		}
	}
}
