/*
 * Wraps an operation's outcome (success flag, code, message) with a typed payload, and can copy
 * the outcome to or from other IResult objects.
 */
using System;

namespace Garlavel {
    public class ItemResult<T> : IDisposable, IResult {
        public bool Sucesso { get; set; }
        public string Codigo { get; set; }
        public string Mensagem { get; set; }
        public T Dados { get; set; }

        /// <summary>
        /// Disposes the payload when it is disposable, clears it, and then forces a full garbage
        /// collection.
        /// </summary>
        public void Dispose() {
            if (Dados != null && Dados is IDisposable) {
                ((IDisposable)Dados).Dispose();
            }
            Dados = default(T);
            GC.Collect();
        }

        public InfoResult ToInfoResult() {
            return new InfoResult() { Sucesso = Sucesso, Codigo = Codigo, Mensagem = Mensagem };
        }

        public void From(IResult info) {
            Codigo = info.Codigo;
            Mensagem = info.Mensagem;
            Sucesso = info.Sucesso;
        }

        /// <summary>
        /// With Codigo "E1" and Mensagem "Falha", the text is "(E1) Falha"; without a code, only
        /// the message is returned.
        /// </summary>
        public override string ToString() {
            return string.IsNullOrEmpty(Codigo) ? Mensagem : string.Format("({0}) {1}", Codigo, Mensagem);
        }
    }
}
