namespace AtcTrainer.Web.Client.Services;

/// <summary>Severity of a toast notification.</summary>
public enum ToastKind { Info, Success, Warning, Error }
