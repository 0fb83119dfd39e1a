// The stand-in's in-memory data: what seed.json holds (vehicles of record, dealers, recalls, manuals,
// maintenance, roadside contacts, salutations, pre-registered accounts) and what the app sends at run
// time (tokens, customers, ownerships, mileage, preferred dealers, pictures, cases). Every operation
// takes one lock; rule failures throw ApiException, which BackEnd turns into the error envelope.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace RalriZa.Stubs.Server
{
    /// <summary>A rule failure: HTTP status, error id and the text in English and French.</summary>
    public sealed class ApiException : Exception
    {
        public ApiException(int status, string id, string english, string french) : base(english)
        {
            Status = status;
            Id = id;
            French = french;
        }

        public int Status { get; }
        public string Id { get; }
        public string French { get; }

        public string Text(string lang) => lang == "fr" ? French : Message;
    }

    // ---- seed.json shapes (read case-insensitively) ----

    public sealed class SeedData
    {
        public List<VehicleRecord> Vehicles { get; set; } = new();
        public List<SeedAccount> Accounts { get; set; } = new();
        public List<DealerRecord> Dealers { get; set; } = new();
        public List<RecallRecord> Recalls { get; set; } = new();
        public List<ManualRecord> Manuals { get; set; } = new();
        public List<MaintenanceRecord> Maintenance { get; set; } = new();
        public Dictionary<string, RoadsideRecord> Roadside { get; set; } = new();
        public Dictionary<string, List<string>> Salutations { get; set; } = new();
    }

    public sealed class VehicleRecord
    {
        public string Vin { get; set; }
        public string KeyCode { get; set; }
        public int ModelYear { get; set; }
        public string Model { get; set; }
        public string ModelCode { get; set; }
        public int Cylinder { get; set; }
        public string Turbo { get; set; }
        public string RoadSideCoverage { get; set; }
        public int? ServicingDealer { get; set; }
        public int? SellingDealer { get; set; }
        public OwnerRecord Owner { get; set; }
    }

    public sealed class OwnerRecord
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PostalCode { get; set; }
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }

    public sealed class SeedAccount
    {
        public string UserName { get; set; }
        public Dictionary<string, string> Customer { get; set; } = new();
        public List<SeedOwnership> Vehicles { get; set; } = new();
    }

    public sealed class SeedOwnership
    {
        public string Vin { get; set; }
        public int? Mileage { get; set; }
        public bool Current { get; set; } = true;
    }

    public sealed class DealerRecord
    {
        public int DealerId { get; set; }
        public string DealerName { get; set; }
        public string DealerAddress { get; set; }
        public string DealerSalesPhone { get; set; }
        public string DealerServicePhone { get; set; }
    }

    public sealed class RecallRecord
    {
        public string Vin { get; set; }
        public string RecallCode { get; set; }
        public Dictionary<string, string> RecallDescription { get; set; } = new();
        public string RecallStartDate { get; set; }
        public string RecallStatus { get; set; }
        public string DateCompleted { get; set; }
        public string DealerService { get; set; }
    }

    public sealed class ManualRecord
    {
        public int Id { get; set; }
        public int ModelYear { get; set; }
        public string Model { get; set; }
        public Dictionary<string, string> Title { get; set; } = new();
        public Dictionary<string, string> Description { get; set; } = new();
    }

    public sealed class MaintenanceRecord
    {
        public int ModelYear { get; set; }
        public string Model { get; set; }
        public int Cylinders { get; set; }
        public bool Turbo { get; set; }
        public List<IntervalRecord> Intervals { get; set; } = new();
        public ScheduleRecord Schedule { get; set; }
    }

    public sealed class IntervalRecord
    {
        public int Interval { get; set; }
        public Dictionary<string, string> Text { get; set; } = new();
    }

    public sealed class ScheduleRecord
    {
        public string Id { get; set; }
        public List<ServiceItemRecord> ServiceItems { get; set; } = new();
    }

    public sealed class ServiceItemRecord
    {
        public string ServiceId { get; set; }
        public int Interval { get; set; }
        public int Months { get; set; }
        public Dictionary<string, List<string>> Elements { get; set; } = new();
    }

    public sealed class RoadsideRecord
    {
        public string ContactA { get; set; }
        public string ContactB { get; set; }
    }

    // ---- run-time data ----

    public sealed class CaseRecord
    {
        public string Number { get; init; }
        public string Subject { get; init; }
        public IReadOnlyDictionary<string, string> Fields { get; init; }
        public byte[] Image { get; init; }
        public DateTimeOffset Created { get; init; }
    }

    sealed class Grant
    {
        public string Subject;
        public DateTimeOffset Expires;
    }

    sealed class Ownership
    {
        public string Vin;
        public bool Current = true;
        public bool Hidden;
        public int? Mileage;
        public string ServicingDealer;
        public string SellingDealer;
        public byte[] Image;
        public string ImageType;
        public string ImageModified;
        public long ImageVersion;
    }

    sealed class Customer
    {
        public int Id;
        public string Subject;
        public readonly Dictionary<string, string> Fields = new();
        public bool DisplayFormerlyOwned;
        public readonly List<Ownership> Vehicles = new();
    }

    public sealed record TokenPair(string IdToken, string RefreshToken, string Subject, int IdSeconds, int RefreshSeconds);

    public sealed class Store
    {
        /// <summary>The User wire fields of API.md §2.2 with their defaults (all strings).</summary>
        static readonly (string Key, string Default)[] UserFields =
        {
            ("firstName", ""), ("middleName", ""), ("lastName", ""), ("salutation", "N/A"), ("gender", "0"),
            ("PreferredLanguage", "English"), ("email", ""), ("homePhone", ""), ("workPhone", ""), ("workext", ""),
            ("cellPhone", ""), ("preferredPhone", ""), ("streetAddress", ""), ("postalCode", ""), ("poBox", ""),
            ("city", ""), ("province", ""), ("country", ""), ("contactSCIandDealer", "No"), ("contactThirdParty", "No"),
            ("contactRoadSide", "No"), ("contactSatelliteRadio", "No"), ("contactSCIEmail", "No"), ("contactSixStar", "No"),
            ("contactSalesMarketing", "No"), ("contactingServiceReminder", "No"),
        };

        /// <summary>Other names the User entity sends the same value under (its public property names).</summary>
        static readonly Dictionary<string, string> FieldAliases = new() { ["contactingServiceReminder"] = "ContactServiceReminder" };

        static readonly Regex CanadianPostal = new(@"^[ABCEGHJ-NPRSTVXY]\d[ABCEGHJ-NPRSTV-Z] ?\d[ABCEGHJ-NPRSTV-Z]\d$");
        static readonly Regex UsZip = new(@"^\d{5}(-\d{4})?$");
        static readonly Regex Email = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        readonly object _gate = new();
        readonly SeedData _seed;
        readonly Dictionary<string, VehicleRecord> _vehicles = new();
        readonly Dictionary<int, DealerRecord> _dealers = new();
        readonly Dictionary<string, Customer> _customers = new();
        readonly Dictionary<string, Grant> _idTokens = new();
        readonly Dictionary<string, Grant> _refreshTokens = new();
        readonly List<CaseRecord> _cases = new();
        int _nextCustomerId = 1001;
        int _nextCase = 100001;
        long _imageVersion;

        Store(SeedData seed, TimeSpan tokenLifetime)
        {
            _seed = seed;
            TokenLifetime = tokenLifetime;
            foreach (var d in seed.Dealers)
            {
                _dealers.Add(d.DealerId, d);
            }
            foreach (var v in seed.Vehicles)
            {
                v.Vin = Norm.Vin(v.Vin);
                v.KeyCode = Norm.Upper(v.KeyCode);
                if (!Norm.IsVin(v.Vin) || !Norm.IsKeyCode(v.KeyCode) || v.Owner == null)
                {
                    throw new InvalidDataException($"seed.json: vehicle {v.Vin} needs a 17-character VIN, a 5-character key code and an owner");
                }
                foreach (var id in new[] { v.ServicingDealer, v.SellingDealer })
                {
                    if (id.HasValue && !_dealers.ContainsKey(id.Value))
                    {
                        throw new InvalidDataException($"seed.json: vehicle {v.Vin} names unknown dealer {id}");
                    }
                }
                _vehicles.Add(v.Vin, v);
            }
            foreach (var account in seed.Accounts)
            {
                var subject = Norm.User(account.UserName);
                Customer customer = null;
                foreach (var owned in account.Vehicles)
                {
                    var record = Vehicle(owned.Vin);
                    customer ??= NewCustomer(subject, record.Owner.FirstName, record.Owner.LastName, record.Owner.PostalCode, record.Owner);
                    var link = Link(customer, record);
                    link.Mileage = owned.Mileage;
                    link.Current = owned.Current;
                }
                customer ??= NewCustomer(subject, "", "", "", null);
                foreach (var pair in account.Customer)
                {
                    customer.Fields[pair.Key] = pair.Value ?? "";
                }
            }
        }

        public TimeSpan TokenLifetime { get; }
        public TimeSpan RefreshLifetime { get; } = TimeSpan.FromDays(14);

        public static Store Load(string seedPath, TimeSpan tokenLifetime)
        {
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            };
            var seed = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(seedPath), options);
            return new Store(seed, tokenLifetime);
        }

        // ---- sign-in ----

        public TokenPair Issue(string userName)
        {
            var subject = Norm.User(userName);
            lock (_gate)
            {
                var now = DateTimeOffset.UtcNow;
                var idToken = NewToken();
                var refreshToken = NewToken();
                _idTokens[idToken] = new Grant { Subject = subject, Expires = now + TokenLifetime };
                _refreshTokens[refreshToken] = new Grant { Subject = subject, Expires = now + RefreshLifetime };
                return new TokenPair(idToken, refreshToken, subject, (int)TokenLifetime.TotalSeconds, (int)RefreshLifetime.TotalSeconds);
            }
        }

        /// <summary>Rotates the pair: the refresh token is used up; id tokens already issued stay valid until they expire.</summary>
        public TokenPair Refresh(string refreshToken)
        {
            lock (_gate)
            {
                if (refreshToken == null || !_refreshTokens.TryGetValue(refreshToken, out var grant) || grant.Expires <= DateTimeOffset.UtcNow)
                {
                    return null;
                }
                _refreshTokens.Remove(refreshToken);
                return Issue(grant.Subject);
            }
        }

        /// <summary>The user name behind an id token; 401 when it is missing, unknown or expired.</summary>
        public string Authenticate(string idToken)
        {
            lock (_gate)
            {
                if (string.IsNullOrWhiteSpace(idToken))
                {
                    throw new ApiException(401, "AUTH_0001", "Sign-in required: no token was sent.", "Connexion requise : aucun jeton n'a été envoyé.");
                }
                if (!_idTokens.TryGetValue(idToken.Trim(), out var grant))
                {
                    throw new ApiException(401, "AUTH_0002", "The token is not valid.", "Le jeton n'est pas valide.");
                }
                if (grant.Expires <= DateTimeOffset.UtcNow)
                {
                    throw new ApiException(401, "AUTH_0003", "The token has expired.", "Le jeton a expiré.");
                }
                return grant.Subject;
            }
        }

        /// <summary>Expires one id or refresh token, or every id token when none is named. Returns how many.</summary>
        public int Expire(string token = null)
        {
            lock (_gate)
            {
                var past = DateTimeOffset.UtcNow.AddSeconds(-1);
                if (string.IsNullOrEmpty(token))
                {
                    foreach (var grant in _idTokens.Values)
                    {
                        grant.Expires = past;
                    }
                    return _idTokens.Count;
                }
                var count = 0;
                foreach (var table in new[] { _idTokens, _refreshTokens })
                {
                    if (table.TryGetValue(token, out var grant))
                    {
                        grant.Expires = past;
                        count++;
                    }
                }
                return count;
            }
        }

        // ---- vehicles of record ----

        public VehicleRecord Vehicle(string vin)
        {
            vin = Norm.Vin(vin);
            if (!Norm.IsVin(vin))
            {
                throw new ApiException(400, "SCI_0002", "A VIN has 17 letters and digits.", "Un NIV compte 17 lettres et chiffres.");
            }
            if (!_vehicles.TryGetValue(vin, out var record))
            {
                throw new ApiException(404, "SCI_0003", "This VIN is not in our records.", "Ce NIV ne figure pas dans nos dossiers.");
            }
            return record;
        }

        public void ValidateKeyCode(string vin, string keyCode)
        {
            var record = Vehicle(vin);
            if (Norm.Upper(keyCode) != record.KeyCode)
            {
                throw new ApiException(400, "SCI_0004", "The key code does not match this VIN.", "Le code de clé ne correspond pas à ce NIV.");
            }
        }

        /// <summary>
        /// Checks VIN, key code and owner of record. With commit, creates the customer if the user has none
        /// and links the VIN to it (again current and shown if it was removed before). Idempotent.
        /// </summary>
        public void AddVehicle(string subject, string vin, string keyCode, string firstName, string lastName, string postalCode, bool commit)
        {
            lock (_gate)
            {
                ValidateKeyCode(vin, keyCode);
                var record = Vehicle(vin);
                var owner = record.Owner;
                if (!Norm.SameName(firstName, owner.FirstName) || !Norm.SameName(lastName, owner.LastName)
                    || Norm.Postal(postalCode) != Norm.Postal(owner.PostalCode))
                {
                    throw new ApiException(400, "SCI_0005", "The name or postal code does not match the owner of this vehicle.",
                        "Le nom ou le code postal ne correspond pas au propriétaire de ce véhicule.");
                }
                foreach (var other in _customers.Values)
                {
                    if (other.Subject != subject && other.Vehicles.Any(o => o.Vin == record.Vin && o.Current))
                    {
                        throw new ApiException(409, "SCI_0006", "This vehicle is already registered to another account.",
                            "Ce véhicule est déjà inscrit à un autre compte.");
                    }
                }
                if (!commit)
                {
                    return;
                }
                if (!_customers.TryGetValue(subject, out var customer))
                {
                    customer = NewCustomer(subject, firstName.Trim(), lastName.Trim(), postalCode.Trim().ToUpperInvariant(), owner);
                }
                var link = Link(customer, record);
                link.Current = true;
                link.Hidden = false;
            }
        }

        // ---- customers ----

        public JsonObject CustomerJson(string subject)
        {
            lock (_gate)
            {
                if (!_customers.TryGetValue(subject, out var customer))
                {
                    return null;
                }
                var json = new JsonObject { ["Id"] = customer.Id };
                foreach (var (key, _) in UserFields)
                {
                    json[key] = customer.Fields[key];
                }
                json["DisplayFormerlyOwned"] = customer.DisplayFormerlyOwned;
                return json;
            }
        }

        /// <summary>
        /// Applies a PUT CustomerService/update body: the camelCase key wins over the PascalCase duplicate,
        /// absent keys keep their value, null resets to the default. Checks names, email, postal code and
        /// preferred phone before storing anything.
        /// </summary>
        public void UpdateCustomer(string subject, JsonObject body)
        {
            lock (_gate)
            {
                var customer = CustomerOf(subject);
                var next = new Dictionary<string, string>(customer.Fields);
                foreach (var (key, fallback) in UserFields)
                {
                    var node = Json.Find(body, key, out var found);
                    if (!found && FieldAliases.TryGetValue(key, out var alias))
                    {
                        node = Json.Find(body, alias, out found);
                    }
                    if (found)
                    {
                        next[key] = (Json.Text(node) ?? fallback).Trim();
                    }
                }
                if (next["firstName"] == "" || next["lastName"] == "")
                {
                    throw new ApiException(400, "SCI_0002", "First and last name are required.", "Le prénom et le nom sont obligatoires.");
                }
                if (next["email"] != "" && !Email.IsMatch(next["email"]))
                {
                    throw new ApiException(400, "SCI_0002", "The email address is not valid.", "L'adresse courriel n'est pas valide.");
                }
                var postal = next["postalCode"].ToUpperInvariant();
                if (postal != "" && !CanadianPostal.IsMatch(postal) && !UsZip.IsMatch(postal))
                {
                    throw new ApiException(400, "SCI_0002", "The postal or ZIP code is not valid.", "Le code postal ou ZIP n'est pas valide.");
                }
                if (!new[] { "", "H", "W", "C" }.Contains(next["preferredPhone"]))
                {
                    throw new ApiException(400, "SCI_0002", "The preferred phone must be H, W or C.", "Le téléphone préféré doit être H, W ou C.");
                }
                foreach (var pair in next)
                {
                    customer.Fields[pair.Key] = pair.Value;
                }
                var flag = Json.Find(body, "DisplayFormerlyOwned", out var hasFlag);
                if (hasFlag && bool.TryParse(Json.Text(flag), out var display))
                {
                    customer.DisplayFormerlyOwned = display;
                }
            }
        }

        // ---- ownerships ----

        /// <summary>The user's vehicles, hidden ones ("H") left out, formerly owned ones ("D") with currentVin "N".</summary>
        public JsonArray VehicleList(string subject)
        {
            lock (_gate)
            {
                var list = new JsonArray();
                if (!_customers.TryGetValue(subject, out var customer))
                {
                    return list;
                }
                foreach (var link in customer.Vehicles.Where(o => !o.Hidden))
                {
                    var v = _vehicles[link.Vin];
                    list.Add(new JsonObject
                    {
                        ["vinId"] = v.Vin,
                        ["modelYear"] = v.ModelYear.ToString(),
                        ["model"] = v.Model,
                        ["mileage"] = link.Mileage?.ToString() ?? "",
                        ["servicingDealer"] = link.ServicingDealer,
                        ["sellingDealer"] = link.SellingDealer,
                        ["roadSideCoverage"] = v.RoadSideCoverage ?? "N",
                        ["currentVin"] = link.Current ? "Y" : "N",
                        ["modelCode"] = v.ModelCode ?? "",
                        ["cylinder"] = v.Cylinder.ToString(),
                        ["turbo"] = v.Turbo ?? "N",
                    });
                }
                return list;
            }
        }

        /// <summary>"D": no longer owned (kept, shown as formerly owned); "H": still owned, hidden from the list.</summary>
        public void RemoveOwnership(string subject, string vin, string type)
        {
            lock (_gate)
            {
                var link = OwnershipOf(subject, vin);
                switch (Norm.Upper(type))
                {
                    case "D":
                        link.Current = false;
                        break;
                    case "H":
                        link.Hidden = true;
                        break;
                    default:
                        throw new ApiException(400, "SCI_0002", "The removal type must be D or H.", "Le type de retrait doit être D ou H.");
                }
            }
        }

        public void SetMileage(string subject, string vin, int mileage)
        {
            lock (_gate)
            {
                OwnershipOf(subject, vin).Mileage = mileage;
            }
        }

        /// <summary>Sets whichever of the two dealer ids is given (the other stays); each must be a known dealer.</summary>
        public void SetPreferredDealer(string subject, string vin, int? servicingId, int? salesId)
        {
            lock (_gate)
            {
                var link = OwnershipOf(subject, vin);
                foreach (var id in new[] { servicingId, salesId })
                {
                    if (id.HasValue)
                    {
                        Dealer(id.Value);
                    }
                }
                if (servicingId.HasValue)
                {
                    link.ServicingDealer = servicingId.Value.ToString();
                }
                if (salesId.HasValue)
                {
                    link.SellingDealer = salesId.Value.ToString();
                }
            }
        }

        // ---- pictures ----

        public sealed record ImageInfo(int CustomerId, string Vin, long Version, string ContentType, string LastModified);

        public ImageInfo SetImage(string subject, string vin, byte[] bytes, string contentType)
        {
            lock (_gate)
            {
                var customer = CustomerOf(subject);
                var link = OwnershipOf(subject, vin);
                link.Image = bytes;
                link.ImageType = contentType;
                link.ImageVersion = ++_imageVersion;
                link.ImageModified = DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'");
                return new ImageInfo(customer.Id, link.Vin, link.ImageVersion, link.ImageType, link.ImageModified);
            }
        }

        public ImageInfo GetImage(string subject, string vin)
        {
            lock (_gate)
            {
                var customer = CustomerOf(subject);
                var link = OwnershipOf(subject, vin);
                if (link.Image == null)
                {
                    throw new ApiException(404, "SCI_0013", "No picture has been uploaded for this vehicle.", "Aucune photo n'a été téléversée pour ce véhicule.");
                }
                return new ImageInfo(customer.Id, link.Vin, link.ImageVersion, link.ImageType, link.ImageModified);
            }
        }

        /// <summary>The bytes behind a picture address, or null when that version is not the current one.</summary>
        public (byte[] Bytes, string ContentType)? ImageFile(int customerId, string vin, long version)
        {
            lock (_gate)
            {
                var link = _customers.Values.FirstOrDefault(c => c.Id == customerId)?.Vehicles.FirstOrDefault(o => o.Vin == Norm.Vin(vin));
                if (link?.Image == null || link.ImageVersion != version)
                {
                    return null;
                }
                return (link.Image, link.ImageType);
            }
        }

        // ---- cases ----

        public string AddCase(string subject, IReadOnlyDictionary<string, string> fields, byte[] image)
        {
            lock (_gate)
            {
                var number = "CS-" + _nextCase++;
                _cases.Add(new CaseRecord { Number = number, Subject = subject, Fields = fields, Image = image, Created = DateTimeOffset.UtcNow });
                return number;
            }
        }

        public IReadOnlyList<CaseRecord> Cases
        {
            get
            {
                lock (_gate)
                {
                    return _cases.ToList();
                }
            }
        }

        // ---- reference data (read-only after load) ----

        public DealerRecord Dealer(int id)
        {
            if (!_dealers.TryGetValue(id, out var dealer))
            {
                throw new ApiException(404, "SCI_0012", "No dealer has this number.", "Aucun concessionnaire ne porte ce numéro.");
            }
            return dealer;
        }

        public IReadOnlyList<RecallRecord> Recalls(string vin)
        {
            var record = Vehicle(vin);
            return _seed.Recalls.Where(r => Norm.Vin(r.Vin) == record.Vin).ToList();
        }

        public IReadOnlyList<ManualRecord> Manuals(int modelYear, string model)
        {
            return _seed.Manuals.Where(m => m.ModelYear == modelYear && Norm.SameName(m.Model, model)).ToList();
        }

        public ManualRecord Manual(int id) => _seed.Manuals.FirstOrDefault(m => m.Id == id);

        public MaintenanceRecord Maintenance(int modelYear, string model, int cylinders, bool turbo)
        {
            var found = _seed.Maintenance.FirstOrDefault(m =>
                m.ModelYear == modelYear && Norm.SameName(m.Model, model) && m.Cylinders == cylinders && m.Turbo == turbo);
            if (found == null)
            {
                throw new ApiException(404, "SCI_0011", "No maintenance schedule is available for this vehicle.",
                    "Aucun calendrier d'entretien n'est disponible pour ce véhicule.");
            }
            return found;
        }

        public RoadsideRecord Roadside(string lang) => Localised(_seed.Roadside, lang);

        public IReadOnlyList<string> Salutations(string lang) => Localised(_seed.Salutations, lang) ?? new List<string>();

        public static T Localised<T>(Dictionary<string, T> texts, string lang)
        {
            if (texts == null || texts.Count == 0)
            {
                return default;
            }
            if (texts.TryGetValue(lang, out var text) || texts.TryGetValue("en", out text))
            {
                return text;
            }
            return texts.Values.First();
        }

        // ---- helpers (callers hold the lock) ----

        Customer CustomerOf(string subject)
        {
            if (subject == null || !_customers.TryGetValue(subject, out var customer))
            {
                throw new ApiException(404, "SCI_0007", "No customer profile exists for this account yet.", "Aucun profil client n'existe encore pour ce compte.");
            }
            return customer;
        }

        Ownership OwnershipOf(string subject, string vin)
        {
            var customer = CustomerOf(subject);
            var record = Vehicle(vin);
            var link = customer.Vehicles.FirstOrDefault(o => o.Vin == record.Vin);
            if (link == null)
            {
                throw new ApiException(404, "SCI_0008", "This vehicle is not in your list.", "Ce véhicule ne figure pas dans votre liste.");
            }
            return link;
        }

        Customer NewCustomer(string subject, string firstName, string lastName, string postalCode, OwnerRecord owner)
        {
            var customer = new Customer { Id = _nextCustomerId++, Subject = subject };
            foreach (var (key, fallback) in UserFields)
            {
                customer.Fields[key] = fallback;
            }
            customer.Fields["firstName"] = firstName;
            customer.Fields["lastName"] = lastName;
            customer.Fields["postalCode"] = postalCode;
            if (owner != null)
            {
                customer.Fields["streetAddress"] = owner.StreetAddress ?? "";
                customer.Fields["city"] = owner.City ?? "";
                customer.Fields["province"] = owner.Province ?? "";
                customer.Fields["country"] = owner.Country ?? "";
                customer.Fields["email"] = owner.Email ?? "";
                if (!string.IsNullOrEmpty(owner.Phone))
                {
                    customer.Fields["homePhone"] = owner.Phone;
                    customer.Fields["preferredPhone"] = "H";
                }
            }
            _customers[subject] = customer;
            return customer;
        }

        static Ownership Link(Customer customer, VehicleRecord record)
        {
            var link = customer.Vehicles.FirstOrDefault(o => o.Vin == record.Vin);
            if (link == null)
            {
                link = new Ownership
                {
                    Vin = record.Vin,
                    ServicingDealer = record.ServicingDealer?.ToString() ?? "",
                    SellingDealer = record.SellingDealer?.ToString() ?? "",
                };
                customer.Vehicles.Add(link);
            }
            return link;
        }

        static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>How the stand-in compares what users type with its records.</summary>
    public static class Norm
    {
        public static string Upper(string s) => (s ?? "").Trim().ToUpperInvariant();

        public static string Vin(string s) => Upper(s);

        public static string User(string s) => (s ?? "").Trim().ToLowerInvariant();

        public static bool IsVin(string s) => s.Length == 17 && s.All(char.IsAsciiLetterOrDigit);

        public static bool IsKeyCode(string s) => s.Length == 5 && s.All(char.IsAsciiLetterOrDigit);

        /// <summary>Canadian codes without spaces; US ZIP codes by their first 5 digits.</summary>
        public static string Postal(string s)
        {
            var p = Upper(s).Replace(" ", "");
            return Regex.IsMatch(p, @"^\d{5}(-?\d{4})?$") ? p.Substring(0, 5) : p;
        }

        public static bool SameName(string a, string b) => string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Reading request bodies the way Newtonsoft would: exact key first, then any case.</summary>
    public static class Json
    {
        public static JsonNode Find(JsonObject o, string key, out bool found)
        {
            if (o.TryGetPropertyValue(key, out var node))
            {
                found = true;
                return node;
            }
            foreach (var pair in o)
            {
                if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    found = true;
                    return pair.Value;
                }
            }
            found = false;
            return null;
        }

        public static string Text(JsonNode node)
        {
            if (node is JsonValue value)
            {
                return value.TryGetValue<string>(out var s) ? s : value.ToJsonString();
            }
            return node?.ToJsonString();
        }

        public static string Str(JsonObject o, string key) => Text(Find(o, key, out _));
    }
}
