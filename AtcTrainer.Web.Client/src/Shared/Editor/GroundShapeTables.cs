/*
 * Renders the ground layout's shapes as up to three tables, each built from one pass over
 * Session.Shapes that keeps every shape paired with its position in that full list. Pavement,
 * taxiway and marking shapes go into a collapsible apron section, parking stands into a
 * collapsible stands section, and hold-short bars and runway exits into a plain table; shapes of
 * any other kind appear in none of them. Every delete, rename, heading and runway edit hands that
 * full-list position back to the session. Each handler is created with this component as receiver,
 * so the tables rebuild from the changed list once the handler finishes.
 */
using System.Linq;
using AtcTrainer.Contracts.Ground;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>The ground layout's shape tables, split into three sections for easier navigation:
/// apron/taxiway shapes (name, points, delete), parking stands (editable name/heading, type and
/// classes shown only), and hold-short/runway-exit bars (editable runway, points, delete).</summary>
public class GroundShapeTables : ComponentBase
{
    /// <summary>The shared airport editing workspace; this lets you see/edit/remove the saved list of shapes.
    /// Points are read-only here.</summary>
    [Parameter, EditorRequired] public GroundEditSession Session { get; set; } = null!;

    /// <summary>
    /// Runs on every render, and the three lists are rebuilt from Session.Shapes each time, so row
    /// positions are current again after a delete shifts later shapes down by one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // apron/taxiway + buildings -> Apron expander; stands -> Stands; bars + runway exits -> Bars table
        var airport = Session.Shapes.Select((s, i) => (s, i))
            .Where(x => x.s.Kind is GroundShapeKind.Pavement or GroundShapeKind.Taxiway or GroundShapeKind.Marking).ToList();
        // Select((s, i) => (s, i)) runs before Where, so i is the shape's index in the whole
        // Session.Shapes list, not its row number; with shapes [Taxiway, ParkingStand], the only
        // stand row gets idx 1.
        var stands = Session.Shapes.Select((s, i) => (s, i)).Where(x => x.s.Kind == GroundShapeKind.ParkingStand).ToList();
        // Hold-short bars and runway exits share one table because both carry a runway name that
        // is edited inline below.
        var bars = Session.Shapes.Select((s, i) => (s, i)).Where(x => x.s.Kind is GroundShapeKind.HoldShort or GroundShapeKind.RunwayExit).ToList();

