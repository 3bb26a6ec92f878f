// Stand-in for the app's cloud API (api/Identity, api/Toolkit, api/BluetoothFirmware) and the
// firmware download: users, appliances, claims and profiles kept in memory, seeded from stubs/seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

class User
{
    public string Email, Password, FirstName = "", LastName = "", Country, Phone, Role = "Service";
    public bool Blocked, TermsAccepted, AgreedToLogging, Deleted, HasRecord;
    public string Id, Device;
}

class Heater
{
    public string BleName, Gdid, Pin, Model, FirmwareVersion, Name, Owner, WallController, AuthKey, EncKey;
    public List<string> ListedBy = new();
    public double RatedPower;
    public bool IsWallController => Model == "Wall Controller";
}

class Model
{
    public string ModelId, ModelName, Series, HelpUrl;
    public List<string> Params = new();
    public List<JsonObject> Extensions = new();
}

class FirmwareFile
{
    public string Module = "app", Version;
    public int SeqId = 1, ArrayId, FirstRow, Rows = 16;
}

class Firmware
{
    public string Model, Version, SiliconId, SiliconRev = "00", MinAppVersion = "1.0";
    public List<FirmwareFile> Files = new();
    public string FileName => $"{Model.Replace(' ', '_')}_{Version}.zip";
}

/// <summary>
/// One row of a user's product list.
/// </summary>
class Entry
{
    public string Email, HeaterId, HeaterName, WcId, WcName;
    public DateTime HeaterAdded, WcAdded;
}

class Store
{
    public string MinimumAppVersion = "1.0.0", SeedPath;
    public List<User> Users = new();
    public List<Heater> Heaters = new();
    public Dictionary<string, Model> Models = new();
    public List<Firmware> Firmware = new();
    public List<JsonObject> Profiles = new();
    public List<Entry> Entries = new();
    public List<string> History = new();

    static readonly JsonSerializerOptions SeedOptions = new() { IncludeFields = true, PropertyNameCaseInsensitive = true };

