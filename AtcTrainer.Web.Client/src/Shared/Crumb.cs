namespace AtcTrainer.Web.Client.Shared;

/// <summary>One segment in <see cref="StackedBreadcrumb"/>'s parent chain — <c>Href</c> null means the current (non-linked) segment.</summary>
public sealed record Crumb(string Label, string? Href = null);
