// PixServer: a stand-in for the banks' Pix APIs (Banco do Brasil, Itaú, Gerencianet), which
// cannot be reached from here. It answers only the requests that PixBancoBB, PixBancoItau and
// PixBancoGerencianet send, with the JSON they read. Everything is kept in memory; no TLS, no
// client certificates.
//
// Start:
//   dotnet run --project stubs/PixServer -- --urls http://127.0.0.1:5099 \
//       --cliente bb:ID:SECRET --cliente itau:ID:SECRET --cliente gerencianet:ID:SECRET \
//       --token-temporario itau:ID:TOKEN
//   --cliente BANCO:ID:SECRET          a registered client (repeatable); BANCO is bb, itau or gerencianet
//   --token-temporario itau:ID:TOKEN   an Itaú temporary token for the certificate request (repeatable);
//                                      it registers client ID too (with no secret until a certificate is made)
//   --urls                             ASP.NET Core's own (default http://127.0.0.1:5099; port 0 picks a free one)
//
// Routes (a provider's UrlToken/UrlPix/Url is http://127.0.0.1:PORT/<banco>):
//   POST /bb/oauth/token               Basic id:secret; form grant_type, gw-dev-app-key, scope
//   POST /gerencianet/oauth/token      Basic id:secret; form grant_type
//   POST /itau/api/oauth/token         form client_id, client_secret, grant_type
//   POST /itau/seguranca/v1/certificado/solicitacao
//                                      "Bearer <temporary token>", a CSR (text/plain): signs it with
//                                      this server's CA and answers "Secret: <new secret>" + the PEM certificate
//   GET  /bb/pix/v1 | /itau/pix_recebimentos/v2/pix | /gerencianet/v2/pix        ?inicio=..&fim=.. (UTC)
//   PUT  <lista>/{e2eId}/devolucao/{id}   body {"valor":"12.50"}: 201 EM_PROCESSAMENTO
//   GET  <lista>/{e2eId}/devolucao/{id}   first GET EM_PROCESSAMENTO, DEVOLVIDO from the second on
//   POST /<banco>/pagar                the payer (not a bank API): body = BR Code text; records a Pix to
//                                      that bank, answers 201 with the Pix JSON
// The lists and refunds need "Bearer <token this server issued for that bank>"; /pagar needs none.
// Each bank keeps its own Pix: a Pix paid through /bb/pagar is listed and refunded only under /bb.
// Errors: OAuth {"error","error_description"}; BB {"erros":[{"mensagem",...}]}; Itaú/Gerencianet RFC 7807.

using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.WebUtilities;

var bancos = new[] { "bb", "itau", "gerencianet" };
var segredos = bancos.ToDictionary(b => b, b => new Dictionary<string, string?>()); // banco -> id -> secret
var temporarios = new Dictionary<string, string>();                                  // token -> Itaú client id
var tokens = new Dictionary<string, (string Banco, DateTime Expira)>();
var recebidos = new List<Pix>();
var trava = new object();

var argsAspNet = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if ((args[i] == "--cliente" || args[i] == "--token-temporario") && i + 1 < args.Length)
    {
        var partes = args[++i].Split(':', 3);
        if (partes.Length != 3 || !bancos.Contains(partes[0]) || (args[i - 1] == "--token-temporario" && partes[0] != "itau"))
        {
            Console.Error.WriteLine($"Argumento inválido: {args[i - 1]} {args[i]}");
            return 2;
        }
        if (args[i - 1] == "--cliente")
            segredos[partes[0]][partes[1]] = partes[2];
        else
        {
            temporarios[partes[2]] = partes[1];
            segredos["itau"].TryAdd(partes[1], null);
        }
    }
    else
        argsAspNet.Add(args[i]);
}

var builder = WebApplication.CreateBuilder(argsAspNet.ToArray());
if (!argsAspNet.Any(a => a.StartsWith("--urls")))
    builder.WebHost.UseUrls("http://127.0.0.1:5099");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
    o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
});
var app = builder.Build();

// One line per request, to read when a test fails.
app.Use(async (ctx, proximo) =>
{
    await proximo(ctx);
    Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss.fff} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

// The CA that signs the Itaú client certificates, made anew at each start.
using var chaveCa = RSA.Create(2048);
var pedidoCa = new CertificateRequest("CN=PixServer CA", chaveCa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
pedidoCa.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
pedidoCa.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
using var ca = pedidoCa.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));

