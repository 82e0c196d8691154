/*
 * Holds two fixed notices shown to players, one about the hardware fingerprint and one closing
 * remark, each passed through T.N.
 */
using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components.Grimoire;

public static class Textes
{
    /// <summary>
    /// Static readonly, so whatever T.N returns at first use of the class stays fixed for the life
    /// of the process.
    /// </summary>
    public static readonly string Empreinte = T.N("Pour garder les compétitions équitables, l'app enregistre une empreinte chiffrée de ton ordinateur. On ne peut pas retrouver ton matériel à partir de cette empreinte. Elle sert seulement à repérer les comptes partagés, achetés ou boostés.");

    public static readonly string PostScriptum = T.N("P.-S. On n'est pas dupes… on le voit si tu te fais booster ou si tu es un smurf :) Merci de respecter les règles du Clan Exemplaire ! Le Clan Exemplaire… où il fait bon vivre ! :)");
}
