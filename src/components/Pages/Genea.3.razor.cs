using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Pages
{
    public partial class Genea : garnevan.sydario.com.Components.Grimoire.PageGrimoire, IAsyncDisposable
    {
        protected override async Task OnParametersSetAsync()
        {
            await Lire(ChargerAsync);
            StateHasChanged();
        }

        private async Task ChargerAsync()
        {
            _net ??= DotNetObjectReference.Create(this);

            // Le coffre déverrouillé appartient à un seul compte : on l'oublie au changement.
            if (Session.Moi?.Id != Arbre.CompteCoffre)
            {
                Arbre.CleCoffre = null;
                Arbre.CompteCoffre = Session.Moi?.Id;
            }

            if (Nom != null)
            {
                _partage = await Arbre.PartageDeAsync(Nom);
                _partageADessiner = true;
                return;
            }

            var moi = Arbre.MoiAsync();
            _brut = await Arbre.ToileBruteAsync();
            _toile = ApiGenea.Convertir<GrapheArbre>(_brut);
            _moi = await moi;
            _redessiner = true;
        }

        private Task LireHistorique(string noeud) => Lire(async () =>
        {
            var historique = new List<JsonElement>();
            foreach (var element in (await Arbre.HistoriqueAsync(noeud)).EnumerateArray())
            {
                historique.Add(element);
            }
            _historique = historique;
        });

        private RenderFragment MesParties(MonArbre m) => __builder =>
        {
            var joueurs = (m.Mine.MatchPeople ?? Array.Empty<JoueurDeMesParties>())
                .Where(p => _fparties.Length == 0 || p.Riot.Contains(_fparties, StringComparison.OrdinalIgnoreCase))
                .ToList();

            __builder.OpenElement(902, "p");
            __builder.AddAttribute(903, "class", "sous-texte");
            __builder.AddAttribute(904, "b-n1dn2hmtms");
            __builder.AddContent(905, T.X("Les joueurs croisés dans tes parties gardées. Un membre : ton choix va sur ta carte en temporaire. Pas inscrit : noté pour toi seul."));
            __builder.CloseElement();
            __builder.AddMarkupContent(906, "\n        ");

            __builder.OpenElement(907, "input");
            __builder.AddAttribute(908, "class", "genea-recherche");
            __builder.AddAttribute(909, "placeholder", "Chercher un Riot ID");
            __builder.AddAttribute(910, "value", BindConverter.FormatValue(_fparties));
            __builder.AddAttribute(911, "oninput", EventCallback.Factory.CreateBinder(this, valeur => _fparties = valeur, _fparties));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(912, "b-n1dn2hmtms");
            __builder.CloseElement();
            __builder.AddMarkupContent(913, "\n        ");

            __builder.OpenElement(914, "ul");
            __builder.AddAttribute(915, "class", "liste genea-rangees");
            __builder.AddAttribute(916, "b-n1dn2hmtms");
            foreach (var joueur in joueurs.Take(_partiesMontrees))
            {
                __builder.OpenElement(917, "li");
                __builder.AddAttribute(918, "b-n1dn2hmtms");

                __builder.OpenElement(919, "span");
                __builder.AddAttribute(920, "class", "liste-corps");
                __builder.AddAttribute(921, "b-n1dn2hmtms");
                __builder.OpenElement(922, "strong");
                __builder.AddAttribute(923, "b-n1dn2hmtms");
                __builder.AddContent(924, joueur.Riot);
                __builder.CloseElement();
                __builder.AddContent(925, " ");
                __builder.OpenElement(926, "small");
                __builder.AddAttribute(927, "class", "sous-texte");
                __builder.AddAttribute(928, "b-n1dn2hmtms");
                __builder.AddContent(929, T.F("{0} partie(s)", joueur.N));
                __builder.AddContent(930, joueur.MemberId.HasValue ? T.X(" · membre") : "");
                __builder.CloseElement();
                __builder.CloseElement();

                if (joueur.MemberId is long mid)
                {
                    var lien = _toile?.Me?.Links?.GetValueOrDefault($"u{mid}") ?? "";
                    __builder.AddContent(931, SelectGenre(lien, e => Brouillon(mid, e)));
                }
                else
                {
                    __builder.AddContent(932, SelectGenre(joueur.Known ?? "", e => Connu(joueur.Riot, e.Value?.ToString() ?? "")));
                }

                if (m.Mine.Premium)
                {
                    __builder.OpenElement(933, "select");
                    __builder.AddAttribute(934, "value", joueur.RiotKind ?? "");
                    __builder.AddAttribute(935, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Riot(joueur.Riot, e)));
                    __builder.AddAttribute(936, "title", T.X("Membre de Riot ?"));
                    __builder.AddAttribute(937, "b-n1dn2hmtms");
                    __builder.OpenElement(938, "option");
                    __builder.AddAttribute(939, "value");
                    __builder.AddAttribute(940, "b-n1dn2hmtms");
                    __builder.AddContent(941, T.X("Membre de Riot ?"));
                    __builder.CloseElement();
                    foreach (var (cle, libelle) in m.GenresRiot)
                    {
                        __builder.OpenElement(942, "option");
                        __builder.AddAttribute(943, "value", cle);
                        __builder.AddAttribute(944, "b-n1dn2hmtms");
                        __builder.AddContent(945, T.F("Riot : {0}", libelle));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
            __builder.CloseElement();

            if (joueurs.Count > _partiesMontrees)
            {
                __builder.OpenElement(946, "button");
                __builder.AddAttribute(947, "class", "bouton-plume");
                __builder.AddAttribute(948, "type", "button");
                __builder.AddAttribute(949, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _partiesMontrees += 100));
                __builder.AddAttribute(950, "b-n1dn2hmtms");
                __builder.AddContent(951, T.F("Voir 100 de plus ({0} restants)", joueurs.Count - _partiesMontrees));
                __builder.CloseElement();
            }
        };
    }
}