foreach (var banco in bancos)
{
    string rotaPix = banco switch { "bb" => "/bb/pix/v1", "itau" => "/itau/pix_recebimentos/v2/pix", _ => "/gerencianet/v2/pix" };

    app.MapPost(banco == "itau" ? "/itau/api/oauth/token" : $"/{banco}/oauth/token", async (HttpContext ctx) =>
    {
        var texto = await LerTexto(ctx);
        var campos = LerCampos(texto);
        string? id = null, segredo = null;
        if (banco == "itau")
        {
            id = campos.GetValueOrDefault("client_id");
            segredo = campos.GetValueOrDefault("client_secret");
        }
        else if (ctx.Request.Headers.Authorization.ToString() is var basic && basic.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                var par = Encoding.UTF8.GetString(Convert.FromBase64String(basic[6..].Trim())).Split(':', 2);
                (id, segredo) = (par[0], par.Length > 1 ? par[1] : null);
            }
            catch (FormatException) { }
        }
        if (campos.GetValueOrDefault("grant_type") != "client_credentials")
            return ErroOAuth(400, "unsupported_grant_type", "grant_type deve ser client_credentials.");

        string token;
        lock (trava)
        {
            if (id == null || !segredos[banco].TryGetValue(id, out var certo) || certo == null || certo != segredo)
                return ErroOAuth(401, "invalid_client", "Client ID ou Client Secret inválido.");
            token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            tokens[token] = (banco, DateTime.UtcNow.AddSeconds(3600));
        }
        return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600, scope = "cob.read cob.write pix.read pix.write" });
    });

    app.MapGet(rotaPix, (HttpContext ctx) =>
    {
        if (!Autorizado(ctx)) return ErroToken();
        if (!LerData(ctx.Request.Query["inicio"], out var inicio) || !LerData(ctx.Request.Query["fim"], out var fim) || fim < inicio)
            return Erro(400, "RequisicaoInvalida", "Parâmetros inicio e fim são obrigatórios (yyyy-MM-ddTHH:mm:ssZ) e inicio não pode ser posterior a fim.");
        lock (trava)
        {
            var lista = recebidos.Where(p => p.Banco == banco && p.Horario >= inicio && p.Horario <= fim).Select(PixJson).ToList();
            return Results.Json(new
            {
                parametros = new { inicio = Iso(inicio), fim = Iso(fim), paginacao = new { paginaAtual = 0, itensPorPagina = 100, quantidadeDePaginas = 1, quantidadeTotalDeItens = lista.Count } },
                pix = lista,
            });
        }
    });

    app.MapPut(rotaPix + "/{e2eId}/devolucao/{id}", async (string e2eId, string id, HttpContext ctx) =>
    {
        if (!Autorizado(ctx)) return ErroToken();
        decimal valor;
        try
        {
            var json = JsonDocument.Parse(await LerTexto(ctx)).RootElement.GetProperty("valor");
            var texto = json.ValueKind == JsonValueKind.String ? json.GetString()! : json.GetRawText();
            if (!decimal.TryParse(texto, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out valor) || valor <= 0)
                throw new FormatException();
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or FormatException or InvalidOperationException)
        {
            return Erro(400, "RequisicaoInvalida", "Corpo deve ser {\"valor\":\"0.00\"} com valor positivo.");
        }
        lock (trava)
        {
            var pix = recebidos.FirstOrDefault(p => p.Banco == banco && p.EndToEndId == e2eId);
            if (pix == null) return Erro(404, "PixNaoEncontrado", $"Pix {e2eId} não encontrado.");
            if (pix.Devolucoes.Any(d => d.Id == id)) return Erro(409, "DevolucaoDuplicada", $"Já existe devolução com id {id}.");
            var resta = pix.Valor - pix.Devolucoes.Sum(d => d.Valor);
            if (valor > resta)
                return Erro(400, "DevolucaoAcimaDoValor", $"Valor da devolução ({Valor(valor)}) maior que o disponível para devolver ({Valor(resta)}).");
            var devolucao = new Devolucao(id, NovoId('D'), valor, Agora());
            pix.Devolucoes.Add(devolucao);
            return Results.Json(DevolucaoJson(devolucao), statusCode: 201);
        }
    });

    app.MapGet(rotaPix + "/{e2eId}/devolucao/{id}", (string e2eId, string id, HttpContext ctx) =>
    {
        if (!Autorizado(ctx)) return ErroToken();
        lock (trava)
        {
            var devolucao = recebidos.FirstOrDefault(p => p.Banco == banco && p.EndToEndId == e2eId)?.Devolucoes.FirstOrDefault(d => d.Id == id);
            if (devolucao == null) return Erro(404, "DevolucaoNaoEncontrada", $"Devolução {id} do Pix {e2eId} não encontrada.");
            devolucao.Consultas++;
            return Results.Json(DevolucaoJson(devolucao));
        }
    });

    app.MapPost($"/{banco}/pagar", async (HttpContext ctx) =>
    {
        var (chave, valor, txid, erro) = LerBrCode((await LerTexto(ctx)).Trim());
        if (erro != null) return Erro(400, "BrCodeInvalido", erro);
        lock (trava)
        {
            var pix = new Pix(banco, NovoId('E'), chave!, valor, txid, Agora());
            recebidos.Add(pix);
            return Results.Json(PixJson(pix), statusCode: 201);
        }
    });

    bool Autorizado(HttpContext ctx)
    {
        var cabecalho = ctx.Request.Headers.Authorization.ToString();
        if (!cabecalho.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return false;
        lock (trava)
            return tokens.TryGetValue(cabecalho[7..].Trim(), out var t) && t.Banco == banco && t.Expira > DateTime.UtcNow;
    }

    // BB answers its errors as {"erros":[{...,"mensagem":...}]}; the others as RFC 7807 (API Pix of the BCB).
    IResult Erro(int status, string codigo, string mensagem) => banco == "bb"
        ? Results.Json(new { erros = new[] { new { codigo, versao = "1", mensagem, ocorrencia = "PixServer" } } }, statusCode: status)
        : Results.Json(new { type = "https://pix.bcb.gov.br/api/v2/error/" + codigo, title = codigo, status, detail = mensagem }, statusCode: status);

    IResult ErroToken() => Erro(401, "AcessoNegado", "Token de acesso ausente, inválido ou expirado.");
}

