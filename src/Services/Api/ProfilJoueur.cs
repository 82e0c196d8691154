using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api
{
    /// <summary>Récompense affichée sur le profil (badge image ou simple libellé).</summary>
    public sealed record Badge(string Cle, string Nom, string Image, System.DateTimeOffset? RemisLe, string Note = null)
    {
        /// <summary>
        /// Falls back to Note only when Nom is null, so a badge given as a plain label still shows
        /// text. If both are null, Libelle is null, and callers rendering it must handle that.
        /// </summary>
        public string Libelle => Nom ?? Note;
    }

    /// <summary>Place obtenue dans un cup, avec l'équipe concernée.</summary>
    public sealed record Palmares(string Cup, string Semaine, int Place, EquipeResume Equipe);

    /// <summary>Lien externe du joueur (réseaux, etc.).</summary>
    public sealed record LienProfil(string Sorte, string Libelle, string Url);

    /// <summary>Présence live du joueur.</summary>
    public sealed record EnDirect(string Plateforme, string Url);

    /// <summary>Contenu servi au rendu d'un profil joueur.</summary>
    public sealed record ProfilJoueur(
        JoueurResume Joueur,
        string Banniere,
        string Presentation,
        Fiche Fiche,
        IReadOnlyList<Rang> Rangs,
        IReadOnlyList<EquipeResume> Equipes,
        IReadOnlyList<OrganisationResume> Organisations,
        IReadOnlyList<Badge> Badges,
        IReadOnlyList<Palmares> Palmares,
        IReadOnlyList<LienProfil> Liens,
        string Discord,
        EnDirect EnDirect,
        ChaineJoueur Chaine = null,
        DefisRiot Defis = null,
        IReadOnlyList<TitreJoueur> Titres = null,
        string TexteBanni = null);
}
