using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using QRCoder;

namespace Garlavel
{
	/// <summary>
	/// Gera imagens de QR Code (QRCoder).
	/// </summary>
	public class CodeQrCode
	{
		/// <summary>
		/// Imagem quadrada de tamanho x tamanho pixels com o QR Code do texto (preto sobre branco,
		/// com a margem de silêncio). Os módulos são inteiros e o código fica centrado.
		/// </summary>
		public Image Generate(string texto, int tamanho)
		{
			using (QRCodeGenerator gerador = new QRCodeGenerator())
			using (QRCodeData dados = gerador.CreateQrCode(texto ?? string.Empty, QRCodeGenerator.ECCLevel.M))
			using (QRCode qrCode = new QRCode(dados))
			{
				// ModuleMatrix já inclui a margem de silêncio.
				int modulos = dados.ModuleMatrix.Count;
				int pixelsPorModulo = Math.Max(1, tamanho / modulos);

				using (Bitmap codigo = qrCode.GetGraphic(pixelsPorModulo, Color.Black, Color.White, true))
				{
					Bitmap imagem = new Bitmap(tamanho, tamanho);
					using (Graphics g = Graphics.FromImage(imagem))
					{
						g.Clear(Color.White);
						g.InterpolationMode = InterpolationMode.NearestNeighbor;
						g.PixelOffsetMode = PixelOffsetMode.Half;

						if (codigo.Width <= tamanho)
						{
							int margem = (tamanho - codigo.Width) / 2;
							g.DrawImage(codigo, new Rectangle(margem, margem, codigo.Width, codigo.Height));
						}
						else
						{
							// Menor que um pixel por módulo: reduz (a leitura pode falhar).
							g.DrawImage(codigo, new Rectangle(0, 0, tamanho, tamanho));
						}
					}
					return imagem;
				}
			}
		}
	}
}
