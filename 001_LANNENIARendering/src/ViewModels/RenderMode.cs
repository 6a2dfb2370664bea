namespace LANNENIA.Rendering.ViewModels;

/// <summary>
/// Render mode options.
/// </summary>
public enum RenderMode
{
    /// <summary>
    /// Members are solid only, with no wireframe overlay.
    /// </summary>
    Solid,
    SolidWithWireframe,
    /// <summary>
    /// Edges only, with no filled faces.
    /// </summary>
    Wireframe
}