    /// <summary>
    /// CONFIGR_SEED, else the first stubs/seed.json found walking up from the program's folder.
    /// </summary>
    public static string FindSeed()
    {
        var env = Environment.GetEnvironmentVariable("CONFIGR_SEED");
        if (!string.IsNullOrEmpty(env)) return env;
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var path = Path.Combine(dir.FullName, "stubs", "seed.json");
            if (File.Exists(path)) return path;
        }
        throw new FileNotFoundException("stubs/seed.json not found; set CONFIGR_SEED");
    }

    public static Store Load(string path)
    {
        var s = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), SeedOptions);
        s.SeedPath = path;
        foreach (var u in s.Users)
        {
            u.Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(u.Email.ToLowerInvariant()))).ToString();
        }
        foreach (var h in s.Heaters)
        {
            foreach (var email in h.ListedBy.Append(h.Owner).Where(e => e != null).Distinct())
            {
                var wc = s.Heater(h.WallController);
                s.Entries.Add(new Entry
                {
                    Email = email, HeaterId = h.Gdid, HeaterName = h.Name ?? h.BleName, HeaterAdded = DateTime.UtcNow.AddDays(-7),
                    WcId = wc?.Gdid, WcName = wc == null ? null : wc.Name ?? wc.BleName, WcAdded = DateTime.UtcNow.AddDays(-7)
                });
            }
        }
        foreach (var p in s.Profiles)
        {
            var m = s.Models.GetValueOrDefault(p["ProductTypeName"]?.ToString() ?? "") ?? new Model();
            p["ProductModelId"] ??= m.ModelId;
            p["ProductModelName"] ??= m.ModelName;
            p["DateAdded"] ??= DateTime.UtcNow.AddDays(-30);
            SetProfileId(p);
        }
        return s;
    }

    public User Account(string email) => Users.FirstOrDefault(u => !u.Deleted && string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

    public Heater Heater(string gdid) => gdid == null ? null : Heaters.FirstOrDefault(h => string.Equals(h.Gdid, gdid.Trim(), StringComparison.OrdinalIgnoreCase));

    public Entry EntryOf(User u, string id) => Entries.FirstOrDefault(e => e.Email == u.Email && string.Equals(e.HeaterId, id, StringComparison.OrdinalIgnoreCase));

    public static void SetProfileId(JsonObject p)
    {
        p["ProfileId"] ??= Guid.NewGuid();
        foreach (var param in p["ToolkitProfileParams"]?.AsArray() ?? new JsonArray())
        {
            param["ProfileId"] = p["ProfileId"].DeepClone();
        }
    }

    public object UserJson(User u) => new
    {
        u.Id, FirstName = u.FirstName, LastName = u.LastName, EmailAddress = u.Email, PhoneNumber = u.Phone,
        IsActive = u.Deleted ? 2 : u.Blocked ? 0 : 1, Group = new { Name = u.Role, GroupType = new { Name = u.Role } },
        u.TermsAccepted, NoDbRecord = !u.HasRecord, u.AgreedToLogging
    };

    static string ParamUuid(string id) => id.Length == 4 ? $"0000{id.ToUpperInvariant()}-0000-1000-8000-00805F9B34FB" : id;

    public object ApplianceJson(Heater h, string name)
    {
        if (h == null) return null;
        var m = Models.GetValueOrDefault(h.Model) ?? new Model();
        var fw = Firmware.FirstOrDefault(f => f.Model == h.Model);
        return new
        {
            ApplianceId = h.Gdid, ApplianceType = h.Model, ApplianceModel = m.ModelName ?? h.Model, ApplianceModelId = m.ModelId,
            FriendlyName = name ?? h.BleName, BleIdentifier = h.BleName, SecurityCode = h.Pin, h.FirmwareVersion, h.RatedPower,
            AuthKey = h.AuthKey == null ? null : Convert.FromHexString(h.AuthKey), EncKey = h.EncKey == null ? null : Convert.FromHexString(h.EncKey),
            ProductModelBluetoothParams = m.Params.Select(p => new { BluetoothParamId = ParamUuid(p) }),
            LatestBluetoothFirmware = fw == null ? null : new
            {
                Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(fw.FileName))), fw.Version,
                Location = "https://localhost:5443/firmware/" + fw.FileName, fw.MinAppVersion
            },
            ProductModelExtensions = m.Extensions.Select(x => new
            {
                Id = x["Id"]?.ToString() ?? x["ExtensionKey"]?.ToString(), ExtensionKey = x["ExtensionKey"]?.ToString(),
                Description = x["Description"]?.ToString(), Value = x["Value"] is JsonValue v ? v.ToString() : x["Value"]?.ToJsonString()
            }),
            SeriesIdentifier = m.Series, ProductHelpUrl = m.HelpUrl
        };
    }

    public object ToolkitApplianceJson(User u, Entry e)
    {
        var h = Heater(e.HeaterId);
        return new
        {
            e.HeaterId, HeaterFriendlyName = e.HeaterName, HeaterAddedDate = e.HeaterAdded, WallControllerId = e.WcId,
            WallControllerFriendlyName = e.WcName, WallControllerAddedDate = e.WcId == null ? (DateTime?)null : e.WcAdded,
            Claimed = h?.Owner != null && string.Equals(h.Owner, u.Email, StringComparison.OrdinalIgnoreCase),
            Heater = ApplianceJson(h, e.HeaterName), WallController = ApplianceJson(Heater(e.WcId), e.WcName)
        };
    }

    /// <summary>
    /// The firmware package: a JSON list of files plus one .cyacd file per entry (header line:
    /// silicon id, silicon revision, checksum type; rows: ":" arrayId rowNumber(BE) length(BE) data
    /// checksum, where checksum is the two's complement of the byte sum). Row data is derived from
    /// the file name, so the same package is built every time.
    /// </summary>
    public byte[] FirmwareZip(Firmware fw)
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
        {
            var items = new List<object>();
            foreach (var f in fw.Files)
            {
                var name = $"{fw.Model.Replace(' ', '_')}_{f.Module}_{f.Version ?? fw.Version}.cyacd";
                items.Add(new { Module = f.Module, SeqId = f.SeqId, Desc = $"{fw.Model} {f.Module}", FileName = name, Version = f.Version ?? fw.Version, Verification = "checksum" });
                var sb = new StringBuilder(fw.SiliconId + fw.SiliconRev + "00\n");
                for (int r = 0; r < f.Rows; r++)
                {
                    var row = f.FirstRow + r;
                    var data = new List<byte> { (byte)f.ArrayId, (byte)(row >> 8), (byte)row, 1, 0 };
                    for (int b = 0; b < 8; b++) data.AddRange(SHA256.HashData(Encoding.UTF8.GetBytes($"{name}/{row}/{b}")));
                    data.Add((byte)(-data.Sum(x => x) & 0xFF));
                    sb.Append(':').Append(Convert.ToHexString(data.ToArray())).Append('\n');
                }
                using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(sb.ToString());
            }
            using (var w = new StreamWriter(zip.CreateEntry("release_config.json").Open()))
                w.Write(JsonSerializer.Serialize(new { Ota_File_Structure = items }));
        }
        return ms.ToArray();
    }
}

