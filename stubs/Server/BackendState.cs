// Stand-in for the AppPos backend: the in-memory state (seeded from seed.json) and the rules
// applied to it: accounts and access codes, keys, DES-encrypted fields, balances and
// commissions, operations that settle after a delay, history, search, notifications, recruitment.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppPos.Server;

#region data shapes (property names as the app declares them)

public class Produit
{
    public int ID_Operateur { get; set; }
    public string Libelle { get; set; }
    public double Prix_Unitaire { get; set; }
    public string Logo { get; set; }
    public bool Actif { get; set; }
    public int Multiple { get; set; }
    public int Minimum_POS { get; set; }
    public int Minimum_Stk { get; set; }
    public int Maximum_POS { get; set; }
    public int Maximum_Stk { get; set; }
}

public class ListItem { public int id { get; set; } public string Libelle { get; set; } }

public class ModePaiement
{
    public int Id { get; set; }
    public string Libelle { get; set; }
    public string Logo { get; set; }
    public int ID_Operateur { get; set; }
    public bool Depot { get; set; }
    public bool Retrait { get; set; }
}

public class ModePaiementCommission
{
    public int ID_Mode { get; set; }
    public double Frais { get; set; }
    public double Commission { get; set; }
    public int Min { get; set; }
    public int Max { get; set; }
    /// <summary>1 = fixed amount, 2 = percentage of the amount.</summary>
    public int Fixe_Ou_Pourcentage { get; set; }
}

public class Numero_Operateur { public int ID_Operateur { get; set; } public int Debut { get; set; } }

public class Abonnement_Canal
{
    public int ID_Abonnement_Canal { get; set; }
    public string Libelle { get; set; }
    public string Logo { get; set; }
    public bool Actif { get; set; }
    public int Montant { get; set; }
    public string Description { get; set; }
    public int Commission { get; set; }
}

public class GlobalData
{
    public string Version { get; set; }
    public string Description_Version { get; set; }
    public string Whatsapp { get; set; }
    public string Contact_Orange { get; set; }
    public string Contact_Mtn { get; set; }
    public string ShareUri { get; set; }
    public bool Can_Acces { get; set; }
    public string URL_API { get; set; }
    public string Devise { get; set; }
    public string Numero_Retour_Ormo { get; set; }
    public string Numero_RetourMomo { get; set; }
    public string Code_Retour_Ormo { get; set; }
    public string Code_Retour_Momo { get; set; }
    public string Commission_Retour_Ormo { get; set; }
    public string Commission_Retour_Momo { get; set; }
    public string Destinataire_Retour_Ormo { get; set; }
    public string Destinataire_Retour_Momo { get; set; }
    public string Montant_Minimal_Retour_Ormo { get; set; }
    public string Montant_Minimal_Retour_Momo { get; set; }
}

/// <summary>A commission tile (app: DataCommissionEvtetix): one per operation type, ID = type.</summary>
public class Tuile
{
    public int ID { get; set; }
    public string Libelle { get; set; }
    public string Logo { get; set; }
    public int NB_Operation { get; set; }
    public int Quantite { get; set; }
    public double Montant { get; set; }
    public double Commission { get; set; }
}

public class DataEvtetix
{
    public long Solde { get; set; }
    public long Encours { get; set; }
    public int? Total_Commission { get; set; }
    public List<Tuile> dataCommissionEvtetix { get; set; }
}

public class AbonneTv
{
    public string Numero_Abonnement { get; set; }
    public string Noms_Prenoms { get; set; }
    public string Adresse { get; set; }
    public string Ville { get; set; }
    public string Formule { get; set; }
    public string Telephone { get; set; }
    /// <summary>Seed only: days from the load date to the end of the subscription.</summary>
    public int Jours_Restants { get; set; }
    /// <summary>The agent who serves this subscriber (0 = none); renewals are listed to him.</summary>
    public int ID_Client { get; set; }
    public DateTime Date_Fin { get; set; }
}

public class Position { public double Longitude { get; set; } public double Latitude { get; set; } public DateTime Date { get; set; } }

public class Agent
{
    public int ID_Client { get; set; }
    public int ID_Zone { get; set; }
    public string Nom { get; set; }
    public long Numero_Personnel { get; set; }
    public string Code_Access { get; set; }
    public string Code_Promo { get; set; }
    /// <summary>The recruiter's Code_Promo given at registration (null = none).</summary>
    public string Code_Promo_Parrain { get; set; }
    public string Numero_Orange_Money { get; set; }
    public string Numero_Retour_Momo { get; set; }
    public string Numero_Retour_Ormo { get; set; }
    public bool Activer_Pos { get; set; }
    public bool Activer_Depot { get; set; }
    public string Publickey { get; set; }
    public string Secretkey { get; set; }
    public long Solde { get; set; }
    public int Total_Commission { get; set; }
    public bool Suspendu { get; set; }
    public string Motif_Suspension { get; set; }
    public string ID_Appareil { get; set; }
    /// <summary>Seed only: how long ago the account was created.</summary>
    public int Jours_Depuis_Creation { get; set; }
    public DateTime Create_Date { get; set; }
    public List<Position> Positions { get; set; } = new();
}

/// <summary>An operation of an agent. Types: 1 client sale, 2 payment, 3 POS sale, 4 deposit, 5 TV.</summary>
public class Operation
{
    public long ID_Element { get; set; }
    public int ID_Client { get; set; }
    public int ID_Type { get; set; }
    /// <summary>Product (types 1, 3), payment mode (2, 4) or TV package (5).</summary>
    public int ID_Operateur { get; set; }
    /// <summary>Money amount (cost for sales, amount for payment/deposit, price for TV).</summary>
    public int Montant { get; set; }
    public int Quantite { get; set; }
    public string NumeroRecharger { get; set; }
    public string Nom { get; set; }
    public int Etat { get; set; }
    public string Message { get; set; }
    public DateTime Create_Date { get; set; }
    public int? Solde_Client { get; set; }
    /// <summary>What was taken from the balance at acceptance (given back on failure).</summary>
    public long Debit { get; set; }
    public int Commission { get; set; }
    public int Frais { get; set; }
    public bool Settled { get; set; }
}

