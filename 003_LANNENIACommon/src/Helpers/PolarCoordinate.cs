/*
 * Two plain mutable value types: a radius and azimuth pair with a constructor, and a set of face
 * and leg azimuth and offset values with only default construction.
 */
namespace LANNENIA.Common.Helpers
{
    public struct PolarCoordinate
    {
        public float Radius { get; set; }
        public float Azimuth { get; set; }

        public PolarCoordinate(float radius, float azimuth)
        {
            Radius = radius;
            Azimuth = azimuth;
        }
    }

    public struct OffsetCoordinate
    {
        public float FaceAzimuth { get; set; }
        public float FaceOffset { get; set; }
        public float LegAzimuth { get; set; }
        public float LegOffset { get; set; }
    }
}
