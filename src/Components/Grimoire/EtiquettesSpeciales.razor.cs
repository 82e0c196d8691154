using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Les étiquettes spéciales d'un joueur, chacune en pastille : le dessin, le libellé lisible et
/// l'infobulle. Les clés que l'app ne connaît pas ne créent pas de pastille.
/// </summary>
public class EtiquettesSpeciales : ComponentBase
{
    /// <summary>Les étiquettes du joueur.</summary>
    [Parameter] public IReadOnlyList<string> Etiquettes { get; set; }

    /// <summary>Le dessin à côté du mot, en pixels.</summary>
    [Parameter] public int Taille { get; set; } = 22;

    /// <summary>
    /// Comment chaque étiquette connue de l'app s'affiche. <c>fichier</c>, c'est le dessin, rangé en
    /// images/etiquettes/&lt;fichier&gt;.svg.
    /// </summary>
    public static (string libelle, string infobulle, string fichier)? Info(string cle) => cle switch
    {
        "alpha" => (T.X("Alpha"), T.X("Inscrit pendant l'alpha"), "alpha"),
        "beta" => (T.X("Bêta"), T.X("Inscrit pendant la bêta"), "beta"),
        "alpha_lady" => ("Alpha_Lady", T.X("A testé la plateforme de paiement pendant l'alpha"), "alpha-lady"),
        "alpha_boy" => ("Alpha_Boy", T.X("A testé la plateforme de paiement pendant l'alpha"), "alpha-boy"),
        "riot" => (T.X("Riot"), T.X("Travaille chez Riot Games"), "riot"),
        "ancien_riot" => (T.X("Ancien Rioter"), T.X("A travaillé chez Riot Games"), "ancien-riot"),
        _ => null
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null list renders nothing, the same as an empty one.
        foreach (var cle in Etiquettes ?? Array.Empty<string>())
        {
            // Keys that Info does not know emit no element at all, so no empty pill appears.
            if (Info(cle) is not { } info) continue;

            // Sequence numbers are fixed positions in this code, not loop counters. They must stay
            // constant for each call site so the renderer can diff the pills.
            builder.OpenElement(0, "span");
            // The class uses the raw key, e.g. "etiquette-alpha_lady", while the image file is
            // "alpha-lady".
            builder.AddAttribute(1, "class", "etiquette-speciale etiquette-" + cle);
            builder.AddAttribute(2, "title", info.infobulle);

            builder.OpenElement(3, "img");
            builder.AddAttribute(4, "src", $"images/etiquettes/{info.fichier}.svg");
            // The label text beside the image carries the meaning, so the image gets a value-less
            // alt.
            builder.AddAttribute(5, "alt");
            builder.AddAttribute(6, "width", Taille);
            builder.AddAttribute(7, "height", Taille);
            builder.CloseElement();

            builder.OpenElement(8, "span");
            builder.AddContent(9, info.libelle);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
