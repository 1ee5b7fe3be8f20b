/*
 * Describes an outcome as a code, a message and a success flag, all settable.
 */
namespace Garlavel {
    public interface IResult {
        string Codigo { get; set; }
        string Mensagem { get; set; }
        bool Sucesso { get; set; }
    }
}
