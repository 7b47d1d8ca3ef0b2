// Stands in for the maker's data service (login, stored procedures, web methods and the /v1 API); it is not the real back end.
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static QuaviVik.Server.Store;

namespace QuaviVik.Server;

/// <summary>Builds and runs the stand-in: /login, /procedure/{name}, /method/{name}, /v1/..., /files/{container}/{name}</summary>
public static class ServerHost
{
    /// <summary>Runs the server until stopped.</summary>
    public static void Main(string[] args)
    {
        Create(args).Run();
    }

    /// <summary>Builds the app with fresh tables from seed.json; listens at --urls, else http://127.0.0.1:5080.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var urls = new ConfigurationBuilder().AddCommandLine(args).Build()["urls"] ?? "http://127.0.0.1:5080";
        builder.WebHost.UseUrls(urls);
        builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
        var app = builder.Build();
        var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json")) { BaseUrl = urls.Split(';')[0].TrimEnd('/') };
        app.MapPost("/login", h => Login(h, store));
        app.MapPost("/procedure/{name}", h => Dispatch(h, store, false));
        app.MapPost("/method/{name}", h => Dispatch(h, store, true));
        app.Map("/v1/{**path}", h => Api(h, store));
        app.MapGet("/files/{container}/{name}", (string container, string name) => StoredFile(store, container, name));
        return app;
    }

    /// <summary>Checks user name and password, or a one-time SSO value, and opens a session.</summary>
    private static async Task Login(HttpContext h, Store store)
    {
        var body = await Read(h) as JObject;
        var sso = (string)Field(body, "Sso");
        string sid = Guid.NewGuid().ToString();
        JObject user;
        lock (store)
        {
            user = sso != null ? store.UseSso(sso) : store.FindUser((string)Field(body, "UserName"), (string)Field(body, "Password"));
            if (user != null)
            {
                store.Sessions[sid] = user;
            }
        }
        await Write(h, user == null ? 401 : 200, user == null
            ? Message(sso != null ? "This sign-in link is no longer valid." : "The user name or password is incorrect.")
            : new JObject { ["SessionId"] = sid, ["MultiUserInfo"] = user["Multi"]?.DeepClone(), ["SingleUserInfo"] = user["Single"]?.DeepClone() });
    }

    /// <summary>Runs a procedure (session in the body) or a web method (session in the params).</summary>
    private static async Task Dispatch(HttpContext h, Store store, bool web)
    {
        var body = await Read(h) as JObject;
        var ps = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in (Field(body, "Params") as JArray ?? new JArray()).OfType<JObject>())
        {
            ps[(string)Field(p, "Name") ?? ""] = Field(p, "Value");
        }
        var sid = web ? (string)(ps.GetValueOrDefault("Session") ?? ps.GetValueOrDefault("sessionId")) : (string)Field(body, "SessionId");
        var name = (string)h.Request.RouteValues["name"];
        var handler = (web ? Procedures.Methods : Procedures.All).GetValueOrDefault(name);
        await Run(h, store, sid, handler, (web ? "Unknown method " : "Unknown procedure ") + name, ps, null, Procedures.Table(null));
    }

    /// <summary>Serves a /v1 route; the session is the bearer token, the params the query.</summary>
    private static async Task Api(HttpContext h, Store store)
    {
        var auth = h.Request.Headers.Authorization.ToString();
        var sid = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
        var route = h.Request.Method.ToUpperInvariant() + " " + h.Request.RouteValues["path"];
        var ps = h.Request.Query.ToDictionary(q => q.Key, q => (JToken)q.Value.ToString(), StringComparer.OrdinalIgnoreCase);
        var body = HttpMethods.IsGet(h.Request.Method) ? null : await Read(h);
        var handler = Procedures.Routes.GetValueOrDefault(route);
        var id = System.Text.RegularExpressions.Regex.Match(route, @"(?<=/)\d+(?=/|$)");
        if (handler == null && id.Success)
        {
            ps["id"] = id.Value;
            handler = Procedures.Routes.GetValueOrDefault(route.Remove(id.Index, id.Length).Insert(id.Index, "{id}"));
        }
        await Run(h, store, sid, handler, "Unknown route " + route, ps, body, new JArray());
    }

    /// <summary>Checks the session, runs the handler (or answers empty if the user rule fails) and writes the answer.</summary>
    private static Task Run(HttpContext h, Store store, string sid, Func<Call, JToken> handler, string unknown, Dictionary<string, JToken> ps, JToken body, JToken empty)
    {
        int code = 200;
        JToken result;
        lock (store)
        {
            var user = store.UserOf(sid);
            try
            {
                var call = new Call(store, user, ps, body);
                (code, result) = user == null ? (401, Message("Your session has ended. Please log in again."))
                    : handler == null ? (404, Message(unknown)) : (200, call.Allowed() ? handler(call) : empty);
            }
            catch (Exception ex)
            {
                (code, result) = (500, Message(ex.Message));
            }
        }
        return Write(h, code, result);
    }

    /// <summary>A stored file: one kept in the store (table Files, by container and name), else a seed file in files/{container}/.</summary>
    private static IResult StoredFile(Store store, string container, string name)
    {
        JObject file;
        lock (store)
        {
            file = store.Table("Files").FirstOrDefault(f => Eq(f["Container"], container) && Eq(f["Name"], name));
        }
        string type = new FileExtensionContentTypeProvider().TryGetContentType(name, out var t) ? t : "application/octet-stream";
        return file != null ? Results.File(Convert.FromBase64String((string)file["Data"]), type)
            : Results.File(Path.Combine(AppContext.BaseDirectory, "files", Path.GetFileName(container), Path.GetFileName(name)), type);
    }

    /// <summary>The request body as JSON; null when empty or bad.</summary>
    private static async Task<JToken> Read(HttpContext h) => Parse(await new StreamReader(h.Request.Body).ReadToEndAsync());

    /// <summary>Writes a JSON answer.</summary>
    private static Task Write(HttpContext h, int code, JToken body)
    {
        h.Response.StatusCode = code;
        h.Response.ContentType = "application/json; charset=utf-8";
        return h.Response.WriteAsync((body ?? JValue.CreateNull()).ToString(Formatting.None));
    }

    /// <summary>An error body.</summary>
    private static JObject Message(string text) => new JObject { ["Message"] = text };
}
