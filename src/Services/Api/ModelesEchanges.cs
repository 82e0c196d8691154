using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// Résultat paginé d'une recherche du babillard (count + éléments).
public sealed record GroupeRecherche<T>(
int Compte,
IReadOnlyList<T> Elements);

/// Vue d'ensemble des recherches : une '`GroupeRecherche`' par type.
public sealed record ResumeRecherches(
GroupeRecherche<JoueurQuiCherche> JoueursCherchentEquipe,
GroupeRecherche<JoueurQuiCherche> Duos,
GroupeRecherche<EquipeQuiCherche> EquipesCherchent,
GroupeRecherche<Recherche> Taverne,
GroupeRecherche<Scrim> ScrimsOuverts);

/// Code à usage unique d'un companion, '`ExpireLe`' en UTC.
public sealed record SessionAide(string Code, DateTimeOffset ExpireLe);

/// Une ligne du flux d'activité publique. '`Type`' est l'une des
/// '<see cref="TypesEvenementFlux"></see>'. Les champs optionnels servent à
/// enjoliver la ligne (code d'échange, compteurs de présence).
public sealed record EvenementFlux(
string Type,
string Id,
string Resume,
string? Cup = null,
string? Code = null,
int? Connectes = null,
int? Actifs = null,
int? Ouvertes = null);

/// Compteurs de présence agrégés pour l'animation de la vignette d'accueil.
public sealed record PresenceApp(
int Connectes,
int Actifs,
int Ouvertes,
DateTimeOffset? Le = null);

/// Montant en '**cents**' ('`1000`' = 10,00 $) + ISO ('`CAD`').
public sealed record Prix(int Cents, string Devise)
{
/// '`10,00 $`'
public override string ToString()
{
// Casting to decimal before dividing keeps the cents, and the Replace forces a comma whatever the
// current culture emits. For example, 1999 becomes "19,99 $".
var montant = $"{(decimal)Cents / 100:0.00} $".Replace('.', ',');
// Only exactly "CAD", "cad" or empty omit the currency code. "USD" gives "10,00 $ USD", and "Cad"
// still gets a suffix.
return montant + (Devise is "CAD" or "cad" or "" ? "" : " " + Devise);
}
}

/// Brique '`{cle, nom}`' d'une cup disponible.
public sealed record CupBillet(string Cle, string Nom);
