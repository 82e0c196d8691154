/*
 * Shows the public page of one organisation at /ordres/{Slug}, building on PageGrimoire for
 * Charge, Api, Erreur, Info, Occupe and Agir. ChargerAsync fetches the organisation for Slug and
 * the account's own organisations, and OnParametersSetAsync repeats that load when the slug
 * changes on an open page. The render picks one of three branches: a loading indicator while
 * Charge is true, the full detail when _ordre is set, or a not-found header otherwise. In the
 * detail branch, MonOrdre chooses between a join button wired to Demander and a link to the user's
 * own order, and _demandee locks that button after a successful request.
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
    using garnevan.sydario.com.Services.Api;
    using garnevan.sydario.com.Components.Grimoire;
    using garnevan.sydario.com.Components.Ornements;
    
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/ordres/{Slug}")]
    public class OrdrePublic : global::garnevan.sydario.com.Components.Grimoire.PageGrimoire
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // While the detail is absent, whether during loading or when nothing was found,
                // the title falls back to the "Ordre" text.
                __builder2.AddContent(2, 
#nullable restore
#line 67 "Components/Pages/OrdrePublic.razor"
          _ordre?.Organisation.Nom ?? T.X("Ordre")

#line default
#line hidden
#nullable disable
                );
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\n\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "ecran");
#nullable restore
#line 71 "Components/Pages/OrdrePublic.razor"
         // Charge is tested first, so whenever it is true the loading indicator shows even if
         // _ordre still holds an earlier result.
         if (Charge) { 

#line default
#line hidden
#nullable disable
            __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.Chargement>(6);
            __builder.CloseComponent();
#nullable restore
#line 72 "Components/Pages/OrdrePublic.razor"
        }
        else if (_ordre is { } o) { 

#line default
#line hidden
#nullable disable
            // This branch has bound _ordre to o, so every read below uses the same detail object
            // for the whole render.
            __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.EnTete>(7);
            __builder.AddComponentParameter(8, "Rubrique", "Ordo");
            __builder.AddComponentParameter(9, "Titre", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 76 "Components/Pages/OrdrePublic.razor"
                                                              o.Organisation.Nom

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(10, "SousTitre", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 76 "Components/Pages/OrdrePublic.razor"
                                                                                  SousTitre(o)

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(11, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
#nullable restore
#line 77 "Components/Pages/OrdrePublic.razor"
                 // When the account's organisations include this one, the join button is replaced
                 // by a link. MonOrdre is false while _ordre is null, but this branch only runs
                 // with _ordre set.
                 if (!MonOrdre) { 

#line default
#line hidden
#nullable disable
                __builder2.OpenElement(12, "button");
                __builder2.AddAttribute(13, "class", "bouton");
                __builder2.AddAttribute(14, "type", "button");
                // The button is disabled while Occupe is true or once _demandee is set. After a
                // successful request it cannot be sent again from this page until the slug changes
                // and OnParametersSetAsync clears the flag.
                __builder2.AddAttribute(15, "disabled", 
#nullable restore
#line 79 "Components/Pages/OrdrePublic.razor"
                                 Occupe || _demandee

#line default
#line hidden
#nullable disable
                );
                __builder2.AddAttribute(16, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 79 "Components/Pages/OrdrePublic.razor"
                                                  Demander

#line default
#line hidden
#nullable disable
                ));
                __builder2.OpenElement(17, "span");
                __builder2.AddAttribute(18, "class", "cire");
                __builder2.OpenComponent<global::garnevan.sydario.com.Components.Ornements.Icone>(19);
                __builder2.AddComponentParameter(20, "Nom", "couronne");
                __builder2.AddComponentParameter(21, "Taille", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(
#nullable restore
#line 80 "Components/Pages/OrdrePublic.razor"
                                                       24

#line default
#line hidden
#nullable disable
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                // The label follows the same flag: after success the button reads "Demande
                // envoyée" instead of the join prompt.
                __builder2.AddContent(22, 
#nullable restore
#line 81 "Components/Pages/OrdrePublic.razor"
                      _demandee ? T.X("Demande envoyée") : T.X("Demander l'adhésion")

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
#nullable restore
#line 82 "Components/Pages/OrdrePublic.razor"
                 } else { 

#line default
#line hidden
#nullable disable
                __builder2.OpenElement(23, "a");
                __builder2.AddAttribute(24, "class", "bouton-plume");
                // The href "ordre" has no leading slash, so the browser resolves it against the
                // document's base URL, not against the current /ordres/ path.
                __builder2.AddAttribute(25, "href", "ordre");
                __builder2.AddContent(26, T.X("Mon ordre"));
                __builder2.CloseElement();
#nullable restore
#line 85 "Components/Pages/OrdrePublic.razor"
                }

#line default
#line hidden
#nullable disable
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(27, "\n        ");
            // The sponsor strip receives the route Slug itself rather than o.Organisation.Slug,
            // together with Organisation set to true.
            __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.BandeauCommanditaires>(28);
            __builder.AddComponentParameter(29, "Slug", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 88 "Components/Pages/OrdrePublic.razor"
                                              Slug

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(30, "Organisation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
#nullable restore
#line 88 "Components/Pages/OrdrePublic.razor"
                                                                 true

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(31, "\n        ");
            // Erreur and Info both appear here above the detail. The not-found branch passes only
            // Erreur.
            __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.Bandeau>(32);
            __builder.AddComponentParameter(33, "Erreur", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 89 "Components/Pages/OrdrePublic.razor"
                                                     Erreur

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(34, "Info", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 89 "Components/Pages/OrdrePublic.razor"
                                                  Info

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
            // The grille-2 container holds up to three sections: the description with
            // announcements, the partners when there are any, and the teams with tournaments.
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "grille-2");
            __builder.OpenElement(37, "section");
            __builder.AddAttribute(38, "class", "cadre");
            __builder.OpenElement(39, "h2");
            __builder.AddAttribute(40, "class", "titre");
            __builder.AddContent(41, T.X("L'Ordre"));
            __builder.CloseElement();
            __builder.AddMarkupContent(42, "\n                ");
            __builder.OpenElement(43, "p");
            __builder.AddAttribute(44, "class", "lettrine");
            // A null, empty or whitespace-only description is replaced by the placeholder charter
            // sentence, so the lettrine paragraph never shows the raw blank value.
            __builder.AddContent(45, string.IsNullOrWhiteSpace(
#nullable restore
#line 93 "Components/Pages/OrdrePublic.razor"
                                                 o.Description

#line default
#line hidden
#nullable disable
            ) ? T.X("Cet ordre n'a pas encore écrit sa charte.") : o.Description);
            __builder.CloseElement();
#nullable restore
#line 94 "Components/Pages/OrdrePublic.razor"
                 // The announcements heading and list appear only when Annonces has at least one
                 // entry. Annonces must not be null here, since Count is read without a null test,
                 // unlike Partenaires below.
                 if (o.Annonces.Count > 0) { 

#line default
#line hidden
#nullable disable
            __builder.OpenElement(46, "h3");
            __builder.AddAttribute(47, "class", "sous-titre");
            __builder.AddContent(48, T.X("Les hérauts"));
            __builder.CloseElement();
            __builder.AddMarkupContent(49, "\n                    ");
            __builder.OpenElement(50, "ul");
            __builder.AddAttribute(51, "class", "liste");
#nullable restore
#line 96 "Components/Pages/OrdrePublic.razor"
                         foreach (var a in o.Annonces) { 

#line default
#line hidden
#nullable disable
            __builder.OpenElement(52, "li");
            __builder.OpenElement(53, "span");
            __builder.AddAttribute(54, "class", "liste-corps");
            __builder.AddContent(55, 
#nullable restore
#line 97 "Components/Pages/OrdrePublic.razor"
                          a.Texte

#line default
#line hidden
#nullable disable
            );
            __builder.AddContent(56, " ");
            __builder.OpenElement(57, "span");
            __builder.AddAttribute(58, "class", "sous-texte");
            __builder.AddMarkupContent(59, "· ");
            // CreeLe is converted to local time and formatted with "d MMMM", which keeps only the
            // day and the month name, so the year is dropped. The month name follows the current
            // culture.
            __builder.AddContent(60, 
#nullable restore
#line 97 "Components/Pages/OrdrePublic.razor"
                                                                              a.CreeLe.ToLocalTime().ToString("d MMMM")

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 99 "Components/Pages/OrdrePublic.razor"
                        }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 100 "Components/Pages/OrdrePublic.razor"
                 }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 101 "Components/Pages/OrdrePublic.razor"
             // Partenaires is the only collection tested with a property pattern, which covers
             // both null and empty, so the whole section disappears in either case.
             if (o.Partenaires is { Count: > 0 }) { 

#line default
#line hidden
#nullable disable
            __builder.OpenElement(61, "section");
            __builder.AddAttribute(62, "class", "cadre");
            __builder.OpenElement(63, "h2");
            __builder.AddAttribute(64, "class", "titre");
            __builder.AddContent(65, T.X("Organisations partenaires"));
            __builder.CloseElement();
            __builder.AddMarkupContent(66, "\n                    ");
            __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", "ligne-actions");
#nullable restore
#line 103 "Components/Pages/OrdrePublic.razor"
                         foreach (var p in o.Partenaires) { 

#line default
#line hidden
#nullable disable
            __builder.OpenElement(69, "a");
            __builder.AddAttribute(70, "class", "bouton-plume");
            // Each partner link is relative: a partner slug "b" gives ordres/b, resolved against
            // the document base URL. When that base is the root, this reaches this same page with
            // a new Slug, and OnParametersSetAsync reloads.
            __builder.AddAttribute(71, "href", 
#nullable restore
#line 104 "Components/Pages/OrdrePublic.razor"
                                              $"ordres/{p.Slug}"

#line default
#line hidden
#nullable disable
            );
            __builder.AddContent(72, 
#nullable restore
#line 104 "Components/Pages/OrdrePublic.razor"
                                                                            p.Nom

#line default
#line hidden
#nullable disable
            );
            // The tag follows the name in square brackets: name "Nord" with tag "N" renders "Nord
            // [N]".
            __builder.AddContent(73, " [");
            __builder.AddContent(74, 
#nullable restore
#line 104 "Components/Pages/OrdrePublic.razor"
                                                                                                   p.Tag

#line default
#line hidden
#nullable disable
            );
            __builder.AddContent(75, "]");
            __builder.CloseElement();
#nullable restore
#line 105 "Components/Pages/OrdrePublic.razor"
                        }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 106 "Components/Pages/OrdrePublic.razor"
             }

#line default
#line hidden
#nullable disable
            __builder.OpenElement(76, "section");
            __builder.AddAttribute(77, "class", "cadre");
            __builder.OpenElement(78, "h2");
            __builder.AddAttribute(79, "class", "titre");
            __builder.AddContent(80, T.X("Les confréries"));
            __builder.CloseElement();
            __builder.AddMarkupContent(81, "\n                ");
            __builder.OpenElement(82, "div");
            __builder.AddAttribute(83, "class", "grille-cartes");
#nullable restore
#line 108 "Components/Pages/OrdrePublic.razor"
                 // The confréries section always renders, even with no teams, in which case its
                 // card grid is empty. Equipes is read without a null test.
                 foreach (var e in o.Equipes) { 

#line default
#line hidden
#nullable disable
            __builder.OpenElement(84, "a");
            __builder.AddAttribute(85, "class", "carte-registre");
            // Team links are relative like the partner links and point at confreries/{slug}.
            __builder.AddAttribute(86, "href", 
#nullable restore
#line 109 "Components/Pages/OrdrePublic.razor"
                                                   $"confreries/{e.Slug}"

#line default
#line hidden
#nullable disable
            );
            __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.Blason>(87);
            __builder.AddComponentParameter(88, "Id", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int64>(
#nullable restore
#line 110 "Components/Pages/OrdrePublic.razor"
                                   e.Id

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(89, "Tag", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 110 "Components/Pages/OrdrePublic.razor"
                                           e.Tag

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(90, "Logo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 110 "Components/Pages/OrdrePublic.razor"
                                                                 e.Logo

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(91, "Taille", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(
#nullable restore
#line 110 "Components/Pages/OrdrePublic.razor"
                                                                             32

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
            __builder.OpenElement(92, "span");
            __builder.OpenElement(93, "strong");
            __builder.AddContent(94, 
#nullable restore
#line 112 "Components/Pages/OrdrePublic.razor"
                           e.Nom

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.OpenElement(95, "span");
            __builder.AddAttribute(96, "class", "sous-texte");
            // R is read through ?., so when R is null this adds no cup text.
            __builder.AddContent(97, 
#nullable restore
#line 113 "Components/Pages/OrdrePublic.razor"
                                  R?.NomCup(e.Cup)

#line default
#line hidden
#nullable disable
            );
            // Effectif is nullable. A value of 5 appends " · " plus T.F applied to "{0}
            // principaux" and 5, while null appends nothing.
            __builder.AddContent(98, 
#nullable restore
#line 113 "Components/Pages/OrdrePublic.razor"
                                                                            e.Effectif is { } eff ? " · " + T.F("{0} principaux", eff) : ""

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 115 "Components/Pages/OrdrePublic.razor"
                }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 116 "Components/Pages/OrdrePublic.razor"
                 // Like the announcements, the tournaments heading and list appear only when
                 // Tournois is non-empty. They sit inside the confréries section, after the card
                 // grid.
                 if (o.Tournois.Count > 0) { 

#line default
#line hidden
#nullable disable
            __builder.OpenElement(99, "h3");
            __builder.AddAttribute(100, "class", "sous-titre");
            __builder.AddContent(101, T.X("Tournois"));
            __builder.CloseElement();
            __builder.AddMarkupContent(102, "\n                    ");
            __builder.OpenElement(103, "ul");
            __builder.AddAttribute(104, "class", "liste");
#nullable restore
#line 118 "Components/Pages/OrdrePublic.razor"
                         foreach (var t in o.Tournois) { 

#line default
#line hidden
#nullable disable
            __builder.OpenElement(105, "li");
            __builder.OpenElement(106, "span");
            __builder.AddAttribute(107, "class", "liste-corps");
            __builder.OpenElement(108, "strong");
            __builder.AddContent(109, 
#nullable restore
#line 119 "Components/Pages/OrdrePublic.razor"
                               t.Nom

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.AddContent(110, " ");
            __builder.OpenElement(111, "span");
            __builder.AddAttribute(112, "class", "sous-texte");
            __builder.AddMarkupContent(113, "· ");
            // Tournament starts keep the time as well: Debut in local time formatted "d MMMM,
            // HH:mm" gives the day, the month name and a 24-hour clock time.
            __builder.AddContent(114, 
#nullable restore
#line 119 "Components/Pages/OrdrePublic.razor"
                                                                                 t.Debut.ToLocalTime().ToString("d MMMM, HH:mm")

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 121 "Components/Pages/OrdrePublic.razor"
                        }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 122 "Components/Pages/OrdrePublic.razor"
                 }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 124 "Components/Pages/OrdrePublic.razor"
        } else { 

#line default
#line hidden
#nullable disable
            // Reached when Charge is false and _ordre is null. This branch shows only Erreur, not
            // Info, and has no join button, so Demander cannot run here.
            __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.EnTete>(115);
            __builder.AddComponentParameter(116, "Rubrique", "Ordo");
            __builder.AddComponentParameter(117, "Titre", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 125 "Components/Pages/OrdrePublic.razor"
                                        T.X("Ordre introuvable")

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(118, "\n        ");
            __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.Bandeau>(119);
            __builder.AddComponentParameter(120, "Erreur", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 126 "Components/Pages/OrdrePublic.razor"
                                 Erreur

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
#nullable restore
#line 127 "Components/Pages/OrdrePublic.razor"
        } 

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
#line 129 "Components/Pages/OrdrePublic.razor"
       

    /// <summary>Le slug de l'ordre affiché, pris dans l'adresse.</summary>
    [Parameter] public string Slug { get; set; } = "";

    /// <summary>L'organisation reçue pour ce slug, s'il existe.</summary>
    OrganisationDetail? _ordre;

    /// <summary>Les organisations du compte, pour savoir si c'est la sienne.</summary>
    IReadOnlyList<MonOrganisation> _mes = [];

    /// <summary>True une fois la demande envoyée – pas de doublon.</summary>
    bool _demandee;

    /// <summary>True quand la page montre le propre ordre de l'utilisateur.</summary>
    bool MonOrdre => _mes.Any(m => m.Organisation.Id == _ordre?.Organisation.Id);

    /// <summary>
    /// The two requests run in sequence, not in parallel: the account's organisations are fetched
    /// only after the detail call returns. Both fields are overwritten on every load.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        _ordre = await Api.OrganisationAsync(Slug);
        _mes = await Api.MesOrganisationsAsync();
    }

    /// <summary>Quand le slug change sur une page déjà ouverte, on recharge.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // Reloads only when no load is in progress and the loaded organisation's slug differs from
        // the route Slug. For example, showing slug "a" and receiving Slug "b" reloads, while a
        // parameter set with the same slug does not. When nothing was found, _ordre is null, so
        // the comparison differs for any non-null Slug.
        if (!Charge && _ordre?.Organisation.Slug != Slug)
        {
            // _demandee is cleared before reloading, so the join button for the new organisation
            // starts enabled and with its normal label.
            _demandee = false;
            await RechargerAsync();
        }
    }

    string SousTitre(OrganisationDetail o) {
        var rep = o.Represente;
        // Without a represented entity the subtitle is just the bracketed tag, for example "[N]".
        if (rep is null)
            return "[" + o.Organisation.Tag + "]";
        // Otherwise Sorte is looked up in R?.RepresenteSortes. GetValueOrDefault gives null for a
        // missing key, and a null R also gives null, so ?? falls back to the raw Sorte. For
        // example, tag "N", a Sorte "x" unknown to R and name "Y" give "[N] · " followed by the
        // representation text and "x Y".
        return $"[{o.Organisation.Tag}] · {T.X("représente :")} {R?.RepresenteSortes.GetValueOrDefault(rep.Sorte) ?? rep.Sorte} {rep.Nom}";
    }

    async Task Demander() {
        // _ordre! relies on the button existing only in the branch where _ordre is set. The
        // success text is handed to Agir, and _demandee flips only when Agir returns true, so a
        // failed request leaves the button usable.
        if (await Agir(() => Api.DemanderAdhesionAsync(_ordre!.Organisation.Id), T.X("Ta demande est envoyée au chef de l'Ordre.")))
            _demandee = true;
    }
#nullable restore
    }
}
#pragma warning restore 1591