public class Notification
{
    public int ID_Client { get; set; }
    public string Titre { get; set; }
    public string Description { get; set; }
    public DateTime Create_Date { get; set; }
    /// <summary>Seed only.</summary>
    public int Heures_Passees { get; set; }
}

public class Retour { public int Statut { get; set; } public string Message { get; set; } }

public class RegleRecrutement { public int Objectif { get; set; } public int Commission_N0 { get; set; } public int Commission_N1 { get; set; } }

public class Seed
{
    public int Version_Minimale { get; set; } = 3;
    public long Dernier_ID_Element { get; set; } = 1000;
    public int Taille_Page { get; set; } = 20;
    public int Jours_Relance { get; set; } = 3;
    public Dictionary<int, double> Taux_Commission { get; set; } = new();
    public RegleRecrutement Recrutement { get; set; } = new();
    public List<string> Numeros_En_Echec { get; set; } = new();
    public List<Produit> Produit { get; set; } = new();
    public List<Numero_Operateur> Operateur_Plage_Numero { get; set; } = new();
    public List<ListItem> Localite { get; set; } = new();
    public List<ListItem> Client_Type { get; set; } = new();
    public List<ModePaiement> ModePaiement { get; set; } = new();
    public List<ModePaiementCommission> ModePaiementCommission { get; set; } = new();
    public List<Abonnement_Canal> Abonnement_Canal { get; set; } = new();
    public GlobalData GlobalData { get; set; } = new();
    public List<Tuile> Tuiles { get; set; } = new();
    public List<AbonneTv> Abonnes_TV { get; set; } = new();
    public List<Agent> Agents { get; set; } = new();
    public List<Notification> Notifications { get; set; } = new();
}

/// <summary>An error answer: status code and either {Statut, Message} or a JSON string literal.</summary>
public class ApiError : Exception
{
    public int Status { get; }
    public bool AsString { get; }
    public ApiError(int status, string message, bool asString = false) : base(message) { Status = status; AsString = asString; }
}

#endregion

/// <summary>
/// The whole backend state. Every read and change goes through one lock. Tests may read it,
/// post notifications and control how operations settle (SettleDelay, SettleSuccess,
/// FailingNumbers, Settle).
/// </summary>
public class BackendState
{
    private readonly object _sync = new();
    private readonly Seed _seed;
    private readonly List<Agent> _agents;
    private readonly List<Operation> _operations = new();
    private readonly List<Notification> _notifications;
    private readonly List<AbonneTv> _abonnes;
    private long _lastId;

    /// <summary>Delay before a new operation settles. Timeout.InfiniteTimeSpan (or any negative) = never on its own: call Settle.</summary>
    public TimeSpan SettleDelay { get; set; } = TimeSpan.FromSeconds(2);
    /// <summary>Outcome of the automatic settle (true = success, false = failure with the money given back).</summary>
    public bool SettleSuccess { get; set; } = true;
    /// <summary>Numbers (9 digits, or a TV subscriber number) whose operations always fail when settled automatically.</summary>
    public HashSet<string> FailingNumbers { get; }
    /// <summary>Login answers 503 while set.</summary>
    public bool Maintenance { get; set; }
    /// <summary>Shown by the app after login when not empty (ProfileM.Notifier / Message_Notif).</summary>
    public string LoginMessage { get; set; } = "";
    /// <summary>An app Version below this gets Update_Evtetix_Pos = true at login.</summary>
    public int VersionMinimale { get; set; }
    /// <summary>ProfileM.UPDATE_DATA_POS at login: the app reloads the global data.</summary>
    public bool UpdateDataPosAtLogin { get; set; } = true;
    /// <summary>How many status requests (GetEtatEvtetix) have been answered.</summary>
    public int EtatEvtetixCalls => _etatEvtetixCalls;
    private int _etatEvtetixCalls;
    public GlobalData GlobalData => _seed.GlobalData;
    /// <summary>The SignalR hub the settled operations and notifications are pushed through.</summary>
    public EvtetixPosHub Hub { get; }
    /// <summary>Raised (outside the lock) after an operation settled and was pushed.</summary>
    public event Action<Operation> OperationSettled;

