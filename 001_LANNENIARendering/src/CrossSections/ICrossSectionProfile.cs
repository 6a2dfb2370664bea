using System.Windows.Media.Media3D;

namespace LANNENIA.Rendering.CrossSections;

/// <summary>
/// Interface for cross-section profiles that can be used to generate 3D meshes for tower members.
/// </summary>
public interface ICrossSectionProfile
{
    /// <summary>
    /// Material properties of the cross-section.
    /// </summary>
    LANNENIA.Core.Models.Material Material { get; }

    /// <summary>
    /// Number of sub-elements that make up this profile.
    /// For angles and flat bars, this is 1.
    /// For round bars, this is the total number of angle sub-elements being used to approximate the round bar.
    /// </summary>
    int NumberOfElements { get; }

    /// <summary>
    /// Gets the unit system used in this profile.
    /// </summary>
    LANNENIA.Core.Enums.UnitSystem Units { get; }

    /// <summary>
    /// Gets the outline vertices of the cross-section in 2D plane (local coordinates).
    /// These vertices are used to create the outer surface of the 3D mesh.
    /// </summary>
    /// <returns>Collection of 2D points defining the cross-section outline.</returns>
    Point2D[] GetOutlineVertices();

    /// <summary>
    /// Gets the inner holes of the cross-section (if any).
    /// Returns empty collection if no inner structures exist.
    /// </summary>
    Point2D[] GetInnerVertices();

    /// <summary>
    /// Gets the centroid (center of mass) of the cross-section.
    /// </summary>
    /// <returns>2D point representing the centroid.</returns>
    Point2D GetCentroid();

    /// <summary>
    /// Gets the bounding box dimensions of the cross-section.
    /// </summary>
    /// <returns>Width (X) and height (Y) of the bounding box.</returns>
    (double Width, double Height) GetBoundingBox();

    /// <summary>
    /// Calculates the section properties of this cross-section.
    /// </summary>
    /// <returns>Section properties including area, moments of inertia, and radii of gyration.</returns>
    SectionProperties CalculateSectionProperties();

    /// <summary>
    /// Applies a local 2D rotation about the section's centroid without altering
    /// vertex count/order.
    /// </summary>
    /// <param name="rotationDegrees">Rotation angle in degrees (CCW positive in XY).</param>
    /// <returns>New array of 2D points rotated about the centroid.</returns>
    Point2D[] GetRotatedVertices(double rotationDegrees);

    /// <summary>
    /// Creates a 3D extruded mesh from the cross-section between two 3D points.
    /// </summary>
    /// <param name="startPoint">Starting point in 3D space.</param>
    /// <param name="endPoint">Ending point in 3D space.</param>
    /// <param name="rotationDegrees">Rotation of the section in degrees.</param>
    /// <returns>MeshGeometry3D representing the extruded section.</returns>
    MeshGeometry3D CreateExtrudedMesh(Point3D startPoint, Point3D endPoint, double rotationDegrees = 0);

    /// <summary>
    /// Creates a 3D extruded mesh from the cross-section between two 3D points.
    /// </summary>
    /// <param name="startPoint">Starting point in 3D space.</param>
    /// <param name="endPoint">Ending point in 3D space.</param>
    /// <param name="rotationDegrees">Rotation of the section in degrees.</param>
    /// <param name="desiredPlanRadialAzimuthDeg">
    /// Azimuth of the outward radial used for plan alignment.
    /// </param>
    /// <returns>MeshGeometry3D representing the extruded section.</returns>
    MeshGeometry3D CreateExtrudedMesh(Point3D startPoint, Point3D endPoint, double rotationDegrees, double desiredPlanRadialAzimuthDeg);
}
