namespace AtcTrainer.Web.Client.Shared;

/// <summary>Which axis a coordinate belongs to.</summary>
public enum CoordinateAxis { Latitude, Longitude }
