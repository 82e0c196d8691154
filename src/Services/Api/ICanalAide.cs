namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Le canal d'une session d'aide à distance, vu de ses deux bouts : le membre envoie ses
/// images et son masque, l'aidant ses clics ; chacun apprend la présence, le départ et la fin
/// de l'autre. Servi par le serveur (<see cref="CanalAideWebSocket"/>) ou sur ce poste
/// (<see cref="RelaisAideLocal"/>).
/// </summary>
public interface ICanalAide : IAsyncDisposable
{
	event Action<byte[]>? ImageRecue;
	event Action<string>? MasqueRecu;
	event Action<double, double>? ClicRecu;
	event Action<string>? Presence;
	event Action? Depart;
	event Action<string>? Fin;

	Task EnvoyerImageAsync(byte[] jpeg);
	Task EnvoyerMasqueAsync(string raison);
	Task EnvoyerClicAsync(double x, double y);
	Task TerminerAsync(string raison);
}
