/*
 * Immutable records that group BilletDonne lists: one with InvitationCoequipier entries and a
 * PeutDonner flag, one on its own, and the fields of a new entry.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record MesBilletsDonnes(System.Collections.Generic.IReadOnlyList<BilletDonne> Billets, System.Collections.Generic.IReadOnlyList<InvitationCoequipier> CommeCoequipier, bool PeutDonner);

public sealed record BilletsEnvoyes(System.Collections.Generic.IReadOnlyList<BilletDonne> Billets);

/// <summary>
/// Ironman and Quantite are nullable, so either may be left unset.
/// </summary>
public sealed record NouveauBilletDonne(string Destinataire, System.Collections.Generic.IReadOnlyList<string> Formats, long? Ironman, int? Quantite, string Signature, string Message);
