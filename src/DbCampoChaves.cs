/*
 * Key kinds of a field; DbSql.Inserir numbers a Calculada key without value as MAX+1 from 1.
 */
namespace Garlavel {
    public enum DbCampoChaves {
        Nenhuma,
        Simples,
        Calculada
    }
}
