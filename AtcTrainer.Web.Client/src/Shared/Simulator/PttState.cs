namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>Push-to-talk lifecycle.</summary>
public enum PttState { Idle, Recording, Processing }