    public BackendState(string seedPath)
    {
        _seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath)) ?? new Seed();
        var now = DateTime.Now;
        _agents = _seed.Agents;
        foreach (var a in _agents) { a.Create_Date = now.AddDays(-a.Jours_Depuis_Creation); a.Positions ??= new(); }
        _notifications = _seed.Notifications;
        foreach (var n in _notifications) n.Create_Date = now.AddHours(-n.Heures_Passees);
        _abonnes = _seed.Abonnes_TV;
        foreach (var s in _abonnes) s.Date_Fin = now.Date.AddDays(s.Jours_Restants);
        _lastId = _seed.Dernier_ID_Element;
        FailingNumbers = new HashSet<string>(_seed.Numeros_En_Echec ?? new());
        VersionMinimale = _seed.Version_Minimale;
        Hub = new EvtetixPosHub();
    }

    #region read access for tests

    public List<Agent> Agents { get { lock (_sync) return _agents.ToList(); } }
    public List<Operation> Operations { get { lock (_sync) return _operations.ToList(); } }
    public List<Notification> Notifications { get { lock (_sync) return _notifications.ToList(); } }
    public List<AbonneTv> AbonnesTv { get { lock (_sync) return _abonnes.ToList(); } }
    public Agent AgentByPhone(long numero) { lock (_sync) return _agents.FirstOrDefault(a => a.Numero_Personnel == numero); }
    public Agent AgentById(int id) { lock (_sync) return _agents.FirstOrDefault(a => a.ID_Client == id); }
    public Operation OperationById(long id) { lock (_sync) return _operations.FirstOrDefault(o => o.ID_Element == id); }

    #endregion

    #region helpers

    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");
    private static string N(long v) => v.ToString("#,0", Fr).Replace('\u202f', ' ').Replace('\u00a0', ' ');
    private string Devise => _seed.GlobalData?.Devise ?? "GNF";

    private static string RandomString(string alphabet, int length)
    {
        var sb = new StringBuilder(length);
        for (int i = 0; i < length; i++) sb.Append(alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)]);
        return sb.ToString();
    }

    /// <summary>Digits only (spaces and a leading '+' removed); null when something else is left.</summary>
    private static string Digits(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        s = s.Replace(" ", "").Trim();
        return s.Length > 0 && s.All(char.IsDigit) ? s : null;
    }

    private int? OperatorOf(string number)
    {
        if (number == null || number.Length != 9 || !int.TryParse(number.Substring(0, 3), out var prefix)) return null;
        var p = _seed.Operateur_Plage_Numero.FirstOrDefault(c => c.Debut == prefix);
        return p?.ID_Operateur;
    }

    /// <summary>Base64(DES-CBC-PKCS7(UTF-8)) with key = UTF-8 Publickey and IV = UTF-8 Secretkey.</summary>
    public static string Encrypt(string clear, string publickey, string secretkey)
    {
        using var des = DES.Create();
        using var enc = des.CreateEncryptor(Encoding.UTF8.GetBytes(publickey), Encoding.UTF8.GetBytes(secretkey));
        var input = Encoding.UTF8.GetBytes(clear);
        return Convert.ToBase64String(enc.TransformFinalBlock(input, 0, input.Length));
    }

    public static string Decrypt(string cipher, string publickey, string secretkey)
    {
        using var des = DES.Create();
        using var dec = des.CreateDecryptor(Encoding.UTF8.GetBytes(publickey), Encoding.UTF8.GetBytes(secretkey));
        var input = Convert.FromBase64String(cipher);
        return Encoding.UTF8.GetString(dec.TransformFinalBlock(input, 0, input.Length));
    }

    private static string Dec(Agent a, string cipher, string field)
    {
        if (string.IsNullOrEmpty(cipher)) throw new ApiError(400, $"Le champ {field} est obligatoire.");
        try { return Decrypt(cipher, a.Publickey, a.Secretkey); }
        catch (Exception) { throw new ApiError(400, $"Le champ {field} est illisible."); }
    }

    private static int Amount(string text, string field)
    {
        if (!decimal.TryParse((text ?? "").Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) || d <= 0 || d != decimal.Truncate(d) || d > int.MaxValue)
            throw new ApiError(400, $"Le {field} saisi est incorrect.");
        return (int)d;
    }

    private static int Fee(double value, int fixeOuPourcentage, int amount) =>
        (int)Math.Round(fixeOuPourcentage == 2 ? amount * value / 100.0 : value, MidpointRounding.AwayFromZero);

    public static int SuccessState(int type) => type is 2 or 4 ? 3 : 1;
    public static int FailureState(int type) => type switch { 2 or 4 => 4, 5 => 2, _ => 3 };
    private static bool Counts(Operation o) => o.ID_Type == 2 ? o.Etat == 3 : o.Etat != FailureState(o.ID_Type);

    #endregion

    #region accounts

    /// <summary>The agent whose keys are in "Authorization: Authorization Basic base64(latin1(pk:sk))"; null if unknown or suspended.</summary>
    public Agent Authenticate(string header)
    {
        if (string.IsNullOrWhiteSpace(header)) return null;
        var token = header.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Last();
        string pair;
        try { pair = Encoding.Latin1.GetString(Convert.FromBase64String(token)); } catch { return null; }
        int i = pair.IndexOf(':');
        if (i < 0) return null;
        string pk = pair[..i], sk = pair[(i + 1)..];
        lock (_sync) return _agents.FirstOrDefault(a => !a.Suspendu && a.Publickey == pk && a.Secretkey == sk);
    }

    public DataEvtetix DataOf(Agent a)
    {
        lock (_sync)
        {
            var ops = _operations.Where(o => o.ID_Client == a.ID_Client).ToList();
            var tiles = _seed.Tuiles.Select(t =>
            {
                var mine = ops.Where(o => o.ID_Type == t.ID && Counts(o)).ToList();
                return new Tuile
                {
                    ID = t.ID, Libelle = t.Libelle, Logo = t.Logo, NB_Operation = mine.Count,
                    Quantite = mine.Sum(o => o.Quantite), Montant = mine.Sum(o => (double)o.Montant), Commission = mine.Sum(o => (double)o.Commission)
                };
            }).ToList();
            return new DataEvtetix
            {
                Solde = a.Solde,
                Encours = ops.Where(o => !o.Settled).Sum(o => (long)o.Montant),
                Total_Commission = a.Total_Commission,
                dataCommissionEvtetix = tiles
            };
        }
    }

    private object UserDataOf(Agent a) => new
    {
        a.ID_Client, a.ID_Zone, a.Nom, a.Numero_Personnel, a.Code_Access,
        Encours = (int)DataOf(a).Encours,
        a.Code_Promo, a.Numero_Orange_Money, a.Numero_Retour_Momo, a.Numero_Retour_Ormo,
        a.Activer_Pos, a.Activer_Depot, a.Secretkey, a.Publickey
    };

    public object Login(JObject body)
    {
        if (Maintenance) throw new ApiError(503, "Service momentanément indisponible.", true);
        var numero = Digits((string)body["Numero_Tel"]);
        var code = ((string)body["Code_Access"] ?? "").Trim();
        int version = (int?)body["Version"] ?? 0;
        lock (_sync)
        {
            var a = numero == null ? null : _agents.FirstOrDefault(x => x.Numero_Personnel.ToString() == numero.TrimStart('0'));
            if (a == null) throw new ApiError(404, "Ce compte n'existe pas.", true);
            if (a.Suspendu) throw new ApiError(400, "Votre compte est suspendu. Merci de contacter le service client.", true);
            if (!string.Equals(a.Code_Access, code, StringComparison.OrdinalIgnoreCase)) throw new ApiError(400, "Numéro de téléphone ou code d'accès incorrect.", true);
            var appareil = (string)body["ID_Appareil"];
            if (!string.IsNullOrEmpty(appareil)) a.ID_Appareil = appareil;
            var now = DateTime.Now;
            var renouveler = _abonnes.Where(s => s.ID_Client == a.ID_Client && (s.Date_Fin - now.Date).TotalDays <= 10)
                .OrderBy(s => s.Date_Fin)
                .Select(s => new
                {
                    s.Formule, s.Numero_Abonnement, s.Noms_Prenoms, s.Telephone, Date_FIn = s.Date_Fin.ToString("dd/MM/yyyy"),
                    s.Adresse, s.Ville, NB_Jrs = (int?)(int)Math.Round((s.Date_Fin - now.Date).TotalDays),
                    Logo = PackageOf(s)?.Logo ?? "canal_plus"
                }).ToList();
            return new
            {
                Notification = _notifications.Any(n => n.ID_Client == a.ID_Client),
                UPDATE_DATA_POS = UpdateDataPosAtLogin,
                UPDATE_DATA_LOCATION = a.Positions.Count == 0,
                Update_Evtetix_Pos = version < VersionMinimale,
                Notifier = !string.IsNullOrEmpty(LoginMessage),
                Message_Notif = LoginMessage ?? "",
                Produit = _seed.Produit,
                LAbonnement_A_Renouveller = renouveler,
                LCLient_Relance = RelanceOf(a),
                userData = UserDataOf(a),
                dataEvtetix = DataOf(a)
            };
        }
    }

    public object GlobalDataAnswer() => new
    {
        _seed.Produit, _seed.Localite, _seed.Client_Type, _seed.ModePaiement, _seed.ModePaiementCommission,
        _seed.Operateur_Plage_Numero, _seed.Abonnement_Canal, GlobalData = _seed.GlobalData
    };

    /// <summary>Registration: answers the new access code. Throws 400 for a taken or unknown number, an unknown zone or promo code.</summary>
    public Retour Register(JObject body)
    {
        var nom = ((string)body["Nom_Prenom"] ?? "").Trim();
        var numero = Digits((string)body["Numero_Personnel"]);
        int zone = (int?)body["ID_Zone"] ?? 0;
        var promo = ((string)body["Code_Promo"] ?? "").Trim();
        lock (_sync)
        {
            if (nom.Length == 0) throw new ApiError(400, "Le nom est obligatoire.");
            if (numero == null || numero.Length != 9 || OperatorOf(numero) == null) throw new ApiError(400, "Le numéro personnel doit être un numéro de 9 chiffres reconnu.");
            if (_agents.Any(a => a.Numero_Personnel == long.Parse(numero))) throw new ApiError(400, "Ce numéro est déjà enregistré.");
            if (!_seed.Localite.Any(l => l.id == zone)) throw new ApiError(400, "Zone inconnue.");
            Agent parrain = null;
            if (promo.Length > 0)
            {
                parrain = _agents.FirstOrDefault(a => string.Equals(a.Code_Promo, promo, StringComparison.OrdinalIgnoreCase));
                if (parrain == null) throw new ApiError(400, "Code promo inconnu.");
            }
            const string alnum = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
            string code = RandomNumberGenerator.GetInt32(1000, 10000).ToString(CultureInfo.InvariantCulture);
            string promoCode;
            do promoCode = "EVT" + RandomString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 4);
            while (_agents.Any(a => string.Equals(a.Code_Promo, promoCode, StringComparison.OrdinalIgnoreCase)));
            var agent = new Agent
            {
                ID_Client = _agents.Count == 0 ? 1 : _agents.Max(a => a.ID_Client) + 1,
                ID_Zone = zone, Nom = nom.ToUpperInvariant(), Numero_Personnel = long.Parse(numero),
                Code_Access = code, Code_Promo = promoCode, Code_Promo_Parrain = parrain?.Code_Promo,
                Numero_Orange_Money = Digits((string)body["Numero_Orange_Money"]),
                Numero_Retour_Momo = Digits((string)body["Numero_Retour_Momo"]),
                Numero_Retour_Ormo = Digits((string)body["Numero_Retour_Ormo"]),
                Activer_Pos = true, Activer_Depot = true,
                Publickey = RandomString(alnum, 8), Secretkey = RandomString(alnum, 8),
                ID_Appareil = (string)body["ID_Appareil"], Create_Date = DateTime.Now
            };
            var geo = ((string)body["GeoPosition"] ?? "").Split(';');
            if (geo.Length == 2 && double.TryParse(geo[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(geo[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon) && (lat != 0 || lon != 0))
                agent.Positions.Add(new Position { Latitude = lat, Longitude = lon, Date = DateTime.Now });
            _agents.Add(agent);
            return new Retour { Statut = 1, Message = code };
        }
    }

    private static void CheckSelf(Agent a, JObject body, string idField = "ID_Client")
    {
        var id = (int?)body[idField] ?? 0;
        if (id != 0 && id != a.ID_Client) throw new ApiError(401, "Accès interdit.");
    }

    /// <summary>Rejections answer 401 {Message}: the status the app reads a message from on this route.</summary>
    public void ModifierInfos(Agent a, JObject body)
    {
        CheckSelf(a, body);
        lock (_sync)
        {
            var nom = ((string)body["Nom_Prenom"] ?? "").Trim();
            var numero = Digits(body["Numero_Personnel"]?.ToString());
            if (numero == "0") numero = null;
            if (numero != null && (numero.Length != 9 || OperatorOf(numero) == null)) throw new ApiError(401, "Le numéro personnel doit être un numéro de 9 chiffres reconnu.");
            if (numero != null && _agents.Any(x => x != a && x.Numero_Personnel == long.Parse(numero))) throw new ApiError(401, "Ce numéro est déjà utilisé par un autre compte.");
            int zone = (int?)body["ID_Zone"] ?? 0;
            if (zone != 0 && !_seed.Localite.Any(l => l.id == zone)) throw new ApiError(401, "Zone inconnue.");
            if (nom.Length > 0) a.Nom = nom.ToUpperInvariant();
            if (numero != null) a.Numero_Personnel = long.Parse(numero);
            if (zone != 0) a.ID_Zone = zone;
            a.Numero_Orange_Money = Digits((string)body["Numero_Orange_Money"]);
            a.Numero_Retour_Momo = Digits((string)body["Numero_Retour_Momo"]);
            a.Numero_Retour_Ormo = Digits((string)body["Numero_Retour_Ormo"]);
        }
    }

    public void ChangeCode(Agent a, JObject body)
    {
        CheckSelf(a, body);
        var ancien = ((string)body["Ancien_Code_Access"] ?? "").Trim();
        var nouveau = ((string)body["Nouveau_Code_Access"] ?? "").Trim();
        var confirmation = ((string)body["Confirmation_Nouveau_Code_Access"] ?? "").Trim();
        lock (_sync)
        {
            if (!string.Equals(a.Code_Access, ancien, StringComparison.OrdinalIgnoreCase)) throw new ApiError(400, "L'ancien code d'accès est incorrect.", true);
            if (nouveau.Length < 4) throw new ApiError(400, "Le nouveau code d'accès doit avoir au moins 4 caractères.", true);
            if (nouveau != confirmation) throw new ApiError(400, "Le code d'accès et la confirmation sont différents.", true);
            a.Code_Access = nouveau;
        }
    }

    public void Suspendre(Agent a, JObject body)
    {
        CheckSelf(a, body);
        lock (_sync) { a.Suspendu = true; a.Motif_Suspension = (string)body["Motif"]; }
    }

    public void SupprimerLocalisation(Agent a, JObject body)
    {
        CheckSelf(a, body);
        lock (_sync) a.Positions.Clear();
    }

    public void AjouterPosition(Agent a, JObject body)
    {
        CheckSelf(a, body, "idclient");
        lock (_sync)
            a.Positions.Add(new Position { Longitude = (double?)body["longitude"] ?? 0, Latitude = (double?)body["latitude"] ?? 0, Date = DateTime.Now });
    }

    #endregion

    #region operations

    private Operation NewOperation(Agent a, int type, int operateur, int montant, int quantite, string numero, string nom, long debit, int commission, int frais, string message)
    {
        var op = new Operation
        {
            ID_Element = ++_lastId, ID_Client = a.ID_Client, ID_Type = type, ID_Operateur = operateur,
            Montant = montant, Quantite = quantite, NumeroRecharger = numero, Nom = nom ?? "",
            Etat = 0, Message = message, Create_Date = DateTime.Now, Debit = debit, Commission = commission, Frais = frais
        };
        a.Solde -= debit;
        if (type != 2) a.Total_Commission += commission; // a payment earns its commission when it succeeds
        op.Solde_Client = (int)Math.Clamp(a.Solde, int.MinValue, int.MaxValue);
        _operations.Add(op);
        ScheduleSettle(op);
        return op;
    }

    private void ScheduleSettle(Operation op)
    {
        var delay = SettleDelay;
        if (delay < TimeSpan.Zero) return;
        var success = SettleSuccess && !FailingNumbers.Contains(op.NumeroRecharger ?? "");
        _ = Task.Run(async () => { await Task.Delay(delay); Settle(op.ID_Element, success); });
    }

    private object ItemReply(Agent a, Operation op) => new
    {
        Statut = op.Etat, op.Message, ID_Element = (double)op.ID_Element, ID_Recu = (double)op.ID_Element, op.ID_Type, dataEvtetix = DataOf(a)
    };

    private Produit ProductFor(string numero)
    {
        var id = OperatorOf(numero) ?? throw new ApiError(400, "Le numéro n'est pas reconnu.");
        var p = _seed.Produit.FirstOrDefault(x => x.ID_Operateur == id) ?? throw new ApiError(400, "Le numéro n'est pas reconnu.");
        if (!p.Actif) throw new ApiError(400, $"Désolé, le produit {p.Libelle} n'est pas livré pour le moment.");
        return p;
    }

    private int Rate(int type, int montant) =>
        (int)Math.Round(montant * (_seed.Taux_Commission.TryGetValue(type, out var t) ? t : 0) / 100.0, MidpointRounding.AwayFromZero);

    /// <summary>Sale to a client (type 1, "Stk": Montant = amount) or at a point of sale (type 3, "Pos": Montant = quantity).</summary>
    public object Achat(Agent a, JObject body, int type)
    {
        CheckSelf(a, body);
        lock (_sync)
        {
            if (!string.Equals(Dec(a, (string)body["Code_Acces"], "Code_Acces"), a.Code_Access, StringComparison.OrdinalIgnoreCase))
                throw new ApiError(401, "Code d'accès incorrect.");
            if (type == 3 && !a.Activer_Pos) throw new ApiError(400, "La vente PDV n'est pas activée sur votre compte.");
            var numero = Digits(Dec(a, (string)body["NumeroRecharger"], "NumeroRecharger"));
            if (numero == null || numero.Length != 9) throw new ApiError(400, "Le format du numéro est incorrect.");
            var p = ProductFor(numero);
            int q = Amount(Dec(a, (string)body["Montant"], "Montant"), type == 3 ? "quantité" : "montant");
            int min = type == 3 ? p.Minimum_POS : p.Minimum_Stk, max = type == 3 ? p.Maximum_POS : p.Maximum_Stk;
            if (q < min) throw new ApiError(400, $"Vous ne pouvez acheter moins de {N(min)}.");
            if (max > 0 && q > max) throw new ApiError(400, $"Vous ne pouvez acheter plus de {N(max)}.");
            if (type == 1 && p.Multiple > 0 && q % p.Multiple != 0) throw new ApiError(400, $"Le montant doit être un multiple de {N(p.Multiple)}.");
            int cost = (int)Math.Round(q * p.Prix_Unitaire, MidpointRounding.AwayFromZero);
            if (cost > a.Solde) throw new ApiError(400, $"Solde insuffisant. Votre solde est de {N(a.Solde)} {Devise}.");
            var what = type == 3 ? $"{N(q)} UV {p.Libelle}" : $"{N(q)} {Devise} {p.Libelle}";
            var op = NewOperation(a, type, p.ID_Operateur, cost, q, numero, (string)body["Nom"], cost, Rate(type, cost), 0,
                $"Vente de {what} au {numero} en cours de traitement.");
            return ItemReply(a, op);
        }
    }

    private ModePaiementCommission Band(int mode, int montant) =>
        _seed.ModePaiementCommission.FirstOrDefault(c => c.ID_Mode == mode && montant >= c.Min && montant <= c.Max)
        ?? throw new ApiError(400, "Montant hors des limites de ce mode de paiement.");

    /// <summary>Deposit (type 4, debited now) or payment (type 2, credited when it succeeds).</summary>
    public object DepotOuRetrait(Agent a, JObject body, bool depot)
    {
        CheckSelf(a, body);
        lock (_sync)
        {
            int modeId = (int?)body["ID_Mode"] ?? 0;
            var mode = _seed.ModePaiement.FirstOrDefault(m => m.Id == modeId && (depot ? m.Depot : m.Retrait))
                ?? throw new ApiError(400, "Mode de paiement non disponible.");
            if (depot && !a.Activer_Depot) throw new ApiError(400, "Le dépôt n'est pas activé sur votre compte.");
            var numero = Digits(Dec(a, (string)body["Numero"], "Numero"));
            if (numero == null || numero.Length != 9) throw new ApiError(400, "Le format du numéro est incorrect.");
            if (OperatorOf(numero) != mode.ID_Operateur) throw new ApiError(400, $"Le numéro ne correspond pas au mode {mode.Libelle}.");
            int montant = Amount(Dec(a, (string)body["Montant"], "Montant"), "montant");
            var band = Band(mode.Id, montant);
            int frais = Fee(band.Frais, band.Fixe_Ou_Pourcentage, montant), commission = Fee(band.Commission, band.Fixe_Ou_Pourcentage, montant);
            if (depot)
            {
                if (montant + frais > a.Solde) throw new ApiError(400, $"Solde insuffisant. Votre solde est de {N(a.Solde)} {Devise}.");
                var op = NewOperation(a, 4, mode.Id, montant, montant, numero, "", montant + frais, commission, frais,
                    $"Dépôt de {N(montant)} {Devise} sur {mode.Libelle} {numero} en cours de traitement.");
                return ItemReply(a, op);
            }
            var pay = NewOperation(a, 2, mode.Id, montant, montant, numero, "", 0, commission, frais,
                $"Paiement de {N(montant)} {Devise} depuis {mode.Libelle} {numero} en attente de validation.");
            return ItemReply(a, pay);
        }
    }

    private Abonnement_Canal PackageOf(AbonneTv s) =>
        _seed.Abonnement_Canal.FirstOrDefault(p => string.Equals(p.Libelle.Replace(" ", ""), (s.Formule ?? "").Replace(" ", ""), StringComparison.OrdinalIgnoreCase));

    private static bool IsEasyTv(AbonneTv s) => (s.Formule ?? "").Trim().Equals("easytv", StringComparison.OrdinalIgnoreCase);

    public AbonneTv Abonne(string numero)
    {
        numero = (numero ?? "").Replace(" ", "");
        lock (_sync) return _abonnes.FirstOrDefault(s => s.Numero_Abonnement == numero);
    }

    public object InformationTv(JObject body)
    {
        var s = Abonne((string)body["Numero_Abonnement"]) ?? throw new ApiError(400, "Numéro d'abonné inconnu.");
        lock (_sync)
            return new { s.Noms_Prenoms, s.Adresse, s.Ville, s.Formule, Date_Fin_Abonnement = s.Date_Fin.ToString("dd/MM/yyyy") };
    }

    public object AbonnementTv(Agent a, JObject body)
    {
        CheckSelf(a, body);
        lock (_sync)
        {
            if (!string.Equals(((string)body["Code_Access"] ?? "").Trim(), a.Code_Access, StringComparison.OrdinalIgnoreCase))
                throw new ApiError(401, "Code d'accès incorrect.");
            int id = (int?)body["ID_Abonnement_Canal"] ?? 0;
            var pack = _seed.Abonnement_Canal.FirstOrDefault(p => p.ID_Abonnement_Canal == id && p.Actif) ?? throw new ApiError(400, "Formule d'abonnement inconnue.");
            var numero = ((string)body["Numero_Abonnement"] ?? "").Replace(" ", "");
            if (numero.Length != 14) throw new ApiError(400, "Le numéro d'abonné doit avoir 14 caractères.");
            var s = _abonnes.FirstOrDefault(x => x.Numero_Abonnement == numero) ?? throw new ApiError(400, "Numéro d'abonné inconnu.");
            if (IsEasyTv(s) != (pack.ID_Abonnement_Canal == 5)) throw new ApiError(400, IsEasyTv(s) ? "Ce décodeur EASY TV demande la formule EASY TV." : "Ce décodeur CANAL + demande une formule CANAL +.");
            if (pack.Montant > a.Solde) throw new ApiError(400, $"Solde insuffisant. Votre solde est de {N(a.Solde)} {Devise}.");
            var tel = Digits((string)body["Telephone"]);
            if (tel != null) s.Telephone = tel;
            var op = NewOperation(a, 5, pack.ID_Abonnement_Canal, pack.Montant, 1, numero, (string)body["Nom"] ?? s.Noms_Prenoms, pack.Montant, pack.Commission, 0,
                $"Réabonnement {pack.Libelle} du {numero} en cours de traitement.");
            return ItemReply(a, op);
        }
    }

    /// <summary>Moves an amount from the agent's commission to his balance at once.</summary>
    public object RecupererCommission(Agent a, JObject body)
    {
        CheckSelf(a, body);
        lock (_sync)
        {
            int montant = Amount(Dec(a, (string)body["Montant"], "Montant"), "montant");
            if (montant > a.Total_Commission) throw new ApiError(400, $"Le montant dépasse votre commission ({N(a.Total_Commission)} {Devise}).");
            a.Total_Commission -= montant;
            a.Solde += montant;
            return new { ListElement = new List<object>(), dataEvtetix = DataOf(a) };
        }
    }

    /// <summary>
    /// Settles a pending operation: success (payments are credited now) or failure (what was
    /// debited and the commission are given back). Pushes MiseAJourDonnee to the agent.
    /// Returns false if the operation is unknown or already settled.
    /// </summary>
    public bool Settle(long idElement, bool success)
    {
        Operation op;
        object push;
        lock (_sync)
        {
            op = _operations.FirstOrDefault(o => o.ID_Element == idElement);
            if (op == null || op.Settled) return false;
            var a = _agents.First(x => x.ID_Client == op.ID_Client);
            op.Settled = true;
            op.Etat = success ? SuccessState(op.ID_Type) : FailureState(op.ID_Type);
            var produit = _seed.Produit.FirstOrDefault(x => x.ID_Operateur == op.ID_Operateur)?.Libelle;
            string what = op.ID_Type switch
            {
                3 => $"La vente de {N(op.Quantite)} UV {produit} au {op.NumeroRecharger}",
                1 => $"La vente de {N(op.Quantite)} {Devise} {produit} au {op.NumeroRecharger}",
                2 => $"Le paiement de {N(op.Montant)} {Devise} depuis le {op.NumeroRecharger}",
                4 => $"Le dépôt de {N(op.Montant)} {Devise} sur le {op.NumeroRecharger}",
                _ => $"Le réabonnement du {op.NumeroRecharger}"
            };
            if (success)
            {
                if (op.ID_Type == 2) { a.Solde += op.Montant - op.Frais; a.Total_Commission += op.Commission; }
                if (op.ID_Type == 5)
                {
                    var s = _abonnes.FirstOrDefault(x => x.Numero_Abonnement == op.NumeroRecharger);
                    var pack = _seed.Abonnement_Canal.FirstOrDefault(p => p.ID_Abonnement_Canal == op.ID_Operateur);
                    if (s != null)
                    {
                        s.Date_Fin = (s.Date_Fin > DateTime.Now.Date ? s.Date_Fin : DateTime.Now.Date).AddMonths(1);
                        if (!IsEasyTv(s) && pack != null) s.Formule = pack.Libelle;
                        if (s.ID_Client == 0) s.ID_Client = a.ID_Client;
                    }
                }
                op.Message = $"{what} a réussi. Nouveau solde : {N(a.Solde)} {Devise}.";
            }
            else
            {
                a.Solde += op.Debit;
                if (op.ID_Type != 2) a.Total_Commission -= op.Commission;
                op.Message = op.ID_Type == 2
                    ? $"{what} a échoué."
                    : $"{what} a échoué. {N(op.Debit)} {Devise} ont été recrédités sur votre solde.";
            }
            op.Solde_Client = (int)Math.Clamp(a.Solde, int.MinValue, int.MaxValue);
            var data = DataOf(a);
            push = new
            {
                T = op.ID_Type, I = (double)op.ID_Element, E = op.Etat, S = a.Solde, TC = a.Total_Commission,
                M = op.Message, DM = !success, DCS = data.dataCommissionEvtetix
            };
        }
        Hub.SendMiseAJourDonnee(op.ID_Client, push);
        OperationSettled?.Invoke(op);
        return true;
    }

    public object EtatEvtetix(Agent a, JObject body)
    {
        Interlocked.Increment(ref _etatEvtetixCalls);
        CheckSelf(a, body);
        var wanted = (body["Element"] as JArray ?? new JArray())
            .Select(e => (Type: (int?)e["ID_Type"] ?? 0, Id: (long)((double?)e["ID_Element"] ?? 0))).ToList();
        lock (_sync)
        {
            var list = wanted
                .Select(w => _operations.FirstOrDefault(o => o.ID_Client == a.ID_Client && o.ID_Element == w.Id && o.ID_Type == w.Type))
                .Where(o => o != null)
                .Select(o => new { o.ID_Element, o.ID_Type, Statut = o.Etat, o.Message, ID_Recu = (double)o.ID_Element })
                .ToList();
            return new { ListElement = list, dataEvtetix = DataOf(a) };
        }
    }

    private static object HistoryItem(Operation o) => new
    {
        ID_Element = (double)o.ID_Element, o.ID_Client, o.ID_Operateur, o.ID_Type, o.Montant, o.Quantite, o.NumeroRecharger,
        NUM_DOC = o.Message, o.Message, o.Nom, o.Etat, o.Create_Date, o.Solde_Client
    };

    /// <summary>One page of history: ID_Element below the cursor (0 = from the newest), newest first; ID_Type 0 = all.</summary>
    public List<object> Historique(Agent a, JObject body)
    {
        CheckSelf(a, body);
        long cursor = (long)((double?)body["ID_Dernier_Element"] ?? 0);
        int type = (int?)body["ID_Type"] ?? 0;
        lock (_sync)
            return _operations.Where(o => o.ID_Client == a.ID_Client && (type == 0 || o.ID_Type == type) && (cursor <= 0 || o.ID_Element < cursor))
                .OrderByDescending(o => o.ID_Element).Take(Math.Max(1, _seed.Taille_Page)).Select(HistoryItem).ToList();
    }

    private static readonly string[] NumberFields = { "Numero", "Numero_Rechercher", "NumeroRecharger", "Numero_Recherche", "Telephone", "Numero_Telephone", "Montant" };

    /// <summary>Sales (types 1 and 3) to a number. The number may be in any of NumberFields, clear or encrypted.</summary>
    public List<object> VentesParNumero(Agent a, JObject body)
    {
        CheckSelf(a, body);
        string numero = null;
        foreach (var f in NumberFields)
        {
            var v = (string)body[f];
            if (string.IsNullOrWhiteSpace(v)) continue;
            var d = Digits(v);
            if (d == null) { try { d = Digits(Decrypt(v, a.Publickey, a.Secretkey)); } catch { } }
            if (d != null) { numero = d; break; }
        }
        if (numero == null) throw new ApiError(400, "Vous devez indiquer le numéro à rechercher.");
        lock (_sync)
            return _operations.Where(o => o.ID_Client == a.ID_Client && (o.ID_Type == 1 || o.ID_Type == 3) && o.NumeroRecharger == numero)
                .OrderByDescending(o => o.ID_Element).Take(100).Select(HistoryItem).ToList();
    }

    #endregion

    #region notifications and recruitment

    public List<object> NotificationsOf(Agent a)
    {
        lock (_sync)
            return _notifications.Where(n => n.ID_Client == a.ID_Client).OrderByDescending(n => n.Create_Date)
                .Select(n => (object)new { n.Titre, n.Description, Create_Date = n.Create_Date.ToString("dd/MM/yyyy HH:mm") }).ToList();
    }

    /// <summary>Stores a notification for an agent (0 = every agent) and pushes NotifierClient to him. Returns how many agents got it.</summary>
    public int PostNotification(int idClient, string titre, string description)
    {
        List<int> targets;
        lock (_sync)
        {
            targets = _agents.Where(a => idClient == 0 || a.ID_Client == idClient).Select(a => a.ID_Client).ToList();
            foreach (var id in targets)
                _notifications.Add(new Notification { ID_Client = id, Titre = titre ?? "", Description = description ?? "", Create_Date = DateTime.Now });
        }
        var text = string.IsNullOrEmpty(titre) ? description : string.IsNullOrEmpty(description) ? titre : $"{titre} : {description}";
        foreach (var id in targets) Hub.SendNotifierClient(id, text);
        return targets.Count;
    }

    private long TotalAchat(Agent x) => _operations.Where(o => o.ID_Client == x.ID_Client && (o.ID_Type == 1 || o.ID_Type == 3) && o.Etat == 1).Sum(o => (long)o.Montant);
    private DateTime? DerniereVente(Agent x) => _operations.Where(o => o.ID_Client == x.ID_Client && (o.ID_Type == 1 || o.ID_Type == 3) && o.Etat == 1)
        .Select(o => (DateTime?)o.Create_Date).Max();
    private List<Agent> Recrues(Agent a) => _agents.Where(x => x != a && a.Code_Promo != null && string.Equals(x.Code_Promo_Parrain, a.Code_Promo, StringComparison.OrdinalIgnoreCase)).ToList();
    private bool Valide(Agent x) => TotalAchat(x) >= _seed.Recrutement.Objectif;
    private string ZoneOf(Agent x) => _seed.Localite.FirstOrDefault(l => l.id == x.ID_Zone)?.Libelle ?? "";
    private int JoursSansVente(Agent x) => (int)(DateTime.Now - (DerniereVente(x) ?? x.Create_Date)).TotalDays;

    /// <summary>Recruits (N0) who never sold or sold nothing for Jours_Relance days.</summary>
    private List<object> RelanceOf(Agent a) => Recrues(a)
        .Where(x => DerniereVente(x) == null || JoursSansVente(x) >= _seed.Jours_Relance)
        .Select(x => (object)new { Nom_Prenom = x.Nom, Zone = ZoneOf(x), Num_Tel_1 = (long?)x.Numero_Personnel, x.Create_Date, Date_Derniere_Vente = DerniereVente(x), NB = (int?)JoursSansVente(x) })
        .ToList();

    public object Recrutement(Agent a)
    {
        lock (_sync)
        {
            var r = _seed.Recrutement;
            var n0 = Recrues(a);
            var n1 = n0.SelectMany(Recrues).Distinct().ToList();
            var items = n0.OrderByDescending(x => x.Create_Date).Select(x =>
            {
                var sub = Recrues(x);
                long total = TotalAchat(x);
                bool ok = Valide(x);
                int subOk = sub.Count(Valide);
                return new
                {
                    x.ID_Client, Nom = x.Nom, Telephone = x.Numero_Personnel, Adresse = ZoneOf(x), Zone = ZoneOf(x), x.Create_Date,
                    NB_Jrs_Sans_Travailler = JoursSansVente(x), Total_Achat = total,
                    Commission_N0 = ok ? r.Commission_N0 : 0, NB_Client_N1 = sub.Count, NB_Client_N1_Valide = subOk,
                    Commission_N1 = subOk * r.Commission_N1,
                    Attenite_Ojectif = r.Objectif <= 0 ? 1.0 : Math.Min(1.0, total / (double)r.Objectif),
                    Valider = ok ? 1 : 0
                };
            }).ToList();
            return new
            {
                Recrutement_Total = new
                {
                    NB_N0 = n0.Count, NB_Valide_N0 = n0.Count(Valide), Commission_N0 = r.Commission_N0,
                    NB_N1 = n1.Count, NB_N1_VALIDE = n1.Count(Valide), Commission_N1 = r.Commission_N1
                },
                ListePromoItem = items
            };
        }
    }

    #endregion
}
