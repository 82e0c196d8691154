using System;
using System.Collections.Generic;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Un ami — ami perso (privé) ou membre QC (invitable).</summary>
/// <param name="Discord">null si l'utilisateur n'a lié aucun Discord.</param>
public sealed record AmiBriberix(
    string RiotId,
    bool Qc,
    string Note,
    string Source,
    DateTimeOffset? AjouteLe,
    DateTimeOffset? InviteLe,
    JoueurResume? Membre,
    JsonElement? Discord = null,
    string? Lieu = null,
    IReadOnlyList<long>? Listes = null)   // IDs des listes custom où l'ami figure
{
    /// <summary>Présent sur le Discord (directement ou via sa fiche membre) ?</summary>
    public bool SurDiscord =>
        Discord is { } d && d.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.String => !string.IsNullOrEmpty(d.GetString()),
            JsonValueKind.Object => true,
            _ => false,
        }
        || (Membre?.SurDiscord ?? false);
}

/// <summary>Ami perso explicite à ajouter.</summary>
public sealed record NouvelAmi(string RiotId, bool Qc = true, string? Note = null, string? Source = null, string? Lieu = null);

/// <summary>Joueur Québec-forcé.</summary>
public sealed record JoueurQc(
    string RiotId,
    string Lieu,
    int MarquePar,
    JoueurResume? Membre,
    bool Invitable);

/// <summary>Liste des QC-forcés.</summary>
public sealed record ListeQc(int Total, IReadOnlyList<JoueurQc> Elements);

/// <summary>Confidentialité.</summary>
public sealed record Confidentialite(bool NePasMInviter);

/// <summary>Invitabilité d'un joueur.</summary>
public sealed record Invitabilite(bool Invitable, string? Raison);

/// <summary>Résultat d'un ajout d'amis.</summary>
public sealed record AmisAjoutes(IReadOnlyList<AmiBriberix> Amis);
