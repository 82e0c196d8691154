// CanalAideWebSocket.cs – Le canal de l'aide à distance en temps réel : la
// visionneuse reçoit les images de la fenêtre du membre dès que chacune est
// prête, ses clics sont renvoyés au poste du membre, et chacun apprend
// « c'est fini » (ou voit le masque) sans attendre la prochaine interrogation.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Le canal d'aide à distance sur une WebSocket ouverte vers le serveur.</summary>
internal sealed class CanalAideWebSocket
    : ICanalAide, IAsyncDisposable
{
    private readonly ClientWebSocket _ws;
    private readonly CancellationTokenSource _arret = new ();
    private readonly SemaphoreSlim _envoi = new (1, 1);
    /// <summary>
    /// 0 while open, 1 once ended; switched only through Interlocked so Fin is raised at most once.
    /// </summary>
    private int _fini;

    /// <summary>Une image de la fenêtre du membre, reçue en binaire.</summary>
    public event Action<byte[]>? ImageRecue;

    /// <summary>Le membre a masqué sa vue ; la raison est montrée telle quelle.</summary>
    public event Action<string>? MasqueRecu;

    /// <summary>Un clic de la visionneuse, en coordonnées relatives (de 0 à 1).</summary>
    public event Action<double, double>? ClicRecu;

    /// <summary>L'autre a rejoint la session : son nom.</summary>
    public event Action<string>? Presence;

    /// <summary>L'autre a quitté la session.</summary>
    public event Action? Depart;

    /// <summary>La session est terminée (« c'est fini » de l'autre, ou la connexion qui s'est tue). Une fois, quel que soit le chemin.</summary>
    public event Action<string>? Fin;

    public CanalAideWebSocket(ClientWebSocket ws) => _ws = ws;

    public void Demarrer() => _ = Ecouter();

    /// <summary>Une image par message binaire, le reste en texte JSON.</summary>
    private async Task Ecouter()
    {
        // 64 KiB per read; a longer message arrives in several reads and is pieced together in
        // message until EndOfMessage.
        var tampon = new byte[1 << 16];
        var message = new MemoryStream();
        try
        {
            while (_ws.State == WebSocketState.Open)
            {
                var r = await _ws.ReceiveAsync(new ArraySegment<byte>(tampon), _arret.Token);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                message.Write(tampon, 0, r.Count);
                if (r.EndOfMessage)
                {
                    var donnees = message.ToArray();
                    // The stream is reused for the next message.
                    message.SetLength(0);
                    // The type of the last fragment decides between image and JSON.
                    if (r.MessageType == WebSocketMessageType.Binary)
                    {
                        ImageRecue?.Invoke(donnees);
                    }
                    else
                    {
                        Lire(Encoding.UTF8.GetString(donnees));
                    }
                }
            }
            // Reached on a close from the server or when the state leaves Open; an empty close
            // description gets the default text.
            var raison = _ws.CloseStatusDescription;
            Terminer(string.IsNullOrEmpty(raison) ? "La session est terminée." : raison);
        }
        catch when (_arret.IsCancellationRequested)
        {
        }
        catch (Exception)
        {
            // A cancellation from DisposeAsync is silent; any other failure ends the session with
            // this reason.
            Terminer("La liaison avec le serveur est coupée.");
        }
    }

    private void Lire(string texte)
    {
        JsonNode? o;
        try
        {
            // Unreadable text is dropped; unknown types also fall through the switch without
            // effect.
            o = JsonNode.Parse(texte);
        }
        catch (JsonException)
        {
            return;
        }
        switch ((string?)o?["type"])
        {
            // A click lacking x or y is dropped; out-of-range values are pinned to the edge, e.g.
            // 1.3 becomes 1.
            case "clic" when o["x"] is JsonValue x && o["y"] is JsonValue y:
                ClicRecu?.Invoke(Math.Clamp((double)x, 0, 1), Math.Clamp((double)y, 0, 1));
                break;
            case "masque":
                MasqueRecu?.Invoke((string?)o["raison"] ?? "Vue masquée.");
                break;
            case "presence":
                Presence?.Invoke((string?)o["nom"] ?? "");
                break;
            case "depart":
                Depart?.Invoke();
                break;
            case "fin":
                Terminer((string?)o["raison"] ?? "La session est terminée.");
                break;
        }
    }

    private void Terminer(string raison)
    {
        // The first path to get here wins: server close, "fin" message, broken link or local
        // TerminerAsync.
        if (Interlocked.Exchange(ref _fini, 1) == 0)
        {
            Fin?.Invoke(raison);
        }
    }

    /// <summary>Un seul envoi à la fois : deux appels concurrents sur une même WebSocket la brisent.</summary>
    private async Task Envoyer(ArraySegment<byte> octets, WebSocketMessageType type)
    {
        // Sending on a channel that is no longer open is dropped without error.
        if (_ws.State != WebSocketState.Open)
        {
            return;
        }
        await _envoi.WaitAsync();
        try
        {
            // Always a whole message per call (endOfMessage true).
            await _ws.SendAsync(octets, type, true, _arret.Token);
        }
        catch when (_ws.State != WebSocketState.Open || _arret.IsCancellationRequested)
        {
        }
        finally
        {
            _envoi.Release();
        }
    }

    private Task EnvoyerJson(object o)
        => Envoyer(JsonSerializer.SerializeToUtf8Bytes(o), WebSocketMessageType.Text);

    /// <summary>Le membre envoie ce qu'il voit.</summary>
    public Task EnvoyerImageAsync(byte[] jpeg)
        => Envoyer(jpeg, WebSocketMessageType.Binary);

    /// <summary>Prévient l'autre que la vue est masquée, et pourquoi.</summary>
    public Task EnvoyerMasqueAsync(string raison)
        => EnvoyerJson(new { type = "masque", raison });

    /// <summary>Le clic que la visionneuse envoie est rejoué sur le poste du membre.</summary>
    public Task EnvoyerClicAsync(double x, double y)
        => EnvoyerJson(new { type = "clic", x = Math.Round(x, 4), y = Math.Round(y, 4) });

    /// <summary>« C'est fini », tout de suite — pas à la prochaine interrogation prévue.</summary>
    public async Task TerminerAsync(string raison)
    {
        // The reason travels in a "fin" message, so the other side gets it even though the close
        // description says only "fin".
        await EnvoyerJson(new { type = "fin", raison });
        Terminer(raison);
        if (_ws.State == WebSocketState.Open)
        {
            try
            {
                await _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "fin", CancellationToken.None);
            }
            catch (Exception)
            {
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Marks the end without raising Fin: disposing is not announced locally.
        Interlocked.Exchange(ref _fini, 1);
        if (_ws.State == WebSocketState.Open)
        {
            try
            {
                await _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "depart", CancellationToken.None);
            }
            catch (Exception)
            {
            }
        }
        // Cancelled only after the close, so the pending ReceiveAsync ends in the filtered catch
        // and Terminer is not called.
        _arret.Cancel();
        _ws.Dispose();
    }
}
