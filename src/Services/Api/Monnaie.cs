using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Montant (entier en sous-unités + code ISO ; jamais de décimal pour l'argent).</summary>
public sealed record Argent(int Cents, string Devise)
{
    /// <summary>Présentation seule : le montant en unités, au format monétaire de la culture de l'application.</summary>
    public override string ToString() => (Cents / 100m).ToString("C", T.Culture);
}
