namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// L'heure d'un match, telle que la renvoie l'API. Les clés JSON `ok_a`, `ok_b` et `by_team`
/// sont en snake_case.
///
/// `ByTeam` est l'équipe qui a proposé le créneau ; `Code` est le code de la partie, affiché
/// en clair.
/// </summary>
public sealed record HeureMatch(
    int Slot,
    string? Label,
    [property: System.Text.Json.Serialization.JsonPropertyName("ok_a")] int OkA,
    [property: System.Text.Json.Serialization.JsonPropertyName("ok_b")] int OkB,
    bool Confirmed,
    bool? Same,
    [property: System.Text.Json.Serialization.JsonPropertyName("by_team")] long? ByTeam,
    string? Code,
    bool? CodeRiot = null)
{
    /// <summary>Vrai si le côté a coché. <paramref name="cote"/> : "a" ou "b".</summary>
    public bool OkDe(string cote) => (cote == "a" ? OkA : OkB) != 0;
}
