/*
 * Pix provider that does no bank conference: every operation it overrides returns a successful
 * InfoResult without using its arguments. Its settings are edited with
 * PixBancoSemConferenciaConfig.
 */
using System;

namespace Garlavel
{
    [System.ComponentModel.DisplayName("Pix Sem conferência")]
    public class PixBancoSemConferencia : PixBanco
    {
        /// <summary>
        /// Marked with the PSP attribute; none of this class's methods read it.
        /// </summary>
        [PSP]
        public bool PedeNSU { get; set; }

        public override InfoResult Inicializar()
        {
            return new InfoResult() { Sucesso = true };
        }

        public override InfoResult TestePix()
        {
            return new InfoResult() { Sucesso = true };
        }

        public override InfoResult Receber(String nome, String cpf, String chave, String solicitacao, decimal valor, string txid)
        {
            return new InfoResult() { Sucesso = true };
        }

        public override InfoResult Devolver(String e2eId, decimal valor)
        {
            return new InfoResult() { Sucesso = true };
        }

        internal override InfoResult Validar(decimal valor)
        {
            return new InfoResult() { Sucesso = true };
        }

        protected override ConfigEditor OnCriarEditor()
        {
            return new PixBancoSemConferenciaConfig();
        }
    }
}
