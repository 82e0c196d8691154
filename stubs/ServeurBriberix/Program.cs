// Stand-in du serveur BRIBERIX : lancé à côté d'Aldanix (ALDANIX_API=http://127.0.0.1:PORT/api/app/v1/),
// il sert jusqu'à Ctrl+C. Voir Serveur.cs et Monde.cs.
using ServeurBriberix;

string urls = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5090";
await using var serveur = await Serveur.DemarrerAsync(urls);
Console.WriteLine($"BRIBERIX : {serveur.Adresse}");
Console.WriteLine($"comptes semés (mot de passe « {Monde.MotDePasseSeme} ») : {string.Join(", ", serveur.Monde.Membres.Select(m => m.Courriel))}");
await serveur.Fini;
