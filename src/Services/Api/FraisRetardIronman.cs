/*
 * Immutable record pairing an integer Cents value with an optional timestamp Des.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record FraisRetardIronman(int Cents, DateTimeOffset? Des);
