namespace garnevan.sydario.com.Services.Api
{
    /// <summary>Une clé et son nom.</summary>
    public sealed record CleNomDispo(string Cle, string Nom);

    /// <summary>
    /// L'état d'une Cup : sa clé, son nom, si elle est active, l'état de ses inscriptions et
    /// leur libellé, et si elle est à l'affiche.
    /// </summary>
    public sealed record EtatCup(string Cle, string Nom, bool Actif, string Inscriptions, string InscriptionsLibelle, bool ALAffiche);
}