app.MapPost("/itau/seguranca/v1/certificado/solicitacao", async (HttpContext ctx) =>
    ctx.Request.Headers.Authorization.ToString() is var bearer && bearer.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
        ? GerarCertificado(bearer[7..].Trim(), await LerTexto(ctx))
        : ErroOAuth(401, "invalid_token", "Token temporário ausente."));

IResult GerarCertificado(string tokenTemporario, string csr)
{
    string? id;
    lock (trava)
        if (!temporarios.TryGetValue(tokenTemporario, out id))
            return ErroOAuth(401, "invalid_token", "Token temporário inválido.");
    CertificateRequest pedido;
    try
    {
        pedido = CertificateRequest.LoadSigningRequestPem(csr, HashAlgorithmName.SHA256, CertificateRequestLoadOptions.Default, RSASignaturePadding.Pkcs1);
    }
    catch (Exception ex) when (ex is CryptographicException or ArgumentException)
    {
        return ErroOAuth(400, "invalid_request", "CSR inválido: " + ex.Message);
    }
    var cn = pedido.SubjectName.EnumerateRelativeDistinguishedNames().FirstOrDefault(r => r.GetSingleElementType().Value == "2.5.4.3")?.GetSingleElementValue();
    if (cn != id)
        return ErroOAuth(400, "invalid_request", $"O CN do CSR ({cn}) deve ser o client_id do token temporário.");

    pedido.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
    pedido.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
    pedido.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.2") }, false));
    using var certificado = pedido.Create(ca, DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1), RandomNumberGenerator.GetBytes(16));
    var segredo = Guid.NewGuid().ToString();
    lock (trava)
        segredos["itau"][id] = segredo;
    return Results.Text($"Secret: {segredo}\n{certificado.ExportCertificatePem()}\n", "text/plain", Encoding.UTF8);
}

app.Run();
return 0;

static IResult ErroOAuth(int status, string erro, string descricao) =>
    Results.Json(new { error = erro, error_description = descricao }, statusCode: status);

static async Task<string> LerTexto(HttpContext ctx)
{
    using var leitor = new StreamReader(ctx.Request.Body, Encoding.UTF8);
    return await leitor.ReadToEndAsync();
}

// RestSharp 106 sends the token fields form-encoded even when the provider sets
// "Content-Type: application/json", so the body is read as a form unless it is a JSON object.
static Dictionary<string, string> LerCampos(string texto)
{
    if (texto.TrimStart().StartsWith('{'))
    {
        try
        {
            return JsonDocument.Parse(texto).RootElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ToString());
        }
        catch (JsonException) { return new(); }
    }
    return QueryHelpers.ParseQuery(texto.Trim()).ToDictionary(p => p.Key, p => p.Value.ToString());
}