static class Api
{
    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    record VerifyRequest(string ApplianceId, string SecurityCode, bool CheckIfAlreadyHasWallController);
    record AddRequest(string HeaterId, string WallControllerId, string HeaterSecurityCode, string WallControllerSecurityCode, string HeaterFriendlyName, string WallControllerFriendlyName);
    record RenameRequest(string HeaterId, string NewProductName, bool IsRenamingWallController);
    record RenameProfileRequest(Guid ProfileId, string NewProfileName);
    record ProfileParamsRequest(Guid ProfileId, JsonArray ToolkitProfileParams);
    record FirmwareRequest(string ApplianceId, string NewVersion);
    record EditRequest(string FirstName, string LastName, string Country);
    record HeaterRequest(string HeaterId);
    record TransferRequest(string HeaterId, string EmailAddress);

    /// <summary>
    /// Runs f for the bearer token's user under the store lock. 401 for a missing or bad token; 403
    /// when the user has no record or is blocked or deleted, unless anyState.
    /// </summary>
    static IResult With(Store s, HttpContext c, Func<User, object> f, bool anyState = false)
    {
        var auth = c.Request.Headers.Authorization.ToString();
        var claims = auth.StartsWith("Bearer ") ? Tokens.Read(auth.Substring(7)) : null;
        if (claims == null || claims.Value.TryGetProperty("rt", out _)) return Results.Unauthorized();
        lock (s)
        {
            var id = claims.Value.GetProperty("sub").GetString();
            var u = s.Users.FirstOrDefault(x => x.Id == id);
            if (u == null) return Results.Unauthorized();
            if (!anyState && (!u.HasRecord || u.Blocked || u.Deleted)) return Results.StatusCode(403);
            var result = f(u);
            return result as IResult ?? (result == null ? Results.Ok() : Results.Json(result, Json));
        }
    }

    public static void Map(WebApplication app, Store s)
    {
        var id = app.MapGroup("/api/Identity");
        var kit = app.MapGroup("/api/Toolkit");

        id.MapGet("/GetMinimumAppVersionByMobileAppName", () => Results.Json(s.MinimumAppVersion));
        id.MapGet("/SyncUserDetails", (HttpContext c) => With(s, c, u =>
        {
            u.HasRecord = true;
            return new { User = s.UserJson(u) };
        }, true));
        id.MapGet("/GetUserDetails", (HttpContext c) => With(s, c, u => s.UserJson(u), true));
        id.MapPost("/AddOrUpdateMobileAppUserRecord", (HttpContext c) => With(s, c, u =>
        {
            var h = c.Request.Headers;
            u.Device = $"{h["app_name"]} {h["app_version"]} on {h["app_device_os"]} {h["device_version"]} {h["device_manufacturer"]} {h["device_model"]}";
            return null;
        }));
        id.MapPost("/AcceptTermsAndConditions", (HttpContext c) => With(s, c, u => { u.TermsAccepted = true; return null; }));
        id.MapPost("/UpdateLoggingPreferences", (HttpContext c, JsonObject r) => With(s, c, u => { u.AgreedToLogging = (bool)r["AgreedToLogging"]; return null; }));
        id.MapPost("/DeleteUser", (HttpContext c) => With(s, c, u =>
        {
            u.Deleted = true;
            foreach (var h in s.Heaters.Where(h => h.Owner == u.Email)) h.Owner = null;
            s.Entries.RemoveAll(e => e.Email == u.Email);
            s.Profiles.RemoveAll(p => p["UserId"]?.ToString() == u.Id);
            return 0;
        }));
        id.MapPost("/EditProfile", (HttpContext c, EditRequest r) => With(s, c, u =>
        {
            u.FirstName = r.FirstName;
            u.LastName = r.LastName;
            // The app sends the English country name; the account keeps the ISO alpha-3 code.
            u.Country = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures)
                .Select(ci => new System.Globalization.RegionInfo(ci.Name)).FirstOrDefault(ri => ri.EnglishName == r.Country)?.ThreeLetterISORegionName ?? r.Country;
            return null;
        }));
        id.MapPost("/UpdatePhoneNumber", (HttpContext c, JsonObject r) => With(s, c, u => { u.Phone = r["PhoneNumber"]?.ToString(); return s.UserJson(u); }));

