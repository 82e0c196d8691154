/*
 * Immutable records that carry organisation data: a full detail view, a membership entry and a set
 * of editable fields, with no logic of their own.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// The members after Tournois are optional and default to false or null, so callers may leave them
/// out. Record equality compares the list members by reference, not by their contents.
/// </summary>
public sealed record OrganisationDetail(
    OrganisationResume Organisation,
    string             Description,
    string             Banniere,
    Represente         Represente,
    IReadOnlyList<EquipeResume>  Equipes,
    IReadOnlyList<JoueurResume>  Joueurs,
    IReadOnlyList<LienProfil>    Liens,
    IReadOnlyList<Annonce>       Annonces,
    IReadOnlyList<TournoiOrgResume> Tournois,
    bool                Chef                = false,
    string?             CodeInvitation      = null,
    IReadOnlyList<EquipeResume>? InvitationsEquipes   = null,
    IReadOnlyList<JoueurResume>? InvitationsJoueurs   = null,
    IReadOnlyList<EquipeResume>? Demandes             = null,
    string?             Webhook             = null,
    string?             Charte              = null,
    string?             PagePresentation    = null,
    string?             Conditions          = null,
    string?             Reglement           = null,
    IReadOnlyList<OrganisationResume>? Partenaires = null);

/// <summary>
/// Chef must be given here, while in OrganisationDetail it defaults to false.
/// </summary>
public sealed record MonOrganisation(OrganisationResume Organisation, string Par, bool Chef);

/// <summary>
/// Every member is nullable and defaults to null, so any subset can be set. For example, new
/// ModificationOrganisation(Tag: "X") leaves the other five members null.
/// </summary>
public sealed record ModificationOrganisation(
    string?     Nom                = null,
    string?     Tag                = null,
    string?     Description        = null,
    Represente? Represente         = null,
    string?     Charte             = null,
    string?     PagePresentation   = null);