static bool LerData(string? texto, out DateTime data) =>
    DateTime.TryParse(texto, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out data);

// Present UTC time, to the whole second (as the lists show it).
static DateTime Agora() { var d = DateTime.UtcNow; return d.AddTicks(-(d.Ticks % TimeSpan.TicksPerSecond)); }

static string Iso(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

static string Valor(decimal v) => v.ToString("0.00", CultureInfo.InvariantCulture);

// "E" (endToEndId) or "D" (rtrId) + payer's ISPB + yyyyMMddHHmm + 11 alphanumerics: 32 characters.
static string NovoId(char prefixo) =>
    prefixo + "18236120" + DateTime.UtcNow.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture)
    + RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", 11);

static object PixJson(Pix p) => new { endToEndId = p.EndToEndId, txid = p.Txid, valor = Valor(p.Valor), chave = p.Chave, horario = Iso(p.Horario) };

static object DevolucaoJson(Devolucao d) => new
{
    id = d.Id,
    rtrId = d.RtrId,
    valor = Valor(d.Valor),
    horario = new { solicitacao = Iso(d.Solicitacao) },
    status = d.Consultas >= 2 ? "DEVOLVIDO" : "EM_PROCESSAMENTO",
};

// BR Code: EMV fields "ID(2) + length(2) + value"; 63 = CRC16/CCITT-FALSE of all that precedes
// its value; key in 01 of the merchant template whose 00 is br.gov.bcb.pix; amount in 54;
// txid in 05 of 62 ("***" = none).
static (string? Chave, decimal Valor, string? Txid, string? Erro) LerBrCode(string codigo)
{
    var campos = LerEmv(codigo);
    if (campos == null || campos.Count == 0) return (null, 0, null, "BR Code malformado (campos EMV ID+tamanho+valor).");
    if (campos.GetValueOrDefault("00") != "01") return (null, 0, null, "Campo 00 (Payload Format Indicator) deve ser 01.");
    if (!codigo.EndsWith(campos.GetValueOrDefault("63") ?? "?") || campos["63"].Length != 4 || !codigo[..^4].EndsWith("6304"))
        return (null, 0, null, "Campo 63 (CRC16) ausente ou fora do fim.");
    var crc = Crc16(Encoding.UTF8.GetBytes(codigo[..^4])).ToString("X4");
    if (!string.Equals(crc, campos["63"], StringComparison.OrdinalIgnoreCase))
        return (null, 0, null, $"CRC16 inválido: esperado {crc}, recebido {campos["63"]}.");
    string? chave = null;
    for (int id = 26; id <= 51 && chave == null; id++)
        if (campos.TryGetValue(id.ToString(), out var modelo) && LerEmv(modelo) is { } sub
            && string.Equals(sub.GetValueOrDefault("00"), "br.gov.bcb.pix", StringComparison.OrdinalIgnoreCase))
            chave = sub.GetValueOrDefault("01");
    if (string.IsNullOrEmpty(chave)) return (null, 0, null, "Chave Pix ausente (campo 26, subcampo 01).");
    if (!decimal.TryParse(campos.GetValueOrDefault("54"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var valor) || valor <= 0)
        return (null, 0, null, "Valor ausente ou inválido (campo 54).");
    var txid = campos.TryGetValue("62", out var adicionais) ? LerEmv(adicionais)?.GetValueOrDefault("05") : null;
    return (chave, valor, txid == "***" ? null : txid, null);
}

static Dictionary<string, string>? LerEmv(string texto)
{
    var campos = new Dictionary<string, string>();
    for (int i = 0; i < texto.Length;)
    {
        if (i + 4 > texto.Length || !int.TryParse(texto.AsSpan(i + 2, 2), NumberStyles.None, CultureInfo.InvariantCulture, out var tamanho)
            || i + 4 + tamanho > texto.Length)
            return null;
        campos[texto.Substring(i, 2)] = texto.Substring(i + 4, tamanho);
        i += 4 + tamanho;
    }
    return campos;
}

static ushort Crc16(byte[] dados)
{
    ushort crc = 0xFFFF;
    foreach (var b in dados)
    {
        crc ^= (ushort)(b << 8);
        for (int i = 0; i < 8; i++)
            crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
    }
    return crc;
}

record Pix(string Banco, string EndToEndId, string Chave, decimal Valor, string? Txid, DateTime Horario)
{
    public List<Devolucao> Devolucoes { get; } = new();
}

record Devolucao(string Id, string RtrId, decimal Valor, DateTime Solicitacao)
{
    public int Consultas { get; set; }
}