        kit.MapPost("/VerifyApplianceIdAndCode", (HttpContext c, VerifyRequest r) => With(s, c, u =>
        {
            // Result codes: 0 invalid id or code, 1 valid and not claimed, 2 already in this
            // user's list, 3 claimed by another user, 4 already linked to a wall controller.
            var h = s.Heater(r.ApplianceId);
            if (h == null || h.Pin != r.SecurityCode?.Trim()) return new { ResultCode = 0 };
            var details = s.ApplianceJson(h, s.EntryOf(u, h.Gdid)?.HeaterName);
            int code = r.CheckIfAlreadyHasWallController && !h.IsWallController && h.WallController != null ? 4
                : s.Entries.Any(e => e.Email == u.Email && (e.HeaterId == h.Gdid || e.WcId == h.Gdid)) ? 2
                : h.Owner != null && !string.Equals(h.Owner, u.Email, StringComparison.OrdinalIgnoreCase) ? 3 : 1;
            return new { ResultCode = code, ApplianceDetails = details, EmailAddress = code == 3 ? h.Owner : null };
        }));
        kit.MapPost("/AddAppliance", (HttpContext c, AddRequest r) => With(s, c, u =>
        {
            var h = s.Heater(r.HeaterId);
            var wc = s.Heater(r.WallControllerId);
            if (h == null || h.Pin != r.HeaterSecurityCode || (r.WallControllerId != null && (wc == null || wc.Pin != r.WallControllerSecurityCode)))
                return new { ResultCode = 3 };
            if (wc != null && s.Heaters.Any(x => x != h && x.WallController == wc.Gdid)) return new { ResultCode = 2 };
            var e = s.EntryOf(u, h.Gdid);
            if (e == null) s.Entries.Add(e = new Entry { Email = u.Email, HeaterId = h.Gdid, HeaterName = h.BleName, HeaterAdded = DateTime.UtcNow });
            e.HeaterName = r.HeaterFriendlyName ?? e.HeaterName;
            if (wc != null)
            {
                h.WallController = wc.Gdid;
                e.WcId = wc.Gdid;
                e.WcName = r.WallControllerFriendlyName ?? wc.BleName;
                e.WcAdded = DateTime.UtcNow;
            }
            return new { ResultCode = 1, ApplianceDetails = s.ToolkitApplianceJson(u, e) };
        }));
        kit.MapGet("/GetAppliances", (HttpContext c) => With(s, c, u => s.Entries.Where(e => e.Email == u.Email).Select(e => s.ToolkitApplianceJson(u, e)).ToList()));
        kit.MapPost("/RenameProduct", (HttpContext c, RenameRequest r) => With(s, c, u =>
        {
            var e = s.EntryOf(u, r.HeaterId);
            if (e == null || string.IsNullOrWhiteSpace(r.NewProductName) || (r.IsRenamingWallController && e.WcId == null)) return false;
            if (r.IsRenamingWallController) e.WcName = r.NewProductName; else e.HeaterName = r.NewProductName;
            return true;
        }));
        kit.MapPost("/UnlinkProduct", (HttpContext c, JsonArray r) => With(s, c, u =>
        {
            var e = s.EntryOf(u, r.FirstOrDefault()?["HeaterId"]?.ToString());
            if (e == null) return Results.NotFound();
            s.Heater(e.HeaterId).WallController = null;
            foreach (var other in s.Entries.Where(x => x.HeaterId == e.HeaterId)) other.WcId = other.WcName = null;
            return s.ToolkitApplianceJson(u, e);
        }));
        kit.MapPost("/ClaimProduct", (HttpContext c, List<string> ids) => With(s, c, u =>
        {
            var hs = ids.Select(s.Heater).ToList();
            if (hs.Any(h => h == null || s.EntryOf(u, h.Gdid) == null || (h.Owner != null && h.Owner != u.Email))) return false;
            hs.ForEach(h => h.Owner = u.Email);
            return true;
        }));
        kit.MapPost("/ReleaseProduct", (HttpContext c, List<string> ids) => With(s, c, u =>
        {
            var hs = ids.Select(s.Heater).ToList();
            if (hs.Any(h => h == null || h.Owner != u.Email)) return false;
            hs.ForEach(h => h.Owner = null);
            return true;
        }));
        kit.MapPost("/RemoveProduct", (HttpContext c, List<string> ids) => With(s, c, u =>
        {
            if (ids.Any(i => s.EntryOf(u, i) == null)) return false;
            foreach (var i in ids)
            {
                s.Entries.Remove(s.EntryOf(u, i));
                if (s.Heater(i).Owner == u.Email) s.Heater(i).Owner = null;
            }
            return true;
        }));
        kit.MapPost("/RequestOwnership", (HttpContext c, HeaterRequest r) => With(s, c, u =>
        {
            var h = s.Heater(r.HeaterId);
            if (h == null) return 2;
            if (h.Owner == null || s.Account(h.Owner) == null) return 0;
            Console.Error.WriteLine($"Ownership of {h.Gdid} requested by {u.Email} from {h.Owner}");
            return 1;
        }));
        kit.MapPost("/TransferOwnership", (HttpContext c, TransferRequest r) => With(s, c, u =>
        {
            var h = s.Heater(r.HeaterId);
            if (h == null || h.Owner != u.Email) return 3;
            var to = s.Account(r.EmailAddress);
            if (to == null || !to.HasRecord) return 2;
            h.Owner = to.Email;
            if (s.EntryOf(to, h.Gdid) == null)
                s.Entries.Add(new Entry { Email = to.Email, HeaterId = h.Gdid, HeaterName = s.EntryOf(u, h.Gdid)?.HeaterName ?? h.BleName, HeaterAdded = DateTime.UtcNow });
            return 1;
        }));
        kit.MapPost("/UpdateFirmwareVersion", (HttpContext c, FirmwareRequest r) => With(s, c, u =>
        {
            var h = s.Heater(r.ApplianceId);
            if (h == null || string.IsNullOrEmpty(r.NewVersion)) return false;
            h.FirmwareVersion = r.NewVersion;
            return true;
        }));

