/*
 * Provides two reversible ways to scramble text, each with a public encrypt and decrypt method
 * that pass a direction flag to one shared body. Without a key, each character is shifted by an
 * offset that depends on its position. With a key, characters are XORed with a repeated key and
 * written as hex digits, and decryption reads those digits back before XORing.
 */
namespace Garlavel {
    using System;
    using System.Linq;

    public class CriptografiaUtil
    {
        public static string Criptografar(string texto, string chave) { return Criptografar(texto, chave, true); }

        public static string Criptografar(string texto)
        {
            const bool criptografar = true;
            return Criptografar(texto, criptografar);
        }

        public static string Descriptografar(string texto, string chave) { return Criptografar(texto, chave, false); }

        public static string Descriptografar(string texto)
        {
            const bool criptografar = false;
            return Criptografar(texto, criptografar);
        }

        /// <summary>
        /// Null or empty text comes back unchanged. Encryption uppercases first and decryption does
        /// not restore case, so "ab" encrypts to "DS" ('A'+3, 'B'+17) and decrypts to "AB".
        /// </summary>
        private static string Criptografar(string texto, bool criptografar)
        {
            string result;

            if (string.IsNullOrEmpty(texto)) { return texto; }

            if (criptografar) { texto = texto.ToUpper(); }
            var v = texto.ToCharArray();
            for (var i = 0; i < v.Length; i++)
            {
                // Even indexes (first, third, ...) move by 3 and odd indexes by 17; the flag's
                // sign makes decryption undo exactly these offsets.
                if ((i + 1) % 2 > 0)
                {
                    v[i] = Convert.ToChar(Convert.ToInt32(v[i]) + (3 * (criptografar ? 1 : (-1))));
                }
                else
                {
                    v[i] = Convert.ToChar(Convert.ToInt32(v[i]) + (17 * (criptografar ? 1 : (-1))));
                }
            }

            result = new string(v);
            return result;
        }

        private static string Criptografar(string texto, string chave, bool criptografar)
        {
            string result = string.Empty;

            // The whole key is repeated until it is at least as long as the text, so key "ab" for
            // five characters becomes "ababab"; key characters past the text length are ignored.
            if (chave.Length < texto.Length)
            {
                var str = chave;
                for (; str.Length < texto.Length; str += chave)
                {
                }
                chave = str;
            }

            // Decryption must turn the hex text back into characters before the XOR, reversing the
            // order that encryption uses at the end.
            if (!criptografar) { texto = Transforma(texto, true); }

            string tAux;
            for (int i=0; i < texto.Length; i++)
            {
                // Example: text "A" with key "B" gives 65 XOR 66 = 3, which Transforma writes as
                // "03"; decrypting "03" yields 3 XOR 66 = 65, which is "A".
                tAux = Convert.ToChar(Convert.ToInt32(texto[i]) ^ Convert.ToInt32(chave[i])).ToString();
                result = result + tAux;
            }

            if (criptografar) { result = Transforma(result, false); }

            return result;
        }

        /// <summary>
        /// With abrir true, reads the text two hex digits at a time and builds one character from
        /// each pair. With false, writes each character as hex, putting a "0" before codes up to
        /// 15.
        /// </summary>
        private static string Transforma(string texto, bool abrir)
        {
            int i;
            string tc="";
            var d9 = Convert.ToChar(57);
            var d7 = Convert.ToChar(55);
            var d0 = Convert.ToChar(48);
            var d16 = Convert.ToChar(16);
            var d15 = Convert.ToChar(15);


            if (abrir)
            {
                for (i = 1; i <= texto.Length; i += 2)
                {
                    var tav = texto.Substring(i - 1, 2);
                    var ch1 = tav.First();
                    var ch2 = tav.Last();
                    tc = tc + (((char)((d16 * (ch1 > d9 ? (ch1 - d7) : (ch1 - d0))) + (ch2 > d9 ? (ch2 - d7) : (ch2 - d0))))).ToString();
                }
            }
            else
            {
                for (i = 1; i <= texto.Length; i += 1)
                {
                    var s = texto.Substring(i - 1, 1);
                    var ch = s[0];
                    tc = tc + 
                        (ch > d15 ? Convert.ToInt32(s[0]).ToString("X")[0].ToString() : "0") +
                        Convert.ToInt32(s[0]).ToString("X").Last().ToString();
                }
            }
            return tc;
        }
    }
}
