/*
 * Renders the clone dialog for one library item while the shared clone model reports it is open,
 * and renders nothing otherwise. Every dialog field is read from the model on each render, and the
 * chosen target is written back into the model through a callback. The dialog's body is a preview
 * built for the model's library kind: a map plus a table for airports, routes and regions, and a
 * short paragraph for the other kinds. Before the model is closed or told the clone succeeded, the
 * host awaits cleanup of the last captured preview map and then drops its reference to it.
 */
using AtcTrainer.Contracts.Airports;
using AtcTrainer.Contracts.Library;
using AtcTrainer.Web.Client.Shared.Editor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AtcTrainer.Web.Client.Shared.Editor;

public class LibraryCloneHost : ComponentBase
{
    /// <summary>
    /// The model is read on every render without a null check, so it must be set before the first
    /// render.
    /// </summary>
    [Parameter, EditorRequired]
    public LibraryCloneModel Clone { get; set; } = null!;

    /// <summary>
    /// Set by the reference capture in AddPreviewMap whenever a map renders, so it holds only the
    /// latest map instance; it stays null for kinds that render no map.
    /// </summary>
    private LibraryPreviewMap? previewMapRef;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty render tree removes the dialog, and any preview map inside it, from the page.
        if (!Clone.IsOpen)
        {
            return;
        }

        builder.OpenComponent<LibraryCloneDialog>(0);
        builder.AddComponentParameter(1, "Title", Clone.Title);
        builder.AddComponentParameter(2, "SourceAreaLabel", Clone.SourceLabel);
        builder.AddComponentParameter(3, "TargetOptions", Clone.TargetOptions);
        builder.AddComponentParameter(4, "TargetLabel", Clone.TargetLabel);
        builder.AddComponentParameter(5, "EmptyTargetMessage", Clone.EmptyTargetMessage);
        builder.AddComponentParameter(6, "SelectedTargetId", Clone.TargetId);
        // The dialog reports a new target choice here and the callback stores it in the model;
        // because the callback's receiver is this component, the host re-renders afterwards and
        // the new TargetId flows back down as SelectedTargetId.
        builder.AddComponentParameter(7, "SelectedTargetIdChanged",
            EventCallback.Factory.Create<Guid?>(this, (Guid? id) => { Clone.TargetId = id; }));
        builder.AddComponentParameter(8, "IsLoadingPreview", Clone.LoadingPreview);
        builder.AddComponentParameter(9, "CloneError", Clone.Error);
        // Cancel and success go through the host's own wrappers rather than straight to the model,
        // so the preview map is cleaned up first.
        builder.AddComponentParameter(10, "OnCancel", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddComponentParameter(11, "OnCloneSucceeded", EventCallback.Factory.Create(this, SucceededAsync));
        // The cast picks the delegate type for the method group, so the dialog calls the model's
        // confirm method directly.
        builder.AddComponentParameter(12, "OnConfirmClone", (Func<Task<string?>>)Clone.ConfirmAsync);
        // BuildPreview runs when the dialog renders its child content, so the preview reads the
        // model's data at that moment.
        builder.AddAttribute(13, "ChildContent", (RenderFragment)BuildPreview);
        builder.CloseComponent();
    }