        kit.MapGet("/GetToolkitProfiles", (HttpContext c) => With(s, c, u => s.Profiles.Where(p => (bool?)p["IsDefault"] == true || p["UserId"]?.ToString() == u.Id).ToList()));
        kit.MapPost("/AddToolkitProfile", (HttpContext c, JsonObject r) => With(s, c, u =>
        {
            var p = r["ToolkitProfile"]?.AsObject();
            if (p == null) return Results.BadRequest();
            p = p.DeepClone().AsObject();
            p["ProfileId"] = Guid.NewGuid();
            p["UserId"] = u.Id;
            p["IsDefault"] = false;
            p["DateAdded"] = DateTime.UtcNow;
            var m = s.Models.FirstOrDefault(x => x.Value.ModelId == p["ProductModelId"]?.ToString());
            p["ProductTypeName"] ??= m.Key;
            p["ProductModelName"] ??= m.Value?.ModelName;
            Store.SetProfileId(p);
            s.Profiles.Add(p);
            return p;
        }));
        JsonObject Mine(User u, Guid pid) => s.Profiles.FirstOrDefault(p => p["UserId"]?.ToString() == u.Id && p["ProfileId"]?.GetValue<Guid>() == pid);
        kit.MapPost("/RenameToolkitProfile", (HttpContext c, RenameProfileRequest r) => With(s, c, u =>
        {
            var p = Mine(u, r.ProfileId);
            if (p == null || string.IsNullOrWhiteSpace(r.NewProfileName)) return false;
            p["Name"] = r.NewProfileName;
            return true;
        }));
        kit.MapPost("/UpdateToolkitProfileParams", (HttpContext c, ProfileParamsRequest r) => With(s, c, u =>
        {
            var p = Mine(u, r.ProfileId);
            if (p == null) return Results.NotFound();
            p["ToolkitProfileParams"] = r.ToolkitProfileParams;
            Store.SetProfileId(p);
            return null;
        }));
        kit.MapPost("/RemoveToolkitProfiles", (HttpContext c, List<Guid> ids) => With(s, c, u =>
        {
            if (ids.Any(i => Mine(u, i) == null)) return false;
            ids.ForEach(i => s.Profiles.Remove(Mine(u, i)));
            return true;
        }));

        app.MapPost("/api/BluetoothFirmware/AddBluetoothFirmwareHistory", (HttpContext c, JsonObject r) => With(s, c, u =>
        {
            s.History.Add($"{u.Email}: {r.ToJsonString()}");
            Console.Error.WriteLine("Firmware history: " + s.History.Last());
            return null;
        }));
        app.MapGet("/firmware/{name}", (string name) =>
        {
            Firmware fw;
            lock (s) fw = s.Firmware.FirstOrDefault(f => f.FileName == name);
            return fw == null ? Results.NotFound() : Results.File(s.FirmwareZip(fw), "application/zip", name);
        });
    }
}
