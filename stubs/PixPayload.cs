// Stand-in for the Pix payload library (NuGet pix-payload-generator.net, not served here),
// written from its one caller (OpCarteiraDigital.Criar) and the public Pix BR Code format
// (EMV QRCPS, static code): each field is ID + 2-digit length + value, ending with a CRC16.
// Declared in the global namespace, as the caller has no using for it.
using System.Globalization;
using System.Text;

public class Cobranca
{
    public Cobranca(string chave)
    {
        Chave = chave;
    }

    public string Chave { get; }

    public Valor Valor { get; } = new Valor();

    public Payload ToPayload(string txid, Merchant merchant)
    {
        return new Payload(Chave, Valor.Original, txid, merchant);
    }
}

public class Valor
{
    // The amount as text in the current culture, e.g. "12,50" under pt-BR.
    public string Original { get; set; }
}

public class Merchant
{
    public Merchant(string nome, string cidade)
    {
        Nome = nome;
        Cidade = cidade;
    }

    public string Nome { get; }

    public string Cidade { get; }
}

public class Payload
{
    private readonly string fChave;
    private readonly string fValor;
    private readonly string fTxid;
    private readonly Merchant fMerchant;

    public Payload(string chave, string valor, string txid, Merchant merchant)
    {
        fChave = chave;
        fValor = valor;
        fTxid = txid;
        fMerchant = merchant;
    }

    public string GenerateStringToQrCode()
    {
        string valor = decimal.Parse(fValor, CultureInfo.CurrentCulture).ToString("0.00", CultureInfo.InvariantCulture);

        StringBuilder sb = new StringBuilder();
        sb.Append(Campo("00", "01"));
        sb.Append(Campo("26", Campo("00", "br.gov.bcb.pix") + Campo("01", fChave)));
        sb.Append(Campo("52", "0000"));
        sb.Append(Campo("53", "986"));
        sb.Append(Campo("54", valor));
        sb.Append(Campo("58", "BR"));
        sb.Append(Campo("59", Limitar(fMerchant.Nome, 25)));
        sb.Append(Campo("60", Limitar(fMerchant.Cidade, 15)));
        sb.Append(Campo("62", Campo("05", string.IsNullOrEmpty(fTxid) ? "***" : fTxid)));
        sb.Append("6304");
        sb.Append(Crc16(sb.ToString()).ToString("X4"));
        return sb.ToString();
    }

    private static string Campo(string id, string valor)
    {
        return id + valor.Length.ToString("00") + valor;
    }

    private static string Limitar(string texto, int tamanho)
    {
        return texto.Length > tamanho ? texto.Substring(0, tamanho) : texto;
    }

    // CRC16/CCITT-FALSE: polynomial 0x1021, initial value 0xFFFF.
    private static ushort Crc16(string texto)
    {
        ushort crc = 0xFFFF;
        foreach (byte b in Encoding.UTF8.GetBytes(texto))
        {
            crc ^= (ushort)(b << 8);
            for (int i = 0; i < 8; i++)
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
        }
        return crc;
    }
}
