namespace garnevan.sydario.com.Services.Api
{
    // Une ligne de la charte des paliers.
    public sealed record RangReference(string Palier, string Division, string Texte);
}
