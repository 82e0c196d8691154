using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using static garnevan.sydario.com.Services.T;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>Le chat en ligne, relié au salon du serveur Discord.</summary>
[Route("/chat")]
public partial class ChatPage
{
    /// <summary>Les messages, ancien en haut, pour lire dans l'ordre.</summary>
    private readonly List<MessageChat> _messages = [];
    private string _texte = "";
    private int _enLigne;
    private CancellationTokenSource? _arret;

    private string SousTitre => F("{0} en ligne", _enLigne);

    protected override async Task ChargerAsync()
    {
        FilChat fil = await Api.ChatAsync(null);
        _messages.Clear();
        Mettre(fil);
        // ChargerAsync clears and reloads the list on each run, but the polling loop must start
        // only once, or each reload would add another timer.
        if (_arret is null) { _arret = new(); _ = Relire(_arret.Token); }
    }

    /// <summary>Ajoute au fil les nouveaux messages, sans doublon, et retire ceux qui ont été supprimés.</summary>
    private void Mettre(FilChat fil)
    {
        _enLigne = fil.EnLigne;
        if (fil.Retires is { Count: > 0 })
            _messages.RemoveAll(m => fil.Retires.Contains(m.Id));
        foreach (MessageChat m in fil.Messages)
            if (!_messages.Any(x => x.Id == m.Id)) _messages.Add(m);
        // Keeps the newest 300 by dropping from the front, e.g. 320 messages lose the oldest 20.
        if (_messages.Count > 300) _messages.RemoveRange(0, _messages.Count - 300);
    }

    /// <summary>Relit les nouveaux messages pour que la page bouge seule, sans recharger.</summary>
    private async Task Relire(CancellationToken arret)
    {
        using PeriodicTimer minuteur = new(TimeSpan.FromSeconds(4));
        try
        {
            while (await minuteur.WaitForNextTickAsync(arret))
            {
                try
                {
                    // Asks only for messages after the newest one held. With an empty list it
                    // passes null and gets the whole thread.
                    FilChat fil = await Api.ChatAsync(_messages.Count > 0 ? _messages[^1].Id : null);
                    // The timer resumes outside the renderer, so the update and redraw go through
                    // InvokeAsync.
                    await InvokeAsync(() => { Mettre(fil); StateHasChanged(); });
                }
                catch (ApiErreur) { }
            }
        }
        catch (OperationCanceledException) { }
    }

    private async Task Envoyer()
    {
        string texte = _texte.Trim();
        if (texte.Length == 0) return;
        if (await Agir(() => Api.EcrireChatAsync(texte)))
        {
            _texte = "";
            try { Mettre(await Api.ChatAsync(_messages.Count > 0 ? _messages[^1].Id : null)); }
            catch (ApiErreur) { }
        }
    }

    /// <summary>Le pseudo tiré du chemin de profil de l'auteur, s'il en désigne un.</summary>
    private static string? Profil(string? chemin) =>
        chemin is { Length: > 1 } c && c.StartsWith('/') && !c[1..].Contains('/') ? c[1..] : null;

    public override void Dispose()
    {
        // Cancelling ends WaitForNextTickAsync with OperationCanceledException, which stops the
        // loop quietly.
        _arret?.Cancel(); _arret?.Dispose();
        base.Dispose();
    }
}
