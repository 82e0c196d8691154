/*
 * Blazor component that loads a tournament match's videos and lets the user commit to recording
 * the match, withdraw, link a video URL, or pick a local file that is uploaded to YouTube and then
 * attached. Loading, committing, withdrawing and linking all go through Faire, which sets the busy
 * flag, clears messages, replaces _etat and resets the selected slot. The file upload runs its own
 * sequence: open a session with the API, send the file through EnvoiYoutube with progress reports,
 * finalize the session, then reload. Dispose cancels any upload still running.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Storage;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

public partial class VideosDuMatch : ComponentBase, IDisposable
{
    /// <summary>
    /// Cup, Tour and Idx together identify the match and form the reload key in
    /// OnParametersSetAsync.
    /// </summary>
    [Parameter, EditorRequired] public string Cup { get; set; } = "";
    [Parameter] public int Tour { get; set; }
    [Parameter] public int Idx { get; set; }
    [Inject] private NavigationSite Site { get; set; } = default!;
    [Inject] private IApiBriberix Api { get; set; } = default!;

    private VideosMatch? _etat;
    private bool _bientot;
    private bool _occupe;
    private string _place = "";
    private string _sorte = "match";
    private string _url = "";
    private int _partie = 1;
    private bool _qualite;
    private string? _erreur, _info;
    private EnvoiEnCours? _envoi;
    private CancellationTokenSource? _annuler;

    private static IReadOnlyList<(string Id, string Label)> Sortes => [
        ("match", T.X("Match")), ("coach", T.X("Version du coach")),
        ("joueur", T.X("Point de vue d'un joueur")), ("commentaire", T.X("Commentaires")),
    ];

    /// <summary>
    /// For an unknown id, FirstOrDefault yields a default tuple whose Label is null, so the raw id
    /// is shown, e.g. "drone" displays as "drone".
    /// </summary>
    private static string NomSorte(string s) => Sortes.FirstOrDefault(x => x.Id == s).Label ?? s;
    private static string NomPlace(string place)
    {
        var bouts = place.Split(':');
        // "b:adc" splits into team "b" and role "adc", giving "Équipe 2 — vue de l'ADC". Without
        // exactly one colon, the whole string is the role and the team is "a". Any team other than
        // "b" shows as Équipe 1.
        var (coal, p) = bouts.Length == 2 ? (bouts[0], bouts[1]) : ("a", place);
        var role = p switch
        {
            "auto" => T.X("caméra automatique"), "top" => T.X("vue du top"), "jungle" => T.X("vue du jungle"),
            "mid" => T.X("vue du mid"), "adc" => T.X("vue de l'ADC"), "support" => T.X("vue du support"), _ => p,
        };
        return T.F("{0} — {1}", coal == "b" ? T.X("Équipe 2") : T.X("Équipe 1"), role);
    }

    protected override async Task OnParametersSetAsync()
    {
        // on recharge quand on déroule un autre match, jamais pendant ses propres actions
        var cle = $"{Cup}/{Tour}/{Idx}";
        // A parent re-render with the same key is skipped, so the success message from the user's
        // last action is not wiped by a reload.
        if (_charge == cle) return;
        _charge = cle;
        await Faire(() => Api.VideosMatchAsync(Cup, Tour, Idx));
    }
    private string? _charge;

    private async Task Faire(Func<Task<VideosMatch>> action, string? succes = null)
    {
        _occupe = true; _erreur = null; _info = null;
        try
        {
            _etat = await action();
            // After each successful call, the selection moves to the first free slot, or becomes
            // empty when none is free.
            _place = _etat.PlacesLibres.FirstOrDefault() ?? "";
            _info = succes;
        }
        catch (ApiErreur erreur) when (erreur.Code == "bientot") { _bientot = true; }
        catch (ApiErreur erreur) { _erreur = erreur.Message; }
        finally { _occupe = false; }
    }

    private Task Engager() => Faire(() => Api.EnregistrerMatchAsync(Cup, Tour, Idx, _place),
        T.X("C'est noté : tu enregistres ce match. Lie ta vidéo ici quand elle est en ligne."));
    private Task Desister() => Faire(() => Api.AnnulerEnregistrementAsync(Cup, Tour, Idx), T.X("Engagement retiré."));

    private async Task Lier()
    {
        await Faire(() => Api.LierVideoAsync(Cup, Tour, Idx,
            new NouvelleVideo(_sorte, _partie, _url.Trim(), _qualite)), T.X("Vidéo liée au match. Merci !"));
        // The URL is cleared only on success, so a rejected link stays in the field for
        // correction.
        if (_erreur is null) _url = "";
    }

    private void Regarder(string url)
    {
        // Relative or malformed URLs are ignored. The launch task is not awaited.
        if (Uri.TryCreate(url, UriKind.Absolute, out var u))
            _ = Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(u);
    }

    /// <summary>Le fichier choisi s'envoie chez YouTube, puis son lien est lié au match.</summary>
    private async Task ChoisirFichier()
    {
        FileResult? choix;
        try
        {
            choix = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = T.X("La vidéo du match"),
                FileTypes = FilePickerFileType.Videos,
            });
        }
        catch (Exception e) { _erreur = e.Message; return; }
        // PickAsync returns null when the user closes the picker.
        if (choix is null) return; // choix annulé

        var taille = new FileInfo(choix.FullPath).Length;
        var type = EnvoiYoutube.TypeVideo(choix.FullPath);
        _occupe = true; _erreur = null; _info = null;
        _annuler = new CancellationTokenSource();
        try
        {
            var session = await Api.CommencerEnvoiVideoAsync(Cup, Tour, Idx,
                new DebutEnvoiVideo(_sorte, _partie, taille, type, _qualite));

            // The progress panel appears only once the session exists. StateHasChanged is needed
            // because the method is still awaiting.
            _envoi = new EnvoiEnCours { Nom = choix.FileName };
            StateHasChanged();
            var dernier = -1;
            var progression = new Progress<double>(p =>
            {
                _envoi.Progression = p;
                // Renders only when the whole percent changes, so reports of 0.503 and 0.507 both
                // give 50 and cause one render. InvokeAsync is used because the callback may run
                // off the renderer's context.
                if ((int)(p * 100) != dernier) { dernier = (int)(p * 100); _ = InvokeAsync(StateHasChanged); }
            });

            var id = await EnvoiYoutube.EnvoyerAsync(session.Url, choix.FullPath, type, progression, _annuler.Token);
            var envoyee = await Api.TerminerEnvoiVideoAsync(session.Id, id);
            _info = T.F("Vidéo envoyée sur la chaîne et liée au match : {0}", envoyee.Url);
            // The reload bypasses Faire, so _place is not reset here.
            _etat = await Api.VideosMatchAsync(Cup, Tour, Idx);
        }
        catch (OperationCanceledException) { _info = T.X("Envoi arrêté."); }
        catch (ApiErreur erreur) when (erreur.Code == "bientot") { _bientot = true; }
        catch (Exception e) when (e is ApiErreur or InvalidOperationException or IOException) { _erreur = e.Message; }
        finally { _occupe = false; _envoi = null; }
    }

    /// <summary>
    /// Cancelling the token makes an upload in progress end through OperationCanceledException.
    /// </summary>
    public void Dispose() => _annuler?.Cancel();

    private sealed class EnvoiEnCours
    {
        public required string Nom { get; init; }
        public double Progression { get; set; }
    }
}
