// Stand-in for the app's cloud: the sign-in service (Azure AD B2C's authorize and token endpoints)
// and the API (Api.cs), on https://localhost:5443 (127.0.0.1 only). The TLS certificate is made on
// the first start, kept in ~/.configr-server and added to the CurrentUser Root store, which .NET on
// Linux trusts, so the app's process needs no setting; curl can use ~/.configr-server/localhost.pem.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

// Runs MSAL's authorization-code flow from memory: the authorize post checks the store's accounts
// and keeps a one-use code with its request's values, then the token post redeems that code or a
// refresh token and returns JWTs that Tokens signs with the TLS certificate's own RSA key, which
// Read checks again later.
var store = Store.Load(args.Length > 0 ? args[0] : Store.FindSeed());
var cert = Tokens.Init();
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 5443, l => l.UseHttps(cert)));
var app = builder.Build();
app.Use(async (c, next) =>
{
    await next();
    Console.Error.WriteLine($"{c.Request.Method} {c.Request.Path} -> {c.Response.StatusCode}");
});

var codes = new ConcurrentDictionary<string, Dictionary<string, string>>();

// The sign-in page posts e-mail and password (plus phone for the phone policy, action=forgot for the
// password-reset link) to the authorize URL MSAL built; the answer is the redirect MSAL waits for.
app.MapPost("/tfp/{tenant}/{policy}/oauth2/v2.0/authorize", async (HttpRequest r, string policy) =>
{
    var q = r.Query;
    var f = await r.ReadFormAsync();
    string state = q["state"];
    IResult Back(string query) => Results.Redirect($"{q["redirect_uri"]}?{query}&state={Uri.EscapeDataString(state ?? "")}");
    IResult Error(string error, string text) => Back($"error={error}&error_description={Uri.EscapeDataString(text)}");

    if (f["action"] == "forgot")
    {
        return Error("access_denied", "AADB2C90118: The user has forgotten their password.");
    }
    var user = store.Account(f["email"]);
    string password = f["password"];
    if (policy.Contains("PasswordReset", StringComparison.OrdinalIgnoreCase))
    {
        if (user == null || string.IsNullOrEmpty(password)) return Error("invalid_request", "No account was found for this e-mail address.");
        // The posted password is set straight away, with no check of the e-mail address first,
        // unlike the password-reset flow of Azure AD B2C.
        lock (store) user.Password = password;
    }
    else if (user == null || user.Password != password)
    {
        return Error("invalid_request", "Invalid username or password.");
    }
    if (policy.Contains("ChangePhoneNumber", StringComparison.OrdinalIgnoreCase))
    {
        if (string.IsNullOrWhiteSpace(f["phone"])) return Error("invalid_request", "Enter a phone number.");
        lock (store) user.Phone = f["phone"].ToString().Trim();
    }
    var code = Tokens.Random();
    codes[code] = new Dictionary<string, string>
    {
        ["email"] = user.Email, ["policy"] = policy, ["client_id"] = q["client_id"], ["redirect_uri"] = q["redirect_uri"],
        ["challenge"] = q["code_challenge"], ["scope"] = q["scope"], ["nonce"] = q["nonce"]
    };
    return Back("code=" + code);
});

