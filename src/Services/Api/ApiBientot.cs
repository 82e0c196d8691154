using System.Reflection;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Le chef d'orchestre renvoie ça pour tout domaine pas encore prêt à côté.
/// On le rend HONNÊTEMENT à qui l'appelle — jamais rien de faux, jamais un
/// 404 cryptique.
/// </summary>
public class ApiBientot : DispatchProxy {
    public const string Code = "bientot";

    public static IApiBriberix Pour(string domaine) {
        // The cast reaches the proxy instance to store its domain.
        var api = Create<IApiBriberix, ApiBientot>();
        ((ApiBientot)api)._domaine = domaine;
        return api;
    }

    /// <summary>
    /// Status 0 means no HTTP status, so NonConnecte stays false.
    /// </summary>
    public static ApiErreur Erreur(string domaine)
        => new(0, Code, T.F("Bientôt dans l'application : {0}. Le serveur n'a pas encore cette partie.", T.X(DomainesApi.Nom(domaine))));

    string _domaine = "";

    protected override object? Invoke(MethodInfo? methode, object?[]? arguments) {
        var rate = Erreur(_domaine);
        var retour = methode?.ReturnType;
        // Async members return a faulted task instead of throwing, so the error surfaces at the
        // await.
        if (retour == typeof(Task))
            return Task.FromException(rate);
        // Task<T> needs FromException<T> built at run time, as T comes from the called method.
        if (retour is not null && retour.IsGenericType && retour.GetGenericTypeDefinition() == typeof(Task<>)) {
            var type = retour.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromException), 1, [typeof(Exception)])!
                .MakeGenericMethod(type).Invoke(null, [rate]);
        }
        // Synchronous members, and a null method, throw directly.
        throw rate;
    }
}

/// <summary>
/// Tout ce que l'appelant a besoin de savoir pour présenter l'échec honnêtement.
/// </summary>
public sealed class ApiErreur : Exception {
    public ApiErreur(int statut, string code, string message, string? champ = null, JsonNode? details = null) : base(message) {
        Statut = statut;
        Code = code;
        Champ = champ;
        Details = details;
    }

    public int Statut { get; }
    public string Code { get; }
    public string? Champ { get; }
    public JsonNode? Details { get; }

    public bool NonConnecte => Statut == 401;
    public bool BarriereRoles => Code == "barriere_roles";
    public bool BarriereDocuments => Code == "barriere_documents";

    public static ApiErreur Hors(string message) => new(0, "reseau", message);
}
