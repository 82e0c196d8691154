/*
 * A fixed list of Quebec city names followed by administrative region names, exposed as one static
 * array for a place field to suggest from.
 */
namespace garnevan.sydario.com.Components.Grimoire;

// Suggestions seulement : le champ accepte un lieu ou une région libres.
public static class LieuxQc
{
    /// <summary>
    /// Readonly fixes only the array reference; any caller can still overwrite individual entries.
    /// </summary>
    public static readonly string[] Suggestions =
    [
        "Montréal", "Québec", "Laval", "Gatineau", "Longueuil", "Sherbrooke", "Lévis",
        "Saguenay", "Trois-Rivières", "Terrebonne", "Saint-Jean-sur-Richelieu", "Repentigny",
        "Drummondville", "Saint-Jérôme", "Granby", "Rimouski", "Shawinigan", "Rouyn-Noranda",
        "Victoriaville", "Joliette", "Sept-Îles", "Val-d'Or", "Alma", "Baie-Comeau",
        "Bas-Saint-Laurent", "Saguenay–Lac-Saint-Jean", "Capitale-Nationale", "Mauricie",
        "Estrie", "Outaouais", "Abitibi-Témiscamingue", "Côte-Nord", "Nord-du-Québec",
        "Gaspésie–Îles-de-la-Madeleine", "Chaudière-Appalaches", "Lanaudière", "Laurentides",
        "Montérégie", "Centre-du-Québec",
    ];
}
