/*
 * Immutable record carrying four display strings: Nom, Lien, Message and Logo.
 */
namespace garnevan.sydario.com.Services.Api
{
    public sealed record CommanditairePlateforme(
        string Nom,
        string Lien,
        string Message,
        string Logo);
}
