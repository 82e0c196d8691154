/*
 * Two small immutable records; each connected device entry carries its own Courant flag.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record AppareilConnecte(string Id, string Nom, DateTimeOffset DerniereUtilisation, bool Courant);

public sealed record DocumentASigner(string Doc, string Version, string Titre);
