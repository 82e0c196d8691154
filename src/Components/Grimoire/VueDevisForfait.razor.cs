/*
 * Renders a quote as a table: one row per line, then rows for Montant, Taxes and Total. A line's
 * label gains the cup name when the label lacks it, plus a token count when set. Its price cell
 * strikes through the normal price when that is higher and shows a text in place of the price for
 * included items. Under the table come notes for savings, included certification and the unranked
 * case. When there are at least two choices, a select sets which cup the included ticket covers.
 * The select reports the chosen key to the parent through SurCup, and the component changes no
 * value itself.
 */
using System.Linq;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Grimoire;

public class VueDevisForfait : ComponentBase
{
    [Parameter, EditorRequired] public DevisForfait Devis { get; set; } = default!;
    /// <summary>
    /// When non-empty, this takes precedence over the quote's own CupChoisie; null or empty falls
    /// back to it.
    /// </summary>
    [Parameter] public string? CupChoisie { get; set; }
    [Parameter] public EventCallback<string> SurCup { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "devis devis-forfait");
        builder.OpenElement(2, "tbody");
        foreach (var ligne in Devis.Lignes)
        {
            builder.OpenElement(3, "tr");
            builder.OpenElement(4, "td");
            builder.AddContent(5, ligne.Libelle);
            // string.Contains is ordinal and case-sensitive, so a label naming the cup with other
            // casing still gets the suffix.
            builder.AddContent(6, ligne.Cup is not null && !ligne.Libelle.Contains(NomCup(ligne.Cup)) ? " — " + NomCup(ligne.Cup) : "");
            // A null Jetons adds nothing.
            builder.AddContent(7, ligne.Jetons is int jetons ? " · " + T.F("{0} jetons", jetons) : "");
            builder.CloseElement();
            builder.OpenElement(8, "td");
            builder.AddAttribute(9, "class", "prix");
            // The struck-through price shows only when it is strictly above Prix in cents; an
            // equal price hides it.
            if (ligne.PrixNormal is { } normal && normal.Cents > ligne.Prix.Cents)
            {
                builder.OpenElement(10, "s");
                builder.AddAttribute(11, "class", "sous-texte");
                builder.AddContent(12, normal);
                builder.CloseElement();
            }
            // Compris replaces the price with text even when Prix is nonzero.
            builder.AddContent(13, ligne.Compris ? T.X("compris") : ligne.Prix.ToString());
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(14, "tr");
        builder.OpenElement(15, "td");
        builder.AddContent(16, T.X("Montant"));
        builder.CloseElement();
        builder.OpenElement(17, "td");
        builder.AddAttribute(18, "class", "prix");
        builder.AddContent(19, Devis.Montant);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(20, "tr");
        builder.OpenElement(21, "td");
        builder.AddContent(22, T.X("Taxes"));
        builder.CloseElement();
        builder.OpenElement(23, "td");
        builder.AddAttribute(24, "class", "prix");
        builder.AddContent(25, Devis.Taxes);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(26, "tr");
        builder.AddAttribute(27, "class", "total");
        builder.OpenElement(28, "td");
        builder.OpenElement(29, "strong");
        builder.AddContent(30, T.X("Total"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(31, "td");
        builder.AddAttribute(32, "class", "prix");
        builder.OpenElement(33, "strong");
        builder.AddContent(34, Devis.Total);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Zero or negative savings hide the note.
        if (Devis.Economie.Cents > 0)
        {
            builder.OpenElement(35, "p");
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "etiquette or");
            builder.AddContent(38, T.F("Tu économises {0}", Devis.Economie));
            builder.CloseElement();
            builder.AddContent(39, Devis.Promotion ? " " + T.X("(promotion en cours)") : "");
            builder.CloseElement();
        }
        if (Devis.CertificationComprise)
        {
            builder.OpenElement(40, "p");
            builder.AddAttribute(41, "class", "sous-texte");
            builder.AddContent(42, T.X("La certification est comprise."));
            builder.CloseElement();
        }
        if (Devis.SansRang)
        {
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "sous-texte");
            builder.AddContent(45, T.X("Sans rang vérifié, le billet compris est celui de la Cup ouverte à tous."));
            builder.CloseElement();
        }
        // With one choice or none there is nothing to pick, so no select is drawn.
        if (Devis.ChoixCup.Count > 1)
        {
            builder.OpenElement(46, "label");
            builder.AddAttribute(47, "class", "champ");
            builder.OpenElement(48, "span");
            builder.AddContent(49, T.X("Le billet compris vaut pour"));
            builder.CloseElement();
            builder.OpenElement(50, "select");
            // Precedence is the parameter, then Devis.CupChoisie, then Devis.CupDuBillet.
            builder.AddAttribute(51, "value", string.IsNullOrEmpty(CupChoisie) ? Devis.CupChoisie ?? Devis.CupDuBillet : CupChoisie);
            builder.AddAttribute(52, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SurCup.InvokeAsync(e.Value?.ToString() ?? string.Empty)));
            foreach (var choix in Devis.ChoixCup)
            {
                builder.OpenElement(53, "option");
                builder.AddAttribute(54, "value", choix.Cup);
                builder.AddContent(55, choix.Nom);
                // Only options with a positive supplement show the extra cost in parentheses.
                builder.AddContent(56, choix.Supplement.Cents > 0 ? " (+" + choix.Supplement?.ToString() + ")" : "");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    // Le libellé d'une ligne cite une cup pour les billets ; on n'ajoute le nom que
    // quand il n'y figure pas déjà.
    private string NomCup(string cle) => Devis.ChoixCup.FirstOrDefault(c => c.Cup == cle)?.Nom ?? cle;
}
