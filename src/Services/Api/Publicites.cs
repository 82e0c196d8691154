/*
 * Immutable records for the publicites block: a list of cards with display text, address, image
 * and icon, two integer display settings, and a separate CommanditairePlateforme list.
 */
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api
{
    // On reçoit côté C# le bloc « publicites » de /api/accueil.
    public sealed record CartePublicite(
        string Cle,
        string Sorte,
        string Etiquette,
        string Titre,
        string Texte,
        string Adresse,
        string Image,
        string Icone);

    public sealed record Publicites(
        IReadOnlyList<CartePublicite> Cartes,
        int ALaFois,
        int RotationSecondes,
        IReadOnlyList<CommanditairePlateforme> CommanditairesPlateforme);
}
