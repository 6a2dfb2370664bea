namespace LANNENIA.Rendering.Export;

/// <summary>
/// Units for DXF export coordinates.
/// </summary>
public enum DxfUnits
{
    /// <summary>Feet.</summary>
    Feet,
    /// <summary>Inches.</summary>
    Inches,
    /// <summary>Meters.</summary>
    Meters,
    /// <summary>Millimeters.</summary>
    Millimeters
}
