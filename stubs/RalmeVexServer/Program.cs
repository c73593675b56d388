// Stand-in for the cloud storage server that GalmeNo talks to: https on 127.0.0.1 with a
// self-signed certificate made at start; accounts from the arguments, folders and files in memory.
// Usage: dotnet RalmeVexServer.dll <port> <sid> <progKey> <userid>:<password> [...]
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using GalmeNo.Helpers;
using GalmeNo.RalmeVex;

int port = int.Parse(args[0]);
string sid = args[1], progKey = args[2];
string authorization = AuthorizationUtil.makeAuthorizeString(progKey);
var store = new Store();
foreach (var account in args.Skip(3))
{
    var parts = account.Split(':', 2);
    store.AddUser(parts[0], parts[1]);
}

using var rsa = RSA.Create(2048);
var certificateRequest = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
names.AddIpAddress(IPAddress.Loopback);
certificateRequest.CertificateExtensions.Add(names.Build());
var certificate = certificateRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));
var app = builder.Build();

// The sid cookie goes with every call, the program key's Authorization with all but the gateway lookup.
app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value.TrimEnd('/');
    var atrz = path.StartsWith("/webrelay/directupload/") ? context.Request.Query["atrz"].ToString() : context.Request.Headers.Authorization.ToString();
    if (context.Request.Cookies["sid"] != sid || (path != "/gateway" && atrz != authorization))
    {
        await Reply(5).ExecuteAsync(context);
        return;
    }
    await next(context);
});

app.MapPost("/gateway", async (HttpContext context) =>
{
    var body = await Body(context);
    return Reply(store.Accounts.ContainsKey(Text(body, "userid")) ? 0 : 2, ("servicegateway", Base(context)));
});

app.MapPost("/member/acquiretoken", async (HttpContext context) =>
{
    var body = await Body(context);
    var userID = Text(body, "userid");
    lock (store)
    {
        if (!store.Accounts.TryGetValue(userID, out var account) || Text(body, "symmetrypwd") != AuthorizationUtil.MakeSymmetryPWD(account.Password, progKey))
        {
            return Reply(2);
        }
        var token = Store.NewID();
        store.Tokens[token] = userID;
        return Reply(0, ("userid", userID), ("token", token), ("timetolive", 3600),
            ("searchserver", Base(context)), ("inforelay", Base(context)), ("webrelay", Base(context)));
    }
});

app.MapPost("/folder/getmysyncfolder", async (HttpContext context) =>
{
    var body = await Body(context);
    lock (store)
    {
        return store.Tokens.TryGetValue(Text(body, "token"), out var userID)
            ? Reply(0, ("id", store.Accounts[userID].MySync))
            : Reply(2);
    }
});

app.MapPost("/find/propfind", async (HttpContext context) =>
{
    var body = await Body(context);
    lock (store)
    {
        var status = store.CheckParent(Text(body, "token"), Text(body, "parent"), out _);
        if (status != 0)
        {
            return Reply(status);
        }
        var name = Encoding.UTF8.GetString(Convert.FromBase64String(Text(body, "find")));
        var folder = store.Folders.Values.FirstOrDefault(f => f.Parent == Text(body, "parent") && f.Name == name);
        return folder == null
            ? Reply(0, ("type", "system.notfound"), ("id", ""))
            : Reply(0, ("type", "system.folder"), ("id", folder.Id));
    }
});

app.MapPost("/folder/create", async (HttpContext context) =>
{
    var body = await Body(context);
    lock (store)
    {
        var status = store.CheckParent(Text(body, "token"), Text(body, "parent"), out var userID);
        if (status != 0)
        {
            return Reply(status);
        }
        var folder = new Folder { Id = Store.NewID(), Owner = userID, Parent = Text(body, "parent"), Name = Encoding.UTF8.GetString(Convert.FromBase64String(Text(body, "display"))) };
        store.Folders[folder.Id] = folder;
        Console.WriteLine($"created {userID} {store.PathOf(folder.Id)}");
        return Reply(0, ("id", folder.Id));
    }
});

// Starts a transaction, or with tx tells how far an earlier one got.
app.MapPost("/webrelay/initbinaryupload", (HttpContext context) =>
{
    var query = context.Request.Query;
    lock (store)
    {
        if (!string.IsNullOrEmpty(query["tx"]))
        {
            var found = store.FindUpload(query["tk"], query["tx"], out var upload);
            return found != 0 ? Reply(found) : Reply(0, ("transid", query["tx"].ToString()), ("offset", upload.Data.Length));
        }
        var status = store.CheckParent(query["tk"], query["pa"], out var userID);
        if (status != 0)
        {
            return Reply(status);
        }
        var transactionID = Store.NewID();
        store.Uploads[transactionID] = new Upload { Owner = userID, Parent = query["pa"], Size = long.Parse(query["fs"]), Name = Encoding.UTF8.GetString(Convert.FromBase64String(query["na"])) };
        return Reply(0, ("transid", transactionID), ("offset", 0));
    }
});

