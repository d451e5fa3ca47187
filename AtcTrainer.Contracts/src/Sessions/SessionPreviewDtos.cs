/*
 * Records for previewing a session by code: seats with whether each is taken, and arrival,
 * departure and crossing counts.
 */
namespace AtcTrainer.Contracts.Sessions;

public record SessionPreviewRequest(string Code);

public record PreviewSeatDto(string SeatName, string Family, string TelephonyName, bool Taken);
public record PreviewTrafficDto(int Arrivals, int Departures, int Crossings);
