/*
 * Immutable sign-up record: every field is required, and Appareil is carried as a nested value.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record DemandeInscription(
    string NomUtilisateur,
    string Courriel,
    string MotDePasse,
    string Prenom,
    string Nom,
    string Langue,
    string Parrain,
    Appareil Appareil);
