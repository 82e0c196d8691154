/*
 * Declares immutable positional records that hold one snapshot of a cup competition's state, plus
 * a small record that pairs a division string with an optional tally.
 */
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api
{
    /// <summary>
    /// Record equality compares the list and dictionary members by reference, so two snapshots with
    /// equal contents in different collection instances are unequal; MinMains and VoteReady default
    /// to null and may be omitted.
    /// </summary>
    public sealed record EtatCompetitionCup(
        string Week,
        string WeekLabel,
        EntreeCup Entry,
        IReadOnlyList<MembreCup> Mains,
        IReadOnlyDictionary<string, string> Votes,
        MatchCourant Match,
        bool MatchOpen,
        IReadOnlyList<long> LineupIds,
        PlageEquipe TimeSlot,
        PigeEquipe Draw,
        IReadOnlyList<RemplacementCup> Subs,
        IReadOnlyList<MembreCup> Roster,
        ConvocationCup Live,
        bool TicketsRequired,
        IReadOnlyDictionary<string, IReadOnlyList<BilletEquipe>> TicketStatus,
        IReadOnlyList<string> Eligible,
        IReadOnlyList<GraceCup> Grace,
        IReadOnlyList<PerteCup> Lost,
        CreneauSaison Slot,
        IReadOnlyList<RangCup> Ranks,
        EloEquipe Elo,
        IReadOnlyDictionary<string, IReadOnlyList<PlanChangement>> SwitchPlans,
        IReadOnlyDictionary<string, int> Places,
        int? MinMains = null,
        VoteCupPret? VoteReady = null);

    /// <summary>
    /// Tally is nullable, so a missing count stays distinct from zero.
    /// </summary>
    public sealed record VoteCupPret(string Division, int? Tally);
}
