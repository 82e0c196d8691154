using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api
{
    // Une offre du bassin de talents — un joueur qui se met en vitrine, ou une
    // équipe qui recrute.
    public sealed record OffreBassin(
        long Id,
        JoueurResume Joueur,
        string Sorte,
        IReadOnlyList<string> Postes,
        string? Note,
        string Semaine,
        EquipeResume? PrisPar);
}
