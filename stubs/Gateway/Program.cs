// Stand-in for the maker's gateway server (it cannot be had): a practice connects to the hub at
// /practicehub with an ApiKey header and ?site=<database id>; an HTTP request to
// /practice/<site>/<path> is relayed to that practice as SendMessageToPractice and answered with
// what the practice sends back on ReceiveMessage. Audit and SMS calls are only logged: no SMS is
// sent. Usage: dotnet Gateway.dll --urls http://localhost:5100
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR(o => o.MaximumReceiveMessageSize = null).AddMessagePackProtocol();
builder.Services.AddSingleton<Practices>();
var app = builder.Build();

app.MapHub<PracticeHub>("/practicehub");

app.Map("/practice/{site:int}/{**path}", async (int site, string path, HttpContext context, Practices practices, IHubContext<PracticeHub> hub) =>
{
    if (!practices.Connections.TryGetValue(site, out var connectionId))
    {
        context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
        await context.Response.WriteAsJsonAsync(new { type = "no_practice", description = $"Practice {site} is not connected" });
        return;
    }

    using var body = new MemoryStream();
    await context.Request.Body.CopyToAsync(body);
    var request = new SignalRRequestMessage
    {
        Id = Guid.NewGuid().ToString(),
        Method = context.Request.Method,
        Url = "/" + path,
        Query = context.Request.QueryString.Value,
        Headers = context.Request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString()),
        Body = body.Length > 0 ? body.ToArray() : null
    };
    var answer = new TaskCompletionSource<SignalRResponseMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
    practices.Pending[request.Id] = answer;
    await hub.Clients.Client(connectionId).SendAsync("SendMessageToPractice", request);

    var finished = await Task.WhenAny(answer.Task, Task.Delay(TimeSpan.FromSeconds(30)));
    practices.Pending.TryRemove(request.Id, out _);
    if (finished != answer.Task)
    {
        context.Response.StatusCode = StatusCodes.Status504GatewayTimeout;
        await context.Response.WriteAsJsonAsync(new { type = "timeout", description = "The practice did not answer" });
        return;
    }
    var response = answer.Task.Result;
    context.Response.StatusCode = response.Code;
    foreach (var header in response.Headers ?? new Dictionary<string, string>())
    {
        context.Response.Headers[header.Key] = header.Value;
    }
    await context.Response.WriteAsync(response.Data ?? "");
});

app.Run();

public class Practices
{
    public ConcurrentDictionary<int, string> Connections { get; } = new();
    public ConcurrentDictionary<string, TaskCompletionSource<SignalRResponseMessage>> Pending { get; } = new();
}

public class PracticeHub(Practices practices, ILogger<PracticeHub> log) : Hub
{
    public override Task OnConnectedAsync()
    {
        var http = Context.GetHttpContext();
        if (!int.TryParse(http?.Request.Query["site"], out int site) || string.IsNullOrEmpty(http.Request.Headers["ApiKey"]))
        {
            log.LogWarning("Refused a practice connection without site or ApiKey");
            Context.Abort();
            return Task.CompletedTask;
        }
        Context.Items["site"] = site;
        practices.Connections[site] = Context.ConnectionId;
        log.LogInformation("Practice {Site} connected", site);
        return Task.CompletedTask;
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        if (Context.Items.TryGetValue("site", out var site))
        {
            practices.Connections.TryRemove(new KeyValuePair<int, string>((int)site, Context.ConnectionId));
            log.LogInformation("Practice {Site} disconnected", site);
        }
        return Task.CompletedTask;
    }

    public void ReceiveMessage(SignalRResponseMessage response)
    {
        if (practices.Pending.TryGetValue(response.Id, out var answer))
        {
            answer.TrySetResult(response);
        }
    }

    public void AuditLogAuthSuccess(int site, string user, string message) =>
        log.LogInformation("AuditLogAuthSuccess site={Site} user={User} message={Message}", site, user, message);

    public void AuditLogAuthFailure(int site, string user, string message) =>
        log.LogInformation("AuditLogAuthFailure site={Site} user={User} message={Message}", site, user, message);

    public void SmsOtpCode(int site, string user, string otpCode, string phoneNumber) =>
        log.LogInformation("SmsOtpCode site={Site} user={User} code={Code} phone={Phone}", site, user, otpCode, phoneNumber);
}

public class SignalRRequestMessage
{
    public string Method { get; set; }
    public string Url { get; set; }
    public string Query { get; set; }
    public string Id { get; set; }
    public Dictionary<string, string> Headers { get; set; }
    public byte[] Body { get; set; }
}

public class SignalRResponseMessage
{
    public string Id { get; set; }
    public string Data { get; set; }
    public int Code { get; set; }
    public Dictionary<string, string> Headers { get; set; }
}
