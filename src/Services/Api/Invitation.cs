namespace garnevan.sydario.com.Services.Api;

/// <summary>Invitation dans la boîte (<c>Invitations.md</c>).</summary>
public sealed record Invitation(string Id, string Sorte, OrganisationResume De, string? Message, DateTimeOffset? CreeLe, DateTimeOffset? ExpireLe);
