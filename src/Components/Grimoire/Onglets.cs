namespace garnevan.sydario.com.Components.Grimoire;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;

/// <summary>
/// Les onglets du grimoire : une seule file de titres de rubrique sur la
/// page, choisie par le lecteur. Un onglet non encore ouvert a une pastille.
/// </summary>
public class Onglets : ComponentBase
{
    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] SessionBriberix Session { get; set; } = null!;
    [Inject] Parametres Reglages { get; set; } = null!;

    /// <summary>Les onglets, la clé d'abord et le titre ensuite, dans l'ordre.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<(string Cle, string Titre)> Choix { get; set; } = [];
    [Parameter] public string Actif { get; set; } = "";
    [Parameter] public EventCallback<string> ActifChanged { get; set; }

    /// <summary>La page, pour que deux pages aux mêmes clés ne se partagent pas leurs pastilles.</summary>
    private string Page => Nav.ToBaseRelativePath(Nav.Uri).Split('?', '#')[0];

    private bool Vu(string cle)
    {
        var m = Session.Moi;
        // With no signed-in user every tab counts as seen, so anonymous readers never get a
        // pastille. The key drops query and fragment, so "?x=1" shares marks with the bare page.
        return m is null || Reglages.EstVu(m.Id, "onglet:" + Page + "/" + cle);
    }

    protected override void OnParametersSet()
    {
        var m = Session.Moi;
        // An empty Actif marks nothing.
        if (m is not null && Actif.Length > 0)
            Reglages.MarquerVu(m.Id, "onglet:" + Page + "/" + Actif);
    }

    private Task Choisir(string cle)
    {
        var m = Session.Moi;
        // Marked seen on the click itself, whether or not the parent then makes it active.
        if (m is not null) Reglages.MarquerVu(m.Id, "onglet:" + Page + "/" + cle);
        return ActifChanged.InvokeAsync(cle);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
{
        __builder.OpenElement(0, "nav");
        __builder.AddAttribute(1, "class", "onglets");
        __builder.AddAttribute(2, "role", "tablist");
        foreach (var (cle, titre) in Choix)
        {
            __builder.OpenElement(3, "button");
            __builder.AddAttribute(4, "type", "button");
            __builder.AddAttribute(5, "role", "tab");
            // The active tab never gets "pas-vu" and Vu is not even called for it.
            __builder.AddAttribute(6, "class", "onglet " + (cle == Actif ? "actif" : "") + " " + (cle != Actif && !Vu(cle) ? "pas-vu" : ""));
            __builder.AddAttribute(7, "aria-selected", cle == Actif);
            // Each lambda holds its own cle.
            __builder.AddAttribute(8, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Choisir(cle)));
            __builder.AddContent(9, titre);
            __builder.CloseElement();
        }
        __builder.CloseElement();
}
    }
}
