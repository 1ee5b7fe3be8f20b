/*
 * Holds settable values with no behavior of its own: two ints, two strings and six booleans, with
 * no mapping attributes.
 */
namespace Garlavel {
    public class FuncionarioInfo
    {
        public int Codigo { get; set; }

        public bool Flag { get; set; }

        public bool Gerencia { get; set; }

        public bool SenhaOk { get; set; }

        public string Nome { get; set; }

        public bool Menos { get; set; }

        public bool Mestre { get; set; }

        public string Senha { get; set; }

        public int TemaGarlavel { get; set; }

        public bool Vendedor { get; set; }
    }
}
