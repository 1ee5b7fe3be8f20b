using System;

namespace Garlavel
{
    /// <summary>
    /// A new instance starts as successful.
    /// </summary>
    public class InfoResult : IResult
    {
        public InfoResult()
        {
            Sucesso = true;
        }

        public string Codigo { get; set; }
        public string Mensagem { get; set; }
        public bool Sucesso { get; set; }

        /// <summary>
        /// A null or empty message means success; any text means failure.
        /// </summary>
        public void SetMensagem(string value)
        {
            Mensagem = value;
            Sucesso = String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// With Codigo "E1" and Mensagem "falha" the result is "(E1) falha". Without Codigo, only
        /// Mensagem is returned.
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(Codigo))
                return Mensagem;

            return String.Format("({0}) {1}", Codigo, Mensagem);
        }
    }

    public class PixPagamento : InfoResult
    {
        public string NSU { get; set; }
    }

    /// <summary>
    /// Cobrança Pix criada para um recebimento: o txid, o BR Code (copia e cola) e a sua imagem QR.
    /// </summary>
    public class PixCobranca
    {
        public string Txid { get; set; }
        public string QrCodeString { get; set; }
        public System.Drawing.Image QrCodeImage { get; set; }
    }
}
