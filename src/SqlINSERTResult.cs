/*
 * InfoResult type returned by DbTabelaDef.INSERT, adding no members.
 */
namespace Garlavel {
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class SqlINSERTResult : InfoResult {}
}
