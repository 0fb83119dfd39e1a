// RalriZa back-end stand-in: the REST API the app's services call (shared/docs/API.md, with the proposed
// VehicleService endpoints of §3) and the Azure AD B2C token endpoint (sign-in stand-in), in one small
// ASP.NET Core server bound to 127.0.0.1 only, over an in-memory store seeded from seed.json.
//
// Start it in-process:   var (app, baseUrl) = await BackEnd.StartAsync();   // free port; await app.StopAsync() at the end
//                        or BackEnd.Build("http://127.0.0.1:5080", seedPath, tokenLifetime) then app.StartAsync()
// Run it alone:          dotnet run --project stubs/Server -- [--urls http://127.0.0.1:5080] [--seed FILE] [--token-lifetime SECONDS]
// Point the app at:      Url = <baseUrl>/api (any prefix works: routes match on the path's last segments,
//                        case-insensitively), TokenUrl = <baseUrl>/oauth2/v2.0/token (the ?p= query is ignored).
//
// Token endpoint, POST .../oauth2/v2.0/token, form-encoded (application/x-www-form-urlencoded):
//   first sign-in:  grant_type=password&username=NAME        (password and other fields ignored)
//   refresh:        grant_type=refresh_token&client_id=ANY&scope=...&refresh_token=TOKEN&redirect_uri=...
//                   (as SocialMediaToken sends it; client_id must be present; the refresh token is used up)
//   200 -> {"id_token","refresh_token","token_type","not_before","id_token_expires_in","refresh_token_expires_in",
//           "scope","profile_info"} (all strings); failure -> 400 {"error":"invalid_grant","error_description":"..."}.
// Tokens are random strings; the id token maps to the user name (lower-cased), expires after the token
// lifetime (default 1 hour) and goes in the Authorization header as is (no "Bearer ").
// Test hook: POST .../stub/expire[?token=T] expires that id or refresh token, or every id token (no headers needed).
//
// API rules: Ocp-Apim-Subscription-Key must be present (any value), else 400. Authorization missing,
// unknown or expired -> 401 (the only use of 401; Case/Add also works without a token). Success is 200
// with a JSON object; every error is {"error":{"id","error","description"}} with 400/404/405/409 (500 on a bug).
// Accept-Language en|fr picks the language of texts. Manual PDFs (generated here) and uploaded pictures
// are plain downloads at addresses built from the request's own host: .../files/manuals/{id}-{lang}.pdf
// and .../files/images/{customerId}/{vin}/{version}.
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace RalriZa.Stubs.Server
{
    public static class BackEnd
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        enum Access { Open, Api, ApiAnonymous }

        sealed record Route(string Method, string[] Pattern, Access Access, Func<Call, Reply> Handler)
        {
            public bool Match(string[] path, out Dictionary<string, string> args)
            {
                args = null;
                if (path.Length < Pattern.Length)
                {
                    return false;
                }
                var found = new Dictionary<string, string>();
                var offset = path.Length - Pattern.Length;
                for (var i = 0; i < Pattern.Length; i++)
                {
                    var part = Pattern[i];
                    var segment = path[offset + i];
                    if (part.StartsWith('{'))
                    {
                        found[part.Trim('{', '}')] = segment;
                    }
                    else if (!string.Equals(part, segment, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                args = found;
                return true;
            }
        }

        sealed class Call
        {
            public HttpContext Http;
            public Store Store;
            public Dictionary<string, string> Args;
            public string Lang;
            public string Subject;
            public JsonObject Body;
            public IFormCollection Form;
            public string BaseUrl;

            public string Query(string name) => Http.Request.Query[name].ToString();
            public string Field(string name) => Json.Str(Body, name);
        }

        sealed record Reply(int Code, byte[] Bytes, string ContentType)
        {
            public static Reply Ok(JsonObject json, int status = 200) =>
                new(status, Encoding.UTF8.GetBytes(json.ToJsonString(JsonOut)), "application/json; charset=utf-8");

            public static Reply Status(string status) => Ok(new JsonObject { ["status"] = status });

            public static Reply Raw(byte[] bytes, string contentType) => new(200, bytes, contentType);
        }

        static readonly JsonSerializerOptions JsonOut = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static Route R(string method, string pattern, Access access, Func<Call, Reply> handler) =>
            new(method, pattern.Split('/'), access, handler);

        static readonly Route[] Routes =
        {
            R("GET", "CustomerService", Access.Api, GetCustomer),
            R("PUT", "CustomerService/update", Access.Api, UpdateCustomer),
            R("POST", "Case/Add", Access.ApiAnonymous, AddCase),
            R("GET", "VinService/ValidateVin/{vin}", Access.Api, ValidateVin),
            R("GET", "VinService/ValidateKey", Access.Api, ValidateKey),
            R("POST", "MileageService", Access.Api, SetMileage),
            R("GET", "SalutationService", Access.Api, Salutations),
            R("GET", "RoadSideAssistanceService", Access.Api, Roadside),
            R("GET", "DealerService/{id}", Access.Api, GetDealer),
            R("POST", "PreferredDealerService", Access.Api, SetPreferredDealer),
            R("GET", "RecallService/{vin}", Access.Api, Recalls),
            R("GET", "OwnerManualService/{year}/{model}", Access.Api, Manuals),
            R("POST", "VehicleService", Access.Api, AddVehicle),
            R("GET", "VinOwnershipService", Access.Api, VehiclesOwned),
            R("POST", "VinOwnershipService/remove", Access.Api, RemoveOwnership),
            R("GET", "MaintenanceIntervalService/{year}/{model}/{cylinders}/{turbo}", Access.Api, Intervals),
            R("GET", "MaintenanceElementService/{year}/{model}/{cylinders}/{turbo}", Access.Api, Schedule),
            R("GET", "VehicleImageService/{vin}", Access.Api, GetImage),
            R("POST", "VehicleImageService", Access.Api, UploadImage),
            R("GET", "files/manuals/{file}", Access.Open, ManualPdf),
            R("GET", "files/images/{customer}/{vin}/{version}", Access.Open, ImageFile),
            R("POST", "oauth2/v2.0/token", Access.Open, Token),
            R("POST", "stub/expire", Access.Open, Expire),
        };

        // ---- hosting ----

        /// <summary>Builds (does not start) the server on a 127.0.0.1 address; port 0 picks a free port.</summary>
        public static WebApplication Build(string url = DefaultUrl, string seedPath = null, TimeSpan? tokenLifetime = null)
        {
            var uri = new Uri(url);
            if (uri.Host != "127.0.0.1" && uri.Host != "localhost")
            {
                throw new ArgumentException("The stand-in binds to 127.0.0.1 only (give 127.0.0.1 or localhost).", nameof(url));
            }
            seedPath ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
            var store = Store.Load(seedPath, tokenLifetime ?? TimeSpan.FromHours(1));

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
                ApplicationName = typeof(BackEnd).Assembly.GetName().Name,
            });
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, uri.Port));
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            app.Run(context => Dispatch(context, store));
            return app;
        }

        /// <summary>Builds and starts the server; returns it with its base address, e.g. http://127.0.0.1:41234.</summary>
        public static async Task<(WebApplication app, string baseUrl)> StartAsync(int port = 0, string seedPath = null, TimeSpan? tokenLifetime = null)
        {
            var app = Build($"http://127.0.0.1:{port}", seedPath, tokenLifetime);
            await app.StartAsync();
            return (app, BaseUrlOf(app));
        }

        /// <summary>The bound base address of a started server (no trailing slash).</summary>
        public static string BaseUrlOf(WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');

        /// <summary>The server's store, for tests (e.g. Store.Expire(), Store.Cases).</summary>
        public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();

        // ---- dispatch ----

        static async Task Dispatch(HttpContext http, Store store)
        {
            var request = http.Request;
            var lang = Language(request.Headers.AcceptLanguage.ToString());
            Reply reply;
            try
            {
                var path = (request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
                Route route = null;
                Dictionary<string, string> args = null;
                var known = false;
                foreach (var candidate in Routes)
                {
                    if (!candidate.Match(path, out var found))
                    {
                        continue;
                    }
                    known = true;
                    if (HttpMethods.Equals(candidate.Method, request.Method) && (route == null || candidate.Pattern.Length > route.Pattern.Length))
                    {
                        route = candidate;
                        args = found;
                    }
                }
                if (route == null)
                {
                    throw known
                        ? new ApiException(405, "SCI_0405", $"{request.Method} is not allowed here.", $"{request.Method} n'est pas permis ici.")
                        : new ApiException(404, "SCI_0404", "No such service.", "Ce service n'existe pas.");
                }

                var call = new Call
                {
                    Http = http,
                    Store = store,
                    Args = args,
                    Lang = lang,
                    BaseUrl = $"{request.Scheme}://{request.Host}{request.PathBase}",
                };
                if (route.Access == Access.Open)
                {
                    if (request.HasFormContentType)
                    {
                        call.Form = await request.ReadFormAsync();
                    }
                }
                else
                {
                    // Only the header's presence is checked, and a missing one gives 400. Azure
                    // API Management, whose subscription-key header this is, checks the key's
                    // value as well and answers a missing or wrong key with 401.
                    if (!request.Headers.ContainsKey("Ocp-Apim-Subscription-Key"))
                    {
                        throw new ApiException(400, "SCI_0001", "The Ocp-Apim-Subscription-Key header is missing.",
                            "L'en-tête Ocp-Apim-Subscription-Key est absent.");
                    }
                    var token = request.Headers.Authorization.ToString();
                    if (route.Access == Access.Api || token != "")
                    {
                        call.Subject = store.Authenticate(token);
                    }
                    if (route.Method != "GET")
                    {
                        call.Body = await ReadObject(request);
                    }
                }
                reply = route.Handler(call);
            }
            catch (ApiException e)
            {
                var text = e.Text(lang);
                reply = Reply.Ok(new JsonObject { ["error"] = new JsonObject { ["id"] = e.Id, ["error"] = text, ["description"] = text } }, e.Status);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                var text = "The stand-in failed: " + e.Message;
                reply = Reply.Ok(new JsonObject { ["error"] = new JsonObject { ["id"] = "SCI_0500", ["error"] = text, ["description"] = text } }, 500);
            }
            http.Response.StatusCode = reply.Code;
            http.Response.ContentType = reply.ContentType;
            http.Response.ContentLength = reply.Bytes.Length;
            await http.Response.Body.WriteAsync(reply.Bytes);
        }

        static string Language(string acceptLanguage)
        {
            var first = acceptLanguage.Split(',')[0].Split(';')[0].Trim();
            return first.StartsWith("fr", StringComparison.OrdinalIgnoreCase) ? "fr" : "en";
        }

        static async Task<JsonObject> ReadObject(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            try
            {
                if (JsonNode.Parse(text) is JsonObject body)
                {
                    return body;
                }
            }
            catch (JsonException)
            {
            }
            throw Invalid("The request body must be a JSON object.", "Le corps de la requête doit être un objet JSON.");
        }

        static ApiException Invalid(string english, string french) => new(400, "SCI_0002", english, french);

        static string Required(Call c, string name)
        {
            var value = c.Field(name)?.Trim();
            if (string.IsNullOrEmpty(value))
            {
                throw Invalid($"{name} is required.", $"{name} est obligatoire.");
            }
            return value;
        }

        static int Number(string text, string name)
        {
            if (!int.TryParse(text?.Trim(), out var n) || n < 0)
            {
                throw Invalid($"{name} must be a whole number.", $"{name} doit être un nombre entier.");
            }
            return n;
        }

        // ---- customer, cases ----

        static Reply GetCustomer(Call c)
        {
            var customer = c.Store.CustomerJson(c.Subject);
            return Reply.Ok(new JsonObject { ["customer"] = customer == null ? new JsonArray() : new JsonArray(customer) });
        }

        static Reply UpdateCustomer(Call c)
        {
            c.Store.UpdateCustomer(c.Subject, c.Body);
            return Reply.Status("updated");
        }

        static Reply AddCase(Call c)
        {
            var names = new[] { "firstName", "lastName", "postalCode", "keyCode", "vinNo", "notes", "phone", "email" };
            var fields = names.ToDictionary(n => n, n => c.Field(n)?.Trim() ?? "");
            if (fields["notes"] == "" || fields["firstName"] == "")
            {
                throw Invalid("A name and a message are required.", "Un nom et un message sont obligatoires.");
            }
            if (fields["phone"] == "" && fields["email"] == "")
            {
                throw Invalid("A phone number or an email address is required.", "Un numéro de téléphone ou une adresse courriel est obligatoire.");
            }
            if (fields["phone"] != "" && !fields["phone"].All(char.IsAsciiDigit))
            {
                throw Invalid("The phone number must be digits only.", "Le numéro de téléphone ne doit contenir que des chiffres.");
            }
            if (fields["email"] != "" && !fields["email"].Contains('@'))
            {
                throw Invalid("The email address is not valid.", "L'adresse courriel n'est pas valide.");
            }
            byte[] image = null;
            var base64 = c.Field("image") ?? "";
            if (base64 != "")
            {
                image = Base64(base64);
            }
            return Reply.Status(c.Store.AddCase(c.Subject, fields, image));
        }

        static byte[] Base64(string text)
        {
            var buffer = new byte[text.Length];
            if (!Convert.TryFromBase64String(text.Trim(), buffer, out var length) || length == 0)
            {
                throw Invalid("The image must be base64.", "L'image doit être en base64.");
            }
            return buffer[..length];
        }

        // ---- registration and vehicles ----

        static Reply ValidateVin(Call c)
        {
            c.Store.Vehicle(c.Args["vin"]);
            return Reply.Status("valid");
        }

        static Reply ValidateKey(Call c)
        {
            var vin = c.Query("vinNo");
            var keyCode = c.Query("keyCode");
            if (vin.Trim() == "" || keyCode.Trim() == "")
            {
                throw Invalid("vinNo and keyCode are required.", "vinNo et keyCode sont obligatoires.");
            }
            c.Store.ValidateKeyCode(vin, keyCode);
            return Reply.Status("valid");
        }

        static Reply AddVehicle(Call c)
        {
            var vin = Required(c, "vinId");
            var keyCode = Required(c, "keyCode");
            var firstName = Required(c, "firstName");
            var lastName = Required(c, "lastName");
            var postalCode = Required(c, "postalCode");
            var flag = c.Field("isRegistration");
            if (!bool.TryParse(flag, out var commit))
            {
                throw Invalid("isRegistration must be true or false.", "isRegistration doit être true ou false.");
            }
            c.Store.AddVehicle(c.Subject, vin, keyCode, firstName, lastName, postalCode, commit);
            return Reply.Status(commit ? "registered" : "validated");
        }

        static Reply VehiclesOwned(Call c) => Reply.Ok(new JsonObject { ["vehicle"] = c.Store.VehicleList(c.Subject) });

        static Reply RemoveOwnership(Call c)
        {
            c.Store.RemoveOwnership(c.Subject, Required(c, "vinId"), Required(c, "type"));
            return Reply.Status("removed");
        }

        static Reply SetMileage(Call c)
        {
            var vin = Required(c, "vinId");
            c.Store.SetMileage(c.Subject, vin, Number(c.Field("mileage"), "mileage"));
            return Reply.Status("updated");
        }

        static Reply SetPreferredDealer(Call c)
        {
            var vin = Required(c, "vinId");
            var servicing = c.Field("servicingDealerId");
            var sales = c.Field("salesDealerId");
            if (string.IsNullOrWhiteSpace(servicing) && string.IsNullOrWhiteSpace(sales))
            {
                throw Invalid("servicingDealerId or salesDealerId is required.", "servicingDealerId ou salesDealerId est obligatoire.");
            }
            int? servicingId = string.IsNullOrWhiteSpace(servicing) ? null : Number(servicing, "servicingDealerId");
            int? salesId = string.IsNullOrWhiteSpace(sales) ? null : Number(sales, "salesDealerId");
            c.Store.SetPreferredDealer(c.Subject, vin, servicingId, salesId);
            return Reply.Status("updated");
        }

        // ---- pictures ----

        static JsonObject ImageJson(Call c, Store.ImageInfo info) => new()
        {
            ["uri"] = $"{c.BaseUrl}/files/images/{info.CustomerId}/{info.Vin}/{info.Version}",
            ["lastModified"] = info.LastModified,
            ["contentType"] = info.ContentType,
        };

        static Reply GetImage(Call c) => Reply.Ok(new JsonObject { ["image"] = ImageJson(c, c.Store.GetImage(c.Subject, c.Args["vin"])) });

        static Reply UploadImage(Call c)
        {
            var vin = Required(c, "vin");
            var contentType = Required(c, "contentType");
            if (!contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                throw Invalid("contentType must be an image type.", "contentType doit être un type d'image.");
            }
            var bytes = Base64(Required(c, "content"));
            return Reply.Ok(new JsonObject { ["image"] = ImageJson(c, c.Store.SetImage(c.Subject, vin, bytes, contentType)) });
        }

        static Reply ImageFile(Call c)
        {
            var file = int.TryParse(c.Args["customer"], out var customerId) && long.TryParse(c.Args["version"], out var version)
                ? c.Store.ImageFile(customerId, c.Args["vin"], version)
                : null;
            if (file == null)
            {
                throw new ApiException(404, "SCI_0013", "No such picture.", "Cette photo n'existe pas.");
            }
            return Reply.Raw(file.Value.Bytes, file.Value.ContentType);
        }

        // ---- reference data ----

        static Reply Salutations(Call c) => Reply.Ok(new JsonObject { ["salutation"] = new JsonArray(c.Store.Salutations(c.Lang).Select(s => (JsonNode)s).ToArray()) });

        static Reply Roadside(Call c)
        {
            var contacts = c.Store.Roadside(c.Lang) ?? new RoadsideRecord();
            return Reply.Ok(new JsonObject
            {
                ["contacts"] = new JsonObject { ["contactA"] = contacts.ContactA ?? "", ["contactB"] = contacts.ContactB ?? "" },
            });
        }

        static Reply GetDealer(Call c)
        {
            var d = c.Store.Dealer(Number(c.Args["id"], "dealer id"));
            var dealer = new JsonObject
            {
                ["dealerId"] = d.DealerId,
                ["dealerName"] = d.DealerName ?? "",
                ["dealerAddress"] = d.DealerAddress ?? "",
                ["dealerSalesPhone"] = d.DealerSalesPhone ?? "",
                ["dealerServicePhone"] = d.DealerServicePhone ?? "",
            };
            return Reply.Ok(new JsonObject { ["dealer"] = new JsonArray(dealer) });
        }

        static Reply Recalls(Call c)
        {
            var recalls = c.Store.Recalls(c.Args["vin"]);
            if (recalls.Count == 0)
            {
                throw new ApiException(404, "SCI_0009", "There are no recalls for this vehicle.", "Aucun rappel ne vise ce véhicule.");
            }
            var list = new JsonArray();
            foreach (var r in recalls)
            {
                list.Add(new JsonObject
                {
                    ["recallCode"] = r.RecallCode ?? "",
                    ["recallDescription"] = Store.Localised(r.RecallDescription, c.Lang) ?? "",
                    ["recallStartDate"] = r.RecallStartDate ?? "",
                    ["recallStatus"] = r.RecallStatus ?? "open",
                    ["dateCompleted"] = r.DateCompleted ?? "",
                    ["dealerService"] = r.DealerService ?? "",
                });
            }
            return Reply.Ok(new JsonObject { ["recall"] = list });
        }

        static Reply Manuals(Call c)
        {
            var manuals = c.Store.Manuals(Number(c.Args["year"], "year"), c.Args["model"]);
            if (manuals.Count == 0)
            {
                throw new ApiException(404, "SCI_0010", "No owner's manual is available for this vehicle.",
                    "Aucun manuel du propriétaire n'est disponible pour ce véhicule.");
            }
            var list = new JsonArray();
            foreach (var m in manuals)
            {
                list.Add(new JsonObject
                {
                    ["id"] = m.Id,
                    ["url"] = $"{c.BaseUrl}/files/manuals/{m.Id}-{c.Lang}.pdf",
                    ["title"] = Store.Localised(m.Title, c.Lang) ?? "",
                    ["description"] = Store.Localised(m.Description, c.Lang) ?? "",
                    ["size"] = ManualPdfBytes(m, c.Lang).Length,
                    ["language"] = c.Lang,
                    ["allAvailableLanguages"] = new JsonArray("en", "fr"),
                });
            }
            return Reply.Ok(new JsonObject { ["manuals"] = list });
        }

        static Reply ManualPdf(Call c)
        {
            // file = "{id}-{lang}.pdf"
            var file = c.Args["file"];
            var dash = file.IndexOf('-');
            var manual = dash > 0 && file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) && int.TryParse(file[..dash], out var id)
                ? c.Store.Manual(id)
                : null;
            var lang = manual == null ? null : file[(dash + 1)..^4].ToLowerInvariant();
            if (manual == null || (lang != "en" && lang != "fr"))
            {
                throw new ApiException(404, "SCI_0010", "No such manual.", "Ce manuel n'existe pas.");
            }
            return Reply.Raw(ManualPdfBytes(manual, lang), "application/pdf");
        }

        static byte[] ManualPdfBytes(ManualRecord m, string lang) =>
            Pdf.OneLine($"{m.ModelYear} Velrenia {m.Model} - {Store.Localised(m.Title, lang)}");

        static (int Year, string Model, int Cylinders, bool Turbo) MaintenanceKey(Call c)
        {
            var turbo = c.Args["turbo"].Trim().ToUpperInvariant();
            if (turbo is not ("TRUE" or "FALSE" or "Y" or "N"))
            {
                throw Invalid("turbo must be true or false.", "turbo doit être true ou false.");
            }
            return (Number(c.Args["year"], "year"), c.Args["model"], Number(c.Args["cylinders"], "cylinders"), turbo is "TRUE" or "Y");
        }

        static Reply Intervals(Call c)
        {
            var key = MaintenanceKey(c);
            var plan = c.Store.Maintenance(key.Year, key.Model, key.Cylinders, key.Turbo);
            var list = new JsonArray();
            foreach (var i in plan.Intervals.OrderBy(i => i.Interval))
            {
                list.Add(new JsonObject { ["interval"] = i.Interval, ["text"] = Store.Localised(i.Text, c.Lang) ?? i.Interval.ToString() });
            }
            return Reply.Ok(new JsonObject { ["intervals"] = list });
        }

        static Reply Schedule(Call c)
        {
            var key = MaintenanceKey(c);
            var plan = c.Store.Maintenance(key.Year, key.Model, key.Cylinders, key.Turbo);
            var items = new JsonArray();
            foreach (var item in plan.Schedule.ServiceItems.OrderBy(i => i.Interval))
            {
                var elements = Store.Localised(item.Elements, c.Lang) ?? new List<string>();
                items.Add(new JsonObject
                {
                    ["ServiceID"] = item.ServiceId,
                    ["Interval"] = item.Interval,
                    ["Months"] = item.Months,
                    ["Elements"] = new JsonArray(elements.Select(e => (JsonNode)e).ToArray()),
                });
            }
            return Reply.Ok(new JsonObject { ["schedule"] = new JsonObject { ["id"] = plan.Schedule.Id, ["serviceItems"] = items } });
        }

        // ---- sign-in stand-in ----

        static Reply Token(Call c)
        {
            string Form(string name) => c.Form?[name].ToString().Trim() ?? "";
            Reply Refuse(string error, string description) =>
                Reply.Ok(new JsonObject { ["error"] = error, ["error_description"] = description }, 400);

            TokenPair pair;
            switch (Form("grant_type"))
            {
                case "password":
                    if (Form("username") == "")
                    {
                        return Refuse("invalid_request", "username is required.");
                    }
                    // Tokens are issued for any non-empty user name. Azure AD B2C's password grant
                    // checks the password and answers invalid_grant when it is wrong or the
                    // account does not exist.
                    pair = c.Store.Issue(Form("username"));
                    break;
                case "refresh_token":
                    // The only check is that client_id is present. Azure AD B2C also requires it
                    // to be the application the refresh token was issued to.
                    if (Form("client_id") == "")
                    {
                        return Refuse("invalid_request", "client_id is required.");
                    }
                    pair = c.Store.Refresh(Form("refresh_token"));
                    if (pair == null)
                    {
                        return Refuse("invalid_grant", "The refresh token is unknown, used or expired.");
                    }
                    break;
                default:
                    return Refuse("unsupported_grant_type", "grant_type must be password or refresh_token (form-encoded).");
            }
            var profile = new JsonObject { ["ver"] = "1.0", ["name"] = pair.Subject, ["preferred_username"] = pair.Subject };
            // The id_token is an opaque random string, not the signed JWT that Azure AD B2C
            // returns. Code that reads claims from the token finds none here; the user's name is
            // only in profile_info.
            return Reply.Ok(new JsonObject
            {
                ["id_token"] = pair.IdToken,
                ["token_type"] = "Bearer",
                ["not_before"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
                ["id_token_expires_in"] = pair.IdSeconds.ToString(),
                ["profile_info"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(profile.ToJsonString())),
                ["scope"] = "openid offline_access",
                ["refresh_token"] = pair.RefreshToken,
                ["refresh_token_expires_in"] = pair.RefreshSeconds.ToString(),
            });
        }

        static Reply Expire(Call c)
        {
            var token = c.Query("token");
            var count = c.Store.Expire(token);
            if (token != "" && count == 0)
            {
                throw new ApiException(404, "SCI_0404", "No such token.", "Ce jeton n'existe pas.");
            }
            return Reply.Ok(new JsonObject { ["status"] = "expired", ["count"] = count });
        }
    }

    /// <summary>A minimal valid one-page PDF showing one line of text (Helvetica, WinAnsi).</summary>
    public static class Pdf
    {
        public static byte[] OneLine(string text)
        {
            var escaped = text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var content = $"BT /F1 16 Tf 72 720 Td ({escaped}) Tj ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(content)} >>\nstream\n{content}\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append($"{offset:D10} 00000 n \n");
            }
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }

    public static class Program
    {
        /// <summary>Runs the stand-in alone: --urls http://127.0.0.1:PORT, --seed FILE, --token-lifetime SECONDS.</summary>
        public static async Task Main(string[] args)
        {
            string Option(string name)
            {
                for (var i = 0; i < args.Length; i++)
                {
                    if (args[i] == name && i + 1 < args.Length)
                    {
                        return args[i + 1];
                    }
                    if (args[i].StartsWith(name + "="))
                    {
                        return args[i][(name.Length + 1)..];
                    }
                }
                return null;
            }

            var lifetime = Option("--token-lifetime");
            var app = BackEnd.Build(Option("--urls") ?? BackEnd.DefaultUrl, Option("--seed"),
                lifetime == null ? null : TimeSpan.FromSeconds(int.Parse(lifetime)));
            await app.StartAsync();
            Console.WriteLine($"RalriZa back-end stand-in on {BackEnd.BaseUrlOf(app)} (API base {BackEnd.BaseUrlOf(app)}/api, token {BackEnd.BaseUrlOf(app)}/oauth2/v2.0/token)");
            await app.WaitForShutdownAsync();
        }
    }
}
