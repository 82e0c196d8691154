// Stand-in du client League of Legends : lancé à côté d'Aldanix, il écrit son lockfile dans
// le dossier donné et répond comme le client (voir ClientSimule.cs). Les commandes lues sur
// l'entrée standard font avancer la phase.
using ClientLol;

string dossier = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "client-lol");
int portJeu = args.Length > 1 ? int.Parse(args[1]) : 2999;
await using var client = await ClientSimule.DemarrerAsync(dossier, portJeu);
Console.WriteLine($"lockfile : {Path.Combine(dossier, "lockfile")} · client https://127.0.0.1:{client.Port}/ · partie https://127.0.0.1:{client.PortJeu}/");
Console.WriteLine("commandes : file, prete, selection, partie, fin, invitation, acceptent, q");
while (Console.ReadLine() is { } ligne && ligne.Trim() != "q")
    Console.WriteLine(client.Commande(ligne.Trim()));