    private void BuildPreview(RenderTreeBuilder content)
    {
        // Each case uses its own range of sequence numbers (14–33, 34–58, 59–73, 74–79, 80–84,
        // 85–89, 90–94), so frames from one kind are never matched against another kind's frames
        // when the kind changes.
        switch (Clone.Kind)
        {
            case LibraryKind.Airports:
                // The map takes sequence numbers 14 to 17, which is why the table starts at 19.
                AddPreviewMap(content, 14, "Runways", Clone.AirportRunways);
                content.OpenElement(19, "table");
                content.AddAttribute(20, "class", "library-clone-content-table");
                content.AddMarkupContent(21, "<caption class=\"visually-hidden\">Runways</caption>");
                content.AddMarkupContent(22, "<thead><tr><th scope=\"col\">Runway</th><th scope=\"col\">Surface</th><th scope=\"col\">Width</th></tr></thead>");
                content.OpenElement(23, "tbody");
                // Until the airport preview is loaded, the fallback empty list leaves the table
                // with headers and an empty body.
                foreach (var runway in Clone.PreviewAirport?.Runways ?? new List<RunwayDto>())
                {
                    content.OpenElement(24, "tr");
                    content.OpenElement(25, "td");
                    content.AddContent(26, runway.End1Designator);
                    // Example: ends "09" and "27" show as "09 / 27"; a runway with no second end
                    // shows just "09".
                    content.AddContent(27, runway.End2Designator is { } end2 ? " / " + end2 : "");
                    content.CloseElement();
                    content.OpenElement(29, "td");
                    content.AddContent(30, runway.Surface);
                    content.CloseElement();
                    content.OpenElement(32, "td");
                    // The "0" format rounds to whole metres, so a width of 45.7 shows as "46 m"; a
                    // missing width shows a dash.
                    content.AddContent(33, runway.WidthM is { } width ? $"{width:0} m" : "—");
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();
                break;

            case LibraryKind.Routes:
                AddPreviewMap(content, 34, "RoutePoints", Clone.RoutePoints);
                content.OpenElement(39, "table");
                content.AddAttribute(40, "class", "library-clone-content-table");
                content.AddMarkupContent(41, "<caption class=\"visually-hidden\">Route legs</caption>");
                content.AddMarkupContent(42, "<thead><tr><th scope=\"col\">#</th><th scope=\"col\">Role</th><th scope=\"col\">Name</th><th scope=\"col\">Altitude constraint</th><th scope=\"col\">Speed constraint</th></tr></thead>");
                content.OpenElement(43, "tbody");
                foreach (var leg in Clone.PreviewRoute?.Legs ?? new List<LibraryRouteLegPreviewDto>())
                {
                    content.OpenElement(44, "tr");
                    content.OpenElement(45, "td");
                    // The # column shows Sequence plus one, so a leg with Sequence 0 is listed as
                    // 1.
                    content.AddContent(46, leg.Sequence + 1);
                    content.CloseElement();
                    content.OpenElement(48, "td");
                    content.AddContent(49, leg.Role);
                    content.CloseElement();
                    content.OpenElement(51, "td");
                    content.AddContent(52, leg.Name ?? "—");
                    content.CloseElement();
                    content.OpenElement(54, "td");
                    // The altitude and speed cells share the model's ConstraintText helper and
                    // differ only in the values and the unit suffix passed in.
                    content.AddContent(55, LibraryCloneModel.ConstraintText(leg.AltitudeConstraintKind, leg.AltitudeConstraintFt, leg.AltitudeConstraintMaxFt, " ft"));
                    content.CloseElement();
                    content.OpenElement(57, "td");
                    content.AddContent(58, LibraryCloneModel.ConstraintText(leg.SpeedConstraintKind, leg.SpeedConstraintKt, leg.SpeedConstraintMaxKt, " kt"));
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();
                break;

            case LibraryKind.Regions:
                AddPreviewMap(content, 59, "Region", Clone.RegionShape);
                content.OpenElement(64, "table");
                content.AddAttribute(65, "class", "library-clone-content-table");
                content.AddMarkupContent(66, "<caption class=\"visually-hidden\">Region points</caption>");
                content.AddMarkupContent(67, "<thead><tr><th scope=\"col\">#</th><th scope=\"col\">Point</th></tr></thead>");
                content.OpenElement(68, "tbody");
                foreach (var point in Clone.PreviewRegion?.Points ?? new List<LibraryRegionPointPreviewDto>())
                {
                    content.OpenElement(69, "tr");
                    content.OpenElement(70, "td");
                    content.AddContent(71, point.Sequence + 1);
                    content.CloseElement();
                    content.OpenElement(72, "td");
                    content.AddContent(73, point.Name);
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();
                break;

            case LibraryKind.Scenarios:
                content.OpenElement(74, "p");
                content.AddContent(75, "Duration: ");
                // While no scenario preview is loaded this adds a null value, which renders as
                // nothing between "Duration: " and " min".
                content.AddContent(76, Clone.PreviewScenario?.DurationMinutes);
                content.AddContent(77, " min");
                content.CloseElement();
                content.AddMarkupContent(79, "<p class=\"field-hint\">Cloning (or updating) a scenario also clones or reuses every route, region, aircraft type and airline it references.</p>");
                break;

            case LibraryKind.AircraftTypes:
                content.OpenElement(80, "p");
                content.OpenElement(81, "strong");
                content.AddContent(82, Clone.PreviewAircraftType?.Code);
                content.CloseElement();
                content.AddMarkupContent(83, " — ");
                content.AddContent(84, Clone.PreviewAircraftType?.Name);
                content.CloseElement();
                break;

            case LibraryKind.Airlines:
                content.OpenElement(85, "p");
                content.OpenElement(86, "strong");
                content.AddContent(87, Clone.PreviewAirline?.IcaoCode);
                content.CloseElement();
                content.AddMarkupContent(88, " — ");
                content.AddContent(89, Clone.PreviewAirline?.AirlineName);
                content.CloseElement();
                break;

            // Every kind not listed above falls here and is shown as a ground layout; if that
            // preview is null, the count and ICAO code are blank.
            default:
                content.OpenElement(90, "p");
                content.AddContent(91, Clone.PreviewGroundLayout?.ShapeCount);
                content.AddContent(92, " shape(s), for airport ");
                content.AddContent(93, Clone.PreviewGroundLayout?.SourceAirportIcao);
                content.AddContent(94, ".");
                content.CloseElement();
                break;
        }
    }

    /// <summary>
    /// The map uses four consecutive sequence numbers starting at sequence; parameterName picks
    /// which map parameter receives value, for example "Runways" for airports, and the height is
    /// fixed at 280px.
    /// </summary>
    private void AddPreviewMap(RenderTreeBuilder content, int sequence, string parameterName, object? value)
    {
        content.OpenComponent<LibraryPreviewMap>(sequence);
        content.AddComponentParameter(sequence + 1, parameterName, value);
        content.AddComponentParameter(sequence + 2, "Height", "280px");
        // The capture overwrites previewMapRef with each map instance created, so cleanup later
        // targets the most recent map.
        content.AddComponentReferenceCapture(sequence + 3, reference => previewMapRef = (LibraryPreviewMap)reference);
        content.CloseComponent();
    }

    /// <summary>
    /// Cleanup is awaited before the model's Close runs, so the map's cleanup finishes before the
    /// dialog is told to close.
    /// </summary>
    private async Task CloseAsync()
    {
        await CleanUpPreviewMapAsync();
        Clone.Close();
    }

    private async Task SucceededAsync()
    {
        await CleanUpPreviewMapAsync();
        await Clone.SucceededAsync();
    }

    /// <summary>
    /// Does nothing when no map was captured; clearing the field afterwards stops the same map
    /// instance from being cleaned up twice.
    /// </summary>
    private async Task CleanUpPreviewMapAsync()
    {
        if (previewMapRef is not null)
        {
            await previewMapRef.CleanupAsync();
            previewMapRef = null;
        }
    }
}
