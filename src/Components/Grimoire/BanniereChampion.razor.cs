using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// La bannière d'un champion : l'image de son skin, et sa vidéo s'il en a une ;
/// repli sur l'illustration Data Dragon.
/// </summary>
public class BanniereChampion : ComponentBase
{
    /// <summary>Le champion, dont dépend l'illustration Data Dragon.</summary>
    [Parameter] public string? Champion { get; set; }

    /// <summary>Le skin (<c>0</c> : l'illustration du champion de base).</summary>
    [Parameter] public int Skin { get; set; }

    /// <summary>Le point de l'image qui reste visible quand elle est élargie pour remplir le cadre.</summary>
    [Parameter] public string Position { get; set; } = "center 20%";
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!string.IsNullOrEmpty(Champion))
        {
            // Figure décorative de fond : l'image répète le nom, le titre garde le texte.
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "banniere-champion");
            __builder.OpenComponent<Media>(2);
            // _image stays null until the skin banner arrives, and also when none is found; the
            // Data Dragon illustration fills in meanwhile.
            __builder.AddComponentParameter(3, nameof(Media.Url), _image ?? DataDragon.Illustration(Champion!, Skin));
            __builder.AddComponentParameter(4, nameof(Media.Position), Position);
            __builder.AddComponentParameter(5, nameof(Media.Erreur), EventCallback.Factory.Create(this, ImageEnSecours));
            __builder.CloseComponent();
            if (_video is not null)
            {
                // La vidéo du skin, par-dessus l'image.
                __builder.OpenComponent<Media>(6);
                __builder.AddComponentParameter(7, nameof(Media.Url), _video);
                __builder.AddComponentParameter(8, nameof(Media.Position), Position);
                __builder.AddComponentParameter(9, nameof(Media.Classe), "banniere-champion-video");
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
    }

    [Inject] private DataDragon Dd { get; set; } = default!;

    /// <summary>Le champion et le skin demandés : une réponse arrivée après un
    /// changement est ignorée.</summary>
    private string? _pour;

    private string? _image;

    private string? _video;

    protected override async Task OnParametersSetAsync()
    {
        // The key is "champion:skin", e.g. "Ahri:3". The same key does not reload.
        var pour = $"{Champion}:{Skin}";
        if (pour == _pour || string.IsNullOrEmpty(Champion)) return;
        _pour = pour;
        // This clears the previous skin, so its video does not linger while the new one loads.
        _image = null; _video = null;
        var (image, video) = await Dd.BanniereSkinAsync(Champion!, Skin);
        // If the parameters changed during the await, _pour no longer matches and this late answer
        // is dropped.
        if (_pour == pour) { _image = image; _video = video; }
    }

    /// <summary>L'image du skin, une fois tombée, se remplace par sa source officielle.</summary>
    private void ImageEnSecours()
    {
        var secours = DataDragon.Illustration(Champion!, Skin);
        // Once on the Data Dragon illustration, a further error leaves it there; there is nothing
        // else to fall back on.
        if (_image != secours) _image = secours;
    }
}
