// Substitutos dos servidores que nao existem nesta maquina, so em 127.0.0.1:
// - SMTP (pacote SmtpServer), porta 2525: anuncia AUTH PLAIN e LOGIN sem TLS, aceita so a Conta e a Senha
//   dadas na partida e salva cada mensagem recebida como .eml na Pasta;
// - API do uTalk, porta 5080: envio de mensagem (JSON ou multipart) e encerramento de chat, com o Token dado.
// Uso: dotnet run --project stubs/Servidores -- --Conta=... --Senha=... --Pasta=... --Token=... [--PortaSmtp=2525] [--PortaUTalk=5080]
using System.Buffers;
using System.Net;
using System.Text.Json;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
builder.WebHost.UseUrls($"http://127.0.0.1:{config["PortaUTalk"] ?? "5080"}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.AddProblemDetails();
var app = builder.Build();

var pasta = config["Pasta"] ?? throw new ArgumentException("Informe --Pasta");
Directory.CreateDirectory(pasta);
var opcoes = new SmtpServerOptionsBuilder()
    .ServerName("localhost")
    .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, int.Parse(config["PortaSmtp"] ?? "2525")))
        .AllowUnsecureAuthentication(true)
        .AuthenticationRequired(true))
    .Build();
var servicos = new SmtpServer.ComponentModel.ServiceProvider();
servicos.Add(new Caixa(pasta));
servicos.Add(new Autenticador(config["Conta"], config["Senha"]));
_ = new SmtpServer.SmtpServer(opcoes, servicos).StartAsync(app.Lifetime.ApplicationStopping);

// Um chat aberto por organizacao e telefone de destino.
var chatsAbertos = new Dictionary<(string Organizacao, string Telefone), string>();
var token = config["Token"];

IResult? Autorizar(HttpRequest req) =>
    req.Headers.Authorization == $"Bearer {token}" ? null : Results.Problem("Token de acesso inválido.", statusCode: 401, title: "Unauthorized");

app.MapPost("/api/v1/messages/simplified/", async (HttpRequest req) =>
{
    if (Autorizar(req) is { } negado) return negado;
    var campos = req.HasFormContentType
        ? (await req.ReadFormAsync()).ToDictionary(c => c.Key, c => (string?)c.Value.ToString())
        : (await req.ReadFromJsonAsync<Dictionary<string, JsonElement>>())!.ToDictionary(c => c.Key, c => c.Value.ValueKind == JsonValueKind.String ? c.Value.GetString() : null);
    string? Campo(string nome) => campos.TryGetValue(nome, out var valor) && !string.IsNullOrEmpty(valor) ? valor : null;
    if (Campo("toPhone") is not { } para || Campo("fromPhone") is null || Campo("organizationId") is not { } organizacao)
        return Results.Problem("toPhone, fromPhone e organizationId são obrigatórios.", statusCode: 400, title: "Bad Request");

    string chatId;
    lock (chatsAbertos)
        if (!chatsAbertos.TryGetValue((organizacao, para), out chatId!))
            chatsAbertos[(organizacao, para)] = chatId = Guid.NewGuid().ToString("N");
    var arquivo = req.HasFormContentType ? req.Form.Files["file"] : null;
    return Results.Ok(new
    {
        id = Guid.NewGuid().ToString("N"),
        content = Campo("message"),
        file = arquivo == null ? null : new { name = arquivo.FileName, size = arquivo.Length },
        messageType = arquivo == null ? "Text" : "File",
        source = "Member",
        messageState = "Sent",
        eventAtUTC = DateTime.UtcNow,
        createdAtUTC = DateTime.UtcNow,
        chat = new { id = chatId }
    });
});

app.MapPut("/api/v1/chats/{id}/", async (HttpRequest req, string id, string? organizationId) =>
{
    if (Autorizar(req) is { } negado) return negado;
    var corpo = await req.ReadFromJsonAsync<JsonElement>();
    lock (chatsAbertos)
    {
        var chave = chatsAbertos.FirstOrDefault(c => c.Value == id && c.Key.Organizacao == organizationId).Key;
        if (chave.Organizacao == null)
            return Results.Problem($"Chat {id} não encontrado nesta organização.", statusCode: 404, title: "Not Found");
        if (corpo.TryGetProperty("open", out var aberto) && aberto.ValueKind == JsonValueKind.False)
            chatsAbertos.Remove(chave);
    }
    return Results.Ok(new { id });
});

app.Run();

class Caixa(string pasta) : MessageStore
{
    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        await File.WriteAllBytesAsync(Path.Combine(pasta, $"{DateTime.Now:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml"), buffer.ToArray(), cancellationToken);
        return SmtpResponse.Ok;
    }
}

class Autenticador(string? conta, string? senha) : IUserAuthenticator
{
    public Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken token) =>
        Task.FromResult(conta != null && user == conta && password == senha);
}
