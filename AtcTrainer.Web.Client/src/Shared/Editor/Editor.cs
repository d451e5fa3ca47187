namespace AtcTrainer.Web.Client.Shared.Editor;

/// <summary>What clicking the EDIT icon on the map is for.</summary>
public enum CloneTarget { None, Area, Airport }

/// <summary>Which library the registry shows: the curated library or the user's own build.</summary>
public enum LibraryTab { Curated, UserBuild }

/// <summary>Ownership flags carried by the registry dialogs' create/clone/update flows.</summary>
public interface IOwnershipFlags
{
    /// <summary>
    /// The create, clone and update dialogs carry these flags through to their requests.
    /// </summary>
    bool MakeBuiltIn { get; set; }

    bool MakeCurated { get; set; }
}

/// <summary>The library's entity kinds.</summary>
public enum LibraryKind
{
    /// <summary>
    /// Kinds map to server segments such as ground-layouts, not to enum names verbatim.
    /// </summary>
    Airports,
    Routes,
    Regions,
    Scenarios,
    AircraftTypes,
    Airlines,
    GroundLayouts,
}
