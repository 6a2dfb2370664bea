// Stand-in for the Syncfusion.Windows.Shared namespace: LANNENIA imports it
// (ViewModels/MaterialCompositeControl.cs) without using any of its types, so it only has to exist.
namespace Syncfusion.Windows.Shared
{
    /// <summary>Marks this assembly as the Syncfusion stand-in.</summary>
    public static class StandIn
    {
        public const string Description = "Stand-in for Syncfusion WPF/PDF written from LANNENIA's callers.";
    }
}
