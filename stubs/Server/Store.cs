// Stands in for the maker's data service (login, stored procedures, web methods and the /v1 API); it is not the real back end.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static QuaviVik.Server.Store;

namespace QuaviVik.Server;

/// <summary>The tables (from the seed), the open sessions and the unused SSO values.</summary>
public sealed class Store
{
    /// <summary>Tables by name, each a list of rows.</summary>
    private readonly Dictionary<string, List<JObject>> _tables;

    /// <summary>Session id to user row.</summary>
    public readonly Dictionary<string, JObject> Sessions = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Unused SSO value to the user, Key and Guid it was issued with.</summary>
    public readonly Dictionary<string, (JObject User, string Key, string Guid)> Sso = new Dictionary<string, (JObject, string, string)>();

    /// <summary>The address the server is reached at, without a trailing slash.</summary>
    public string BaseUrl { get; set; }

    /// <summary>Loads the tables from the seed file.</summary>
    public Store(string seedPath)
    {
        _tables = ((JObject)Parse(File.ReadAllText(seedPath))).Properties()
            .ToDictionary(p => p.Name, p => p.Value.Children<JObject>().ToList(), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>A table; an unknown one is made empty.</summary>
    public List<JObject> Table(string name) => _tables.TryGetValue(name, out var t) ? t : _tables[name] = new List<JObject>();

    /// <summary>The users' multi-user objects.</summary>
    public IEnumerable<JObject> Multis => Table("Users").Select(u => u["Multi"] as JObject).Where(m => m != null);

    /// <summary>The user of an open session, or null.</summary>
    public JObject UserOf(string sid) => sid != null && Sessions.TryGetValue(sid, out var u) ? u : null;

    /// <summary>The user with this name (any case) and password, or null.</summary>
    public JObject FindUser(string name, string password) => string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password) ? null
        : Table("Users").FirstOrDefault(u => string.Equals((string)u["UserName"], name, StringComparison.OrdinalIgnoreCase) && (string)u["Password"] == password);

    /// <summary>Uses up an SSO value; the user it was issued to, or null.</summary>
    public JObject UseSso(string sso) => Sso.Remove(sso, out var s) ? s.User : null;

    /// <summary>A property by name, any case.</summary>
    public static JToken Field(JObject o, string name) => o?.GetValue(name, StringComparison.OrdinalIgnoreCase);

    /// <summary>Parses JSON, skipping comments and keeping dates as text; null when empty or bad.</summary>
    public static JToken Parse(string json)
    {
        try
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Whether two non-null values are equal as text (109 and "109" are).</summary>
    public static bool Eq(JToken a, JToken b) => a != null && b != null && a.Type != JTokenType.Null && b.Type != JTokenType.Null
        && string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
}

/// <summary>What a handler gets: the store, the session's user row, the params (for /v1 the query) by name in any case, and the /v1 body.</summary>
public sealed record Call(Store Store, JObject User, Dictionary<string, JToken> Params, JToken Body)
{
    /// <summary>The user's multi-user object; null for a single user.</summary>
    public JObject Multi => User?["Multi"] as JObject;

    /// <summary>The user's MultiUserId.</summary>
    public int? Me => (int?)Multi?["MultiUserId"];

    /// <summary>A param, or null.</summary>
    public JToken P(string name) => Params.GetValueOrDefault(name);

    /// <summary>Whether a param is missing or null.</summary>
    public bool Null(string name) => P(name) == null || P(name).Type == JTokenType.Null;

    /// <summary>A param as int?.</summary>
    public int? Int(string name) => Null(name) ? null : (int?)P(name);

    /// <summary>A param as text.</summary>
    public string Str(string name) => Null(name) ? null : P(name).ToString();

    /// <summary>An array param's items as text; empty when missing.</summary>
    public List<string> Ids(string name) => (P(name) as JArray)?.Select(t => t.ToString()).ToList() ?? new List<string>();

    /// <summary>A table.</summary>
    public List<JObject> T(string name) => Store.Table(name);

    /// <summary>Rows whose columns equal the params of the same names.</summary>
    public IEnumerable<JObject> Where(string table, params string[] keys) => T(table).Where(r => keys.All(k => Eq(r[k], P(k))));

    /// <summary>Whether a row passes each given, non-null param naming one of its columns (X_List: X in the list).</summary>
    public bool Match(JObject row) => Params.All(p => p.Value == null || p.Value.Type == JTokenType.Null || (p.Key.EndsWith("_List", StringComparison.OrdinalIgnoreCase)
        ? Ids(p.Key).Contains((string)Field(row, p.Key[..^5])) : Field(row, p.Key) == null || Eq(Field(row, p.Key), p.Value)));

    /// <summary>Whether a MultiUserId is the user's own or someone's below him (ParentMultiUserId chain).</summary>
    public bool Below(int? id)
    {
        var m = Store.Multis.FirstOrDefault(x => (int?)x["MultiUserId"] == id);
        for (var n = 0; m != null && Me != null && n < 100; n++)
        {
            if ((int?)m["MultiUserId"] == Me)
            {
                return true;
            }
            m = Store.Multis.FirstOrDefault(x => Eq(x["MultiUserId"], m["ParentMultiUserId"]));
        }
        return false;
    }

    /// <summary>The user rule: a given MultiUserId must be his or below him, a given MultiId his own.</summary>
    public bool Allowed() => (Null("MultiUserId") || Below(Int("MultiUserId"))) && (Null("MultiId") || Int("MultiId") == (int?)Multi?["MultiId"]);
}