app.MapPost("/tfp/{tenant}/{policy}/oauth2/v2.0/token", async (HttpRequest r, string policy) =>
{
    var f = await r.ReadFormAsync();
    IResult Fail(string text) => Results.Json(new { error = "invalid_grant", error_description = text }, statusCode: 400);
    User user;
    string scope = f["scope"], nonce = null;
    if (f["grant_type"] == "authorization_code")
    {
        // A code is kept until it is redeemed or the process stops, so only an unknown or reused
        // code fails here, unlike Azure AD B2C, whose codes expire after a short lifetime.
        if (!codes.TryRemove(f["code"].ToString(), out var c)) return Fail("The authorization code is invalid or has expired.");
        var challenge = Tokens.B64(SHA256.HashData(Encoding.ASCII.GetBytes(f["code_verifier"].ToString())));
        if (!string.IsNullOrEmpty(c["challenge"]) && challenge != c["challenge"]) return Fail("The code verifier does not match the code challenge.");
        if (c["client_id"] != f["client_id"] || c["redirect_uri"] != f["redirect_uri"]) return Fail("The client or redirect URI does not match the authorization request.");
        user = store.Account(c["email"]);
        policy = c["policy"];
        nonce = c["nonce"];
    }
    else if (f["grant_type"] == "refresh_token")
    {
        // The refresh token is a JWT this server signed and reads back for its email claim, not an
        // opaque value as Azure AD B2C issues, and it is not tied to the requesting client_id.
        var rt = Tokens.Read(f["refresh_token"]);
        if (rt == null || !rt.Value.TryGetProperty("rt", out _)) return Fail("The refresh token is invalid or has expired.");
        user = store.Account(rt.Value.GetProperty("email").GetString());
    }
    else
    {
        return Fail("Unsupported grant type.");
    }
    if (user == null) return Fail("The user account no longer exists.");

    var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    var iss = $"https://localhost:5443/{Tokens.TenantId}/v2.0/";
    var id = new Dictionary<string, object>
    {
        ["iss"] = iss, ["sub"] = user.Id, ["aud"] = f["client_id"].ToString(), ["exp"] = now + 3600, ["iat"] = now, ["nbf"] = now,
        ["auth_time"] = now, ["ver"] = "1.0", ["oid"] = user.Id, ["tid"] = Tokens.TenantId, ["tfp"] = policy,
        ["name"] = (user.FirstName + " " + user.LastName).Trim(), ["given_name"] = user.FirstName, ["family_name"] = user.LastName,
        ["emails"] = new[] { user.Email }, ["country"] = user.Country
    };
    if (!string.IsNullOrEmpty(user.Phone)) id["phone_number"] = user.Phone;
    if (!string.IsNullOrEmpty(nonce)) id["nonce"] = nonce;
    var access = new Dictionary<string, object>
    {
        ["iss"] = iss, ["sub"] = user.Id, ["aud"] = "api", ["exp"] = now + 3600, ["iat"] = now, ["email"] = user.Email, ["scp"] = scope ?? ""
    };
    var refresh = new Dictionary<string, object> { ["sub"] = user.Id, ["email"] = user.Email, ["rt"] = 1, ["exp"] = now + 14 * 86400 };
    var clientInfo = JsonSerializer.SerializeToUtf8Bytes(new { uid = $"{user.Id}-{policy.ToLowerInvariant()}", utid = Tokens.TenantId });
    return Results.Json(new
    {
        token_type = "Bearer", scope, expires_in = 3600, ext_expires_in = 3600, id_token = Tokens.Jwt(id),
        access_token = Tokens.Jwt(access), refresh_token = Tokens.Jwt(refresh), client_info = Tokens.B64(clientInfo)
    });
});

Api.Map(app, store);
Console.Error.WriteLine("Server stand-in listening on https://localhost:5443 (seed: " + store.SeedPath + ")");
app.Run();

/// <summary>
/// The server's certificate and key: signs id, access and refresh tokens (RS256) and checks them.
/// </summary>
static class Tokens
{
    public const string TenantId = "3c1f0e5a-7d2b-4c6e-9a41-5b8d2f6e0c17";
    static RSA _key;

    public static X509Certificate2 Init()
    {
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".configr-server");
        var pfx = Path.Combine(dir, "localhost.pfx");
        X509Certificate2 cert;
        if (File.Exists(pfx))
        {
            cert = X509CertificateLoader.LoadPkcs12FromFile(pfx, null, X509KeyStorageFlags.Exportable);
        }
        else
        {
            Directory.CreateDirectory(dir);
            using var rsa = RSA.Create(2048);
            // Its own subject: chain building looks roots up by subject, and a machine's CN=localhost
            // certificate (Debian's snakeoil) in the system store would hide one named localhost.
            var req = new CertificateRequest("CN=ConfigR server stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            san.AddIpAddress(IPAddress.Loopback);
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var made = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
            File.WriteAllBytes(pfx, made.Export(X509ContentType.Pfx));
            File.WriteAllText(Path.Combine(dir, "localhost.pem"), made.ExportCertificatePem() + "\n");
            cert = X509CertificateLoader.LoadPkcs12FromFile(pfx, null, X509KeyStorageFlags.Exportable);
        }
        using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            root.Open(OpenFlags.ReadWrite);
            if (root.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count == 0)
            {
                root.Add(X509CertificateLoader.LoadCertificate(cert.RawData));
            }
        }
        _key = cert.GetRSAPrivateKey();
        return cert;
    }

    public static string B64(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    static byte[] FromB64(string s) => Convert.FromBase64String(s.Replace('-', '+').Replace('_', '/').PadRight(s.Length + (4 - s.Length % 4) % 4, '='));

    public static string Random() => B64(RandomNumberGenerator.GetBytes(24));

    public static string Jwt(Dictionary<string, object> claims)
    {
        var head = B64(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT", kid = "configr-stand-in" }));
        var body = B64(JsonSerializer.SerializeToUtf8Bytes(claims));
        var sig = _key.SignData(Encoding.ASCII.GetBytes(head + "." + body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return head + "." + body + "." + B64(sig);
    }

    /// <summary>
    /// The claims of a token this server signed and that has not expired, else null.
    /// </summary>
    public static JsonElement? Read(string jwt)
    {
        try
        {
            var parts = jwt.Split('.');
            if (parts.Length != 3 || !_key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromB64(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                return null;
            var claims = JsonDocument.Parse(FromB64(parts[1])).RootElement;
            return claims.GetProperty("exp").GetInt64() > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
        }
        catch
        {
            return null;
        }
    }
}
