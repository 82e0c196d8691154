/*
 * Lets a player report another player of the match or tournament named by Sorte and Ref. Envoyer
 * packs the chosen player, reason code, optional minute and trimmed details into a
 * NouveauSignalement. On success it closes the form, sets the thanks flag and resets every field;
 * on an ApiErreur it leaves the fields as filled and shows the message.
 */
namespace garnevan.sydario.com.Components.Grimoire;

using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

using Microsoft.AspNetCore.Components;

/// <summary>
/// Le joueur signale ce qui s'est passé. Jamais de sanction toute seule : les admins
/// (ou l'organisateur du tournoi) regardent la partie avant de conclure.
/// </summary>
public partial class SignalerMatch
{
    [Inject]
    private IApiBriberix Api { get; set; } = default!;

    [Parameter, EditorRequired]
    public string Sorte { get; set; } = "";
    [Parameter, EditorRequired]
    public string Ref { get; set; } = "";
    [Parameter, EditorRequired]
    public IReadOnlyList<JoueurResume> Joueurs { get; set; } = Array.Empty<JoueurResume>();
    [Parameter]
    public string Libelle { get; set; } = T.X("Signaler un joueur");
    /// <summary>« code » → étiquette.</summary>
    [Parameter]
    public IReadOnlyDictionary<string, string>? Motifs { get; set; }
    [Parameter]
    public long? MoiId { get; set; }

    /// <summary>
    /// A new dictionary is built on each read; keys are the reason codes sent to the API and values
    /// the translated labels.
    /// </summary>
    private static IReadOnlyDictionary<string, string> MotifsParDefaut =>
        new Dictionary<string, string>
        {
            ["regle"] = T.X("Règle non respectée"),
            ["champion"] = T.X("Champion déjà joué (Ironman)"),
            ["triche"] = T.X("Triche (programme, compte prêté…)"),
            ["insulte"] = T.X("Insultes ou propos haineux"),
            ["abandon"] = T.X("Abandon volontaire ou partie sabotée"),
            ["autre"] = T.X("Autre"),
        };

    private bool _ouvert, _occupe, _merci;
    /// <summary>
    /// Id of the reported player; 0 is the value it gets back after a successful send.
    /// </summary>
    private long _joueur;
    private string _motif = "", _details = "";
    private int? _minute;
    private string? _erreur;

    private async Task Envoyer()
    {
        _occupe = true;
        _erreur = null;
        try
        {
            await Api.SignalerAsync(new NouveauSignalement(Sorte, Ref, _joueur, _motif, _minute, _details.Trim()));
            _ouvert = false; _merci = true;
            _joueur = 0; _motif = ""; _details = ""; _minute = null;
        }
        catch (ApiErreur ex)
        {
            _erreur = ex.Message;
        }
        finally
        {
            // Reset in finally so that a failed send can be tried again.
            _occupe = false;
        }
    }
}
