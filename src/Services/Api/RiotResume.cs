namespace garnevan.sydario.com.Services.Api
{
    // Identité Riot d'un joueur : un nom en clair plutôt que le PUUID.
    public sealed record RiotResume(string RiotId, string Puuid, string Serveur, bool Verifie);
}
