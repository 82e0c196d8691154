/*
 * Renders the security page from a Markdown-like text that is read once from an embedded resource
 * and kept for the life of the process. On each render, Partie picks the French or English half of
 * that text by its marker comments. Blocs then turns the lines into list, heading and paragraph
 * fragments. Ligne splits each list item or paragraph into bold, code, link and plain runs, while
 * headings skip that inline pass.
 */
using System.IO;

using garnevan.sydario.com.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;

using System.Text.RegularExpressions;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// La page Securite : le document qui repond aux commanditaires sur la
/// confidentialite. Le texte vient d'une ressource embarquee, en francais
/// et en anglais.
/// </summary>
[Route("/securite")]
public class Securite : ComponentBase
{
    /// <summary>
    /// The text is loaded on first access and shared by every instance. If the resource stream is
    /// missing, the text is empty and Blocs yields no block instead of throwing.
    /// </summary>
    private static readonly Lazy<string> Texte = new(() =>
    {
        using var flux = typeof(Securite).Assembly.GetManifestResourceStream("Aldanix.SECURITE.md");
        return flux == null ? "" : new StreamReader(flux).ReadToEnd();
    });

    /// <summary>
    /// The capturing group makes Regex.Split keep each match as its own piece among the plain ones:
    /// "voir **A** et `b`" splits into "voir ", "**A**", " et ", "`b`" and a trailing empty string.
    /// A URL run stops at whitespace, a closing parenthesis or a comma.
    /// </summary>
    private static readonly Regex Morceaux = new(
        "(\\*\\*[^*]+\\*\\*|`[^`]+`|https://[^\\s),]+)",
        RegexOptions.Compiled);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Sécurité et confiance"))));
        b.CloseComponent();
        b.AddMarkupContent(3, "\n\n\n");
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "ecran page-securite");
        // Blocs is enumerated afresh on every render, so Partie reads T.Langue again each time.
        foreach (RenderFragment bloc in Blocs)
        {
            b.AddContent(6, bloc);
        }
        b.CloseElement();
    }

    /// <summary>La partie a montrer, selon la langue courante. Sans
    /// separateur, tout le texte est montre ; hors de l'anglais, c'est la
    /// partie francaise.</summary>
    private static string Partie()
    {
        string texte = Texte.Value;
        // With "<!-- fr -->A<!-- en -->B", the "en" language gets "B". Any other language gets
        // "A", once the French marker is removed.
        int separe = texte.IndexOf("<!-- en -->", StringComparison.Ordinal);
        if (separe < 0) return texte;
        return T.Langue == "en"
            ? texte[(separe + "<!-- en -->".Length)..]
            : texte[..separe].Replace("<!-- fr -->", "");
    }

    /// <summary>Le document en blocs : une liste que les lignes "- " alimentent,
    /// des titres aux niveaux ## et ###, et des paragraphes entre les deux.</summary>
    private static IEnumerable<RenderFragment> Blocs
    {
        get
        {
            var puces = new List<string>();
            // Trimming '\r' after splitting on '\n' accepts both LF and CRLF text.
            foreach (string ligne in Partie().Split('\n').Select(l => l.TrimEnd('\r')))
            {
                if (ligne.StartsWith("- "))
                {
                    puces.Add(ligne[2..]);
                    continue;
                }
                // Any non-bullet line, blank ones included, first flushes the pending list.
                // Consecutive "- " lines therefore form one ul, while a blank line between bullets
                // starts a second list.
                if (puces.Count > 0)
                {
                    // La liste est copiee : elle est videe avant le rendu.
                    var items = puces.ToList();
                    puces.Clear();
                    yield return b =>
                    {
                        b.OpenElement(0, "ul");
                        b.AddAttribute(1, "class", "nouveautes-liste");
                        foreach (string item in items)
                        {
                            b.OpenElement(2, "li");
                            b.AddContent(3, Ligne(item));
                            b.CloseElement();
                        }
                        b.CloseElement();
                    };
                }
                // Heading text goes to AddContent unchanged, so ** and backticks stay literal
                // there. A "# " line matches neither prefix and falls through to the paragraph
                // branch.
                if (ligne.StartsWith("### "))
                    yield return b =>
                    {
                        b.OpenElement(0, "h3");
                        b.AddAttribute(1, "class", "sous-titre");
                        b.AddContent(2, ligne[4..]);
                        b.CloseElement();
                    };
                else if (ligne.StartsWith("## "))
                    yield return b =>
                    {
                        b.OpenElement(0, "h1");
                        b.AddAttribute(1, "class", "titre");
                        b.AddContent(2, ligne[3..]);
                        b.CloseElement();
                    };
                else if (ligne.Trim().Length > 0)
                    yield return b =>
                    {
                        b.OpenElement(0, "p");
                        b.AddContent(1, Ligne(ligne));
                        b.CloseElement();
                    };
            }
            // Bullets that end the text have no following line to flush them, so they are emitted
            // here. No copy is needed because puces is not changed afterwards.
            if (puces.Count > 0)
                yield return b =>
                {
                    b.OpenElement(0, "ul");
                    b.AddAttribute(1, "class", "nouveautes-liste");
                    foreach (string item in puces)
                    {
                        b.OpenElement(2, "li");
                        b.AddContent(3, Ligne(item));
                        b.CloseElement();
                    }
                    b.CloseElement();
                };
        }
    }

    /// <summary>Une ligne avec ses morceaux en gras, en code et en liens.</summary>
    private static RenderFragment Ligne(string texte) => b =>
    {
        int i = 0;
        foreach (string morceau in Morceaux.Split(texte))
        {
            // The length guards send a bare "****" or "``" piece to the plain-text branch rather
            // than producing an empty strong or code element.
            if (morceau.StartsWith("**") && morceau.EndsWith("**") && morceau.Length > 4)
            {
                b.OpenElement(i++, "strong");
                b.AddContent(i++, morceau[2..^2]);
                b.CloseElement();
            }
            else if (morceau.StartsWith('`') && morceau.EndsWith('`') && morceau.Length > 2)
            {
                b.OpenElement(i++, "code");
                b.AddContent(i++, morceau[1..^1]);
                b.CloseElement();
            }
            else if (morceau.StartsWith("https://"))
            {
                string url = morceau.TrimEnd('.');
                b.OpenElement(i++, "a");
                b.AddAttribute(i++, "href", url);
                b.AddAttribute(i++, "target", "_blank");
                b.AddAttribute(i++, "rel", "noopener");
                b.AddContent(i++, url);
                b.CloseElement();
                if (url.Length < morceau.Length) b.AddContent(i++, morceau[url.Length..]);
            }
            else
            {
                b.AddContent(i++, morceau);
            }
        }
    };
}