app.MapPost("/webrelay/resumebinaryupload", async (HttpContext context) =>
{
    var chunk = new MemoryStream();
    await context.Request.Body.CopyToAsync(chunk);
    lock (store)
    {
        var status = store.FindUpload(context.Request.Query["tk"], context.Request.Query["tx"], out var upload);
        if (status == 0 && upload.Data.Length + chunk.Length > upload.Size)
        {
            status = 225;
        }
        if (status == 0)
        {
            chunk.WriteTo(upload.Data);
        }
        return Reply(status);
    }
});

app.MapPost("/webrelay/finishbinaryupload", (HttpContext context) =>
{
    var query = context.Request.Query;
    lock (store)
    {
        var status = store.FindUpload(query["tk"], query["tx"], out var upload);
        if (status == 0 && upload.Data.Length != upload.Size)
        {
            status = 225;
        }
        if (status == 0 && !store.Folders.ContainsKey(upload.Parent))
        {
            status = 218;
        }
        if (status != 0)
        {
            return Reply(status);
        }
        store.Uploads.Remove(query["tx"]);
        return Reply(0, ("fileid", store.AddFile(upload.Owner, upload.Parent, upload.Name, upload.Data.ToArray())));
    }
});

app.MapPost("/webrelay/directupload/{token}", async (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    var file = form.Files["file"];
    var data = new MemoryStream();
    await file.CopyToAsync(data);
    lock (store)
    {
        var status = store.CheckParent(context.Request.RouteValues["token"] as string, form["pa"], out var userID);
        if (status == 0 && long.Parse(form["fs"]) != data.Length)
        {
            status = 225;
        }
        return status != 0
            ? Reply(status)
            : Reply(0, ("fileid", store.AddFile(userID, form["pa"], file.FileName, data.ToArray())), ("rawfilename", file.FileName));
    }
});

app.Start();
Console.WriteLine($"certificate {certificate.Thumbprint}");
Console.WriteLine($"listening https://127.0.0.1:{port}");
app.WaitForShutdown();

static string Base(HttpContext context) => $"https://{context.Request.Host}";

static string Text(XElement body, string name) => body.Element(name)?.Value;

static async Task<XElement> Body(HttpContext context) => await XElement.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);

static IResult Reply(int status, params (string Name, object Value)[] fields)
{
    var reply = new XElement("response", new XElement("status", status), fields.Select(f => new XElement(f.Name, f.Value)));
    return Results.Content(reply.ToString(), "application/xml");
}

class Folder
{
    public string Id, Name, Parent, Owner;
}

class Upload
{
    public string Owner, Name, Parent;
    public long Size;
    public MemoryStream Data = new MemoryStream();
}

class Store
{
    public Dictionary<string, (string Password, string MySync)> Accounts = new();
    public Dictionary<string, string> Tokens = new();
    public Dictionary<string, Folder> Folders = new();
    public Dictionary<string, Upload> Uploads = new();
    public Dictionary<string, byte[]> Files = new();

    public static string NewID() => Guid.NewGuid().ToString("N");

    public void AddUser(string userID, string password)
    {
        var mySync = new Folder { Id = NewID(), Owner = userID, Name = "MySync" };
        Folders[mySync.Id] = mySync;
        Accounts[userID] = (password, mySync.Id);
    }

    // 2 for an unknown token, 218 for a parent folder the token's user does not own.
    public int CheckParent(string token, string parent, out string userID)
    {
        if (token == null || !Tokens.TryGetValue(token, out userID))
        {
            userID = null;
            return 2;
        }
        return parent != null && Folders.TryGetValue(parent, out var folder) && folder.Owner == userID ? 0 : 218;
    }

    public int FindUpload(string token, string transactionID, out Upload upload)
    {
        upload = null;
        if (token == null || !Tokens.TryGetValue(token, out var userID))
        {
            return 2;
        }
        return transactionID != null && Uploads.TryGetValue(transactionID, out upload) && upload.Owner == userID ? 0 : 251;
    }

    public string PathOf(string folderID) => Folders.TryGetValue(folderID, out var folder) ? PathOf(folder.Parent ?? "") + "/" + folder.Name : "";

    public string AddFile(string userID, string parent, string name, byte[] data)
    {
        var fileID = NewID();
        Files[fileID] = data;
        Console.WriteLine($"stored {userID} {PathOf(parent)}/{name} {data.Length} {SHA256.HashData(data).HexDescription()}");
        return fileID;
    }
}
