/*
 * Shows release notes at /notes. A header carries a button that hands "/telecharger" to
 * Site.Ouvrir, followed by an optional section for a newer version not yet installed and then one
 * section per entry of LibelleVersion.Historique. The optional section comes from the static
 * Prochaine property, which compares the newest known release with IntegriteApp.Version and is
 * evaluated again on every render. The upcoming section and each history entry both pass their
 * Changements to Sections, which lays out up to four headed lists. Apart from the injected Site,
 * the component keeps no instance state.
 */
#pragma warning disable 1591

namespace garnevan.sydario.com.Components.Pages
{
    using garnevan.sydario.com;
    using garnevan.sydario.com.Components;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using garnevan.sydario.com.Services;
    using System.Text.Json.Nodes;
    using garnevan.sydario.com.Components.Grimoire;
    
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/notes")]
    public class Notes : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // PageTitle takes its child content as the document title, here the same text as the
            // header title.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, T.X("Notes de version"));
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\n\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "ecran notes-page");
            __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.EnTete>(6);
            __builder.AddComponentParameter(7, "Rubrique", "Annales");
            __builder.AddComponentParameter(8, "Titre", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 26 "Components/Pages/Notes.razor"
                                                                     T.X("Notes de version")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(9, "SousTitre", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 26 "Components/Pages/Notes.razor"
                                                                             T.X("Tout ce qui a été ajouté, modifié ou enlevé, version par version.")

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(10, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(11, "button");
                __builder2.AddAttribute(12, "type", "button");
                __builder2.AddAttribute(13, "class", "bouton-plume");
                // The button does no navigation itself: each click only hands the "/telecharger"
                // path to the injected NavigationSite.
                __builder2.AddAttribute(14, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 28 "Components/Pages/Notes.razor"
                                                       () => Site.Ouvrir("/telecharger")

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddContent(15, T.X("Sur le site"));
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
#nullable restore
#line 30 "Components/Pages/Notes.razor"
             // The pattern both tests Prochaine for null and binds it. The getter, which rereads
             // LibelleVersion, therefore runs once for this block rather than once per use.
             if (Prochaine is { } prochaine) {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(16, "section");
            __builder.AddAttribute(17, "class", "cadre notes-version a-venir");
            __builder.OpenElement(18, "h2");
            __builder.AddAttribute(19, "class", "titre");
            __builder.AddContent(20, 
#nullable restore
#line 34 "Components/Pages/Notes.razor"
                    prochaine.Libelle

#line default
#line hidden
#nullable disable
            );
            __builder.OpenElement(21, "small");
            __builder.AddContent(22, " · " + 
#nullable restore
#line 34 "Components/Pages/Notes.razor"
                                                       T.X("à installer")

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\n            ");
            __builder.AddContent(24, 
#nullable restore
#line 35 "Components/Pages/Notes.razor"
             Sections(prochaine.Changements)

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
#nullable restore
#line 36 "Components/Pages/Notes.razor"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "Components/Pages/Notes.razor"
             // Entries render in the order Historique yields them, and each one is compared with
             // LibelleVersion.Libelle to mark the running version.
             foreach (var n in LibelleVersion.Historique) {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(25, "section");
            // For the entry whose Libelle equals LibelleVersion.Libelle, the class becomes "cadre
            // notes-version actuelle". Every other entry gets the same string with an empty
            // suffix.
            __builder.AddAttribute(26, "class", "cadre notes-version " + (
#nullable restore
#line 40 "Components/Pages/Notes.razor"
                      n.Libelle == LibelleVersion.Libelle ? "actuelle" : ""

#line default
#line hidden
#nullable disable
            ));
            __builder.OpenElement(27, "h2");
            __builder.AddAttribute(28, "class", "titre");
            __builder.AddContent(29, 
#nullable restore
#line 42 "Components/Pages/Notes.razor"
                    n.Libelle

#line default
#line hidden
#nullable disable
            );
            __builder.OpenElement(30, "small");
            __builder.AddContent(31, 
#nullable restore
#line 42 "Components/Pages/Notes.razor"
                                   n.Libelle == LibelleVersion.Libelle ? " · " + T.X("ta version") : ""

#line default
#line hidden
#nullable disable
            );
            // The property pattern rejects both a null and an empty Date. An entry with Date ""
            // therefore shows only its label and, if it is the current version, the version
            // marker.
            __builder.AddContent(32, 
#nullable restore
#line 42 "Components/Pages/Notes.razor"
                                                                                                          n.Date is { Length: > 0 } ? " · " + n.Date : ""

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\n            ");
            __builder.AddContent(34, 
#nullable restore
#line 43 "Components/Pages/Notes.razor"
             Sections(n.Changements)

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
#nullable restore
#line 44 "Components/Pages/Notes.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
#line 46 "Components/Pages/Notes.razor"
       
    /// <summary>
    /// default! leaves this null until injection fills it. It is read only from the button's click
    /// handler, which runs after rendering.
    /// </summary>
    [Inject] NavigationSite Site { get; set; } = default!;

    /// <summary>La prochaine version, quand elle a des notes – inutile d'afficher « la suite » des notes d'aujourd'hui.</summary>
    static LibelleVersion.NotesVersion? Prochaine
    {
        get
        {
            // Derniere is read once into a local, so the null test and both field reads work on
            // the same node.
            var derniere = LibelleVersion.Derniere;
            // Returns null when nothing is known about the latest release, or when PlusRecente
            // does not report its "version" field as newer than IntegriteApp.Version. An
            // up-to-date install therefore shows no upcoming section.
            if (derniere is null || !LibelleVersion.PlusRecente((string?)derniere["version"], IntegriteApp.Version))
                return null;
            var changements = LibelleVersion.NouveautesDerniere;
            // A latest release without notes also yields null. Otherwise its "libelle" field names
            // the section, with the "Nouvelle version" text used when that field casts to null.
            // The date is passed as null because the upcoming block never shows one.
            return changements is null ? null : new LibelleVersion.NotesVersion((string?)derniere["libelle"] ?? T.X("Nouvelle version"), null, changements);
        }
    }

    /// <summary>Les quatre rubriques d'une version, celles qui sont vides ne s'affichent pas.</summary>
    static RenderFragment Sections(LibelleVersion.Changements c) => __builder =>
    {
        // The array fixes the heading order: changed, added, modified, removed. Each heading is
        // paired with the matching list of c, so reordering here reorders the headings of every
        // version on the page.
        foreach (var (titre, items) in new (string Titre, List<string> Items)[]
        {
            (T.X("Ce qui a changé"), c.Change),
            (T.X("Ce qui a été ajouté"), c.Ajoute),
            (T.X("Ce qui a été modifié"), c.Modifie),
            (T.X("Ce qui a été enlevé"), c.Enleve),
        })
        {
            // Empty lists are skipped, so a version with two added items and nothing else renders
            // one heading and a two-item list, with no headings for the other three.
            if (items.Count == 0) continue;
            __builder.OpenElement(35, "h3");
            __builder.AddAttribute(36, "class", "nouveautes-titre");
            __builder.AddContent(37, titre);
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\n            ");
            __builder.OpenElement(39, "ul");
            __builder.AddAttribute(40, "class", "nouveautes-liste");
            foreach (var item in items)
            {
                __builder.OpenElement(41, "li");
                __builder.AddContent(42, item);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    };
#nullable restore
    }
}
#pragma warning restore 1591