        // A section with no matching shapes emits no markup at all, not even an empty expander.
        if (airport.Count > 0)
        {
            // The details element starts collapsed because no open attribute is set; its summary
            // shows the row count, e.g. "Apron / taxiway shapes (3)".
            __builder.OpenElement(0, "details");
            __builder.AddAttribute(1, "class", "gl-shape-expander");
            __builder.OpenElement(2, "summary");
            __builder.AddContent(3, "Apron / taxiway shapes (");
            __builder.AddContent(4, airport.Count);
            __builder.AddContent(5, ")");
            __builder.CloseElement();
            __builder.AddMarkupContent(6, "\n        ");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "table-scroll");
            __builder.OpenElement(9, "table");
            __builder.AddAttribute(10, "class", "gl-shape-table");
            __builder.AddMarkupContent(11, "<caption class=\"visually-hidden\">Apron and taxiway shapes</caption>\n                ");
            __builder.AddMarkupContent(12, "<thead><tr><th scope=\"col\">Shape</th><th scope=\"col\">Name</th><th scope=\"col\">Points</th><th scope=\"col\"><span class=\"visually-hidden\">Actions</span></th></tr></thead>\n                ");
            __builder.OpenElement(13, "tbody");
            // The sequence numbers inside the loop repeat for every row and rows carry no key, so
            // the renderer matches rows by their order in the list.
            foreach (var (s, idx) in airport)
            {
                __builder.OpenElement(14, "tr");
                __builder.OpenElement(15, "td");
                __builder.AddContent(16, s.Kind);
                __builder.CloseElement();
                __builder.AddMarkupContent(17, "\n                            ");
                __builder.OpenElement(18, "td");
                // A null, empty or whitespace-only name shows an em dash instead of a blank cell.
                __builder.AddContent(19, string.IsNullOrWhiteSpace(s.Name) ? "—" : s.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(20, "\n                            ");
                __builder.OpenElement(21, "td");
                // Only the vertex count is shown; the points themselves are not editable here.
                __builder.AddContent(22, s.Vertices.Count);
                __builder.CloseElement();
                __builder.AddMarkupContent(23, "\n                            ");
                __builder.OpenElement(24, "td");
                __builder.OpenElement(25, "button");
                __builder.AddAttribute(26, "type", "button");
                __builder.AddAttribute(27, "class", "btn btn-sm btn-danger");
                // The label numbers the shape by its full-list index plus one, so the first
                // taxiway in this table reads "shape 4" if three other shapes precede it in
                // Session.Shapes.
                __builder.AddAttribute(28, "aria-label", $"Delete {s.Kind} shape {idx + 1}");
                // The foreach deconstruction gives each iteration its own idx, so each button's
                // lambda removes the shape for its own row rather than the last row's.
                __builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Session.RemoveShapeAsync(idx)));
                __builder.AddContent(30, "Delete");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Four closes end tbody, table, the scroll div and the details element, in that order.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        if (stands.Count > 0)
        {
            __builder.OpenElement(31, "details");
            __builder.AddAttribute(32, "class", "gl-shape-expander");
            __builder.OpenElement(33, "summary");
            __builder.AddContent(34, "Parking stands (");
            __builder.AddContent(35, stands.Count);
            __builder.AddContent(36, ")");
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\n        ");
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", "table-scroll");
            __builder.OpenElement(40, "table");
            __builder.AddAttribute(41, "class", "gl-shape-table");
            __builder.AddMarkupContent(42, "<caption class=\"visually-hidden\">Parking stands</caption>\n                ");
            __builder.AddMarkupContent(43, "<thead><tr><th scope=\"col\">Stand</th><th scope=\"col\">Type</th><th scope=\"col\">Heading</th><th scope=\"col\">Classes</th><th scope=\"col\"><span class=\"visually-hidden\">Actions</span></th></tr></thead>\n                ");
            __builder.OpenElement(44, "tbody");
            // Stands use the same full-list idx as the apron rows, so name and heading edits reach
            // the right shape even when shapes of other kinds sit between stands.
            foreach (var (s, idx) in stands)
            {
                __builder.OpenElement(45, "tr");
                __builder.OpenElement(46, "td");
                __builder.OpenElement(47, "input");
                __builder.AddAttribute(48, "class", "input gl-runway-inline");
                // The value is written one way from s.Name; the change event fires when the user
                // commits the edit, and the text, or null when the event carries no value, goes to
                // SetStandNameAsync.
                __builder.AddAttribute(49, "value", s.Name);
                // The 12-character cap is enforced only by the browser input.
                __builder.AddAttribute(50, "maxlength", "12");
                __builder.AddAttribute(51, "aria-label", $"Stand {idx + 1} identifier");
                __builder.AddAttribute(52, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Session.SetStandNameAsync(idx, e.Value?.ToString())));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(53, "\n                            ");
                __builder.OpenElement(54, "td");
                // Only a null StandType becomes a dash; an empty string is shown as is, unlike the
                // name and classes cells.
                __builder.AddContent(55, s.StandType ?? "—");
                __builder.CloseElement();
                __builder.AddMarkupContent(56, "\n                            ");
                __builder.OpenElement(57, "td");
                __builder.OpenElement(58, "input");
                __builder.AddAttribute(59, "class", "input gl-runway-inline");
                // The number type with min 0 and max 359 only steers the browser's spinner and
                // validation; the handler still receives the raw string, not a number.
                __builder.AddAttribute(60, "type", "number");
                __builder.AddAttribute(61, "min", "0");
                __builder.AddAttribute(62, "max", "359");
                __builder.AddAttribute(63, "value", (object)s.HeadingDeg);
                __builder.AddAttribute(64, "aria-label", $"Stand {idx + 1} heading");
                __builder.AddAttribute(65, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Session.SetStandHeadingAsync(idx, e.Value?.ToString())));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(66, "\n                            ");
                __builder.OpenElement(67, "td");
                // Aircraft classes are display-only; a null or whitespace value shows an em dash.
                __builder.AddContent(68, string.IsNullOrWhiteSpace(s.AircraftClasses) ? "—" : s.AircraftClasses);
                __builder.CloseElement();
                __builder.AddMarkupContent(69, "\n                            ");
                __builder.OpenElement(70, "td");
                __builder.OpenElement(71, "button");
                __builder.AddAttribute(72, "type", "button");
                __builder.AddAttribute(73, "class", "btn btn-sm btn-danger");
                // The label falls back to idx + 1 only when Name is null; with Name "A12" it reads
                // "Delete stand A12", with no name and idx 4 it reads "Delete stand 5".
                __builder.AddAttribute(74, "aria-label", "Delete stand " + (s.Name ?? (idx + 1).ToString()));
                __builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Session.RemoveShapeAsync(idx)));
                __builder.AddContent(76, "Delete");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Unlike the other two sections, bars are not wrapped in a collapsible details element, so
        // this table is always visible when any bar or exit exists.
        if (bars.Count > 0)
        {
            __builder.OpenElement(77, "div");
            __builder.AddAttribute(78, "class", "table-scroll");
            __builder.OpenElement(79, "table");
            __builder.AddAttribute(80, "class", "gl-shape-table");
            __builder.AddMarkupContent(81, "<caption class=\"visually-hidden\">Hold-short bars and runway exits</caption>\n            ");
            __builder.AddMarkupContent(82, "<thead><tr><th scope=\"col\">Shape</th><th scope=\"col\">Name</th><th scope=\"col\">Runway</th><th scope=\"col\">Points</th><th scope=\"col\"><span class=\"visually-hidden\">Actions</span></th></tr></thead>\n            ");
            __builder.OpenElement(83, "tbody");
            foreach (var (b, idx) in bars)
            {
                __builder.OpenElement(84, "tr");
                __builder.OpenElement(85, "td");
                __builder.AddContent(86, b.Kind);
                __builder.CloseElement();
                __builder.AddMarkupContent(87, "\n                        ");
                __builder.OpenElement(88, "td");
                __builder.AddContent(89, string.IsNullOrWhiteSpace(b.Name) ? "—" : b.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(90, "\n                        ");
                __builder.OpenElement(91, "td");
                __builder.OpenElement(92, "input");
                __builder.AddAttribute(93, "class", "input gl-runway-inline");
                // RunwayName is shown one way, and the 7-character cap applies only to typing in
                // the browser.
                __builder.AddAttribute(94, "value", b.RunwayName);
                __builder.AddAttribute(95, "maxlength", "7");
                __builder.AddAttribute(96, "aria-label", $"{b.Kind} runway");
                // Runway edits go through SetShapeRunway with the full-list idx; the handler is
                // still wrapped with this as receiver, so the table re-renders afterwards.
                __builder.AddAttribute(97, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Session.SetShapeRunway(idx, e.Value?.ToString())));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(98, "\n                        ");
                __builder.OpenElement(99, "td");
                __builder.AddContent(100, b.Vertices.Count);
                __builder.CloseElement();
                __builder.AddMarkupContent(101, "\n                        ");
                __builder.OpenElement(102, "td");
                __builder.OpenElement(103, "button");
                __builder.AddAttribute(104, "type", "button");
                __builder.AddAttribute(105, "class", "btn btn-sm btn-danger");
                // Here the label uses the kind's name plus the full-list position, e.g. "Delete
                // HoldShort 3".
                __builder.AddAttribute(106, "aria-label", $"Delete {b.Kind} {idx + 1}");
                __builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Session.RemoveShapeAsync(idx)));
                __builder.AddContent(108, "Delete");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Only three closes here, for tbody, table and the scroll div, because this section
            // has no details wrapper.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
