/*
 * Converts a point on a tower between a leg/face offset form and a radius-plus-azimuth form.
 * OffsetToPolar first makes both azimuths relative to the tower orientation. For tower type 3 it
 * then uses arc-length placement. For other towers it picks a leg and face number, builds a table
 * key leg*10+face, reads direction factors from small sorted tables with LookupNE, adds the leg's
 * corner position and turns the north/east sum into polar form in CartesianToPolar. PolarToOffset
 * runs the other way: it finds the face the azimuth falls on, splits the radius into a distance
 * out from that face and a distance along it, and ties the result to the nearer of that face's two
 * legs. Both directions add the orientation back at the end and wrap once past 360.
 */
using System;

namespace LANNENIA.Common.Helpers
{
    /// <summary>
    /// Converts tower model data between offset (cartesian) and polar (radial) coordinate systems.
    /// 
    /// Offset system: Leg and Face locations are expressed as N/E offsets from a reference point,
    /// grouped per-leg or per-face at a given elevation.
    /// 
    /// Polar system: Each point is defined by a distance (radius) from tower center and an
    /// azimuth angle, collected into layers at each elevation.
    /// </summary>
    public static class OffsetPolarConverter
    {
        /// <summary>
        /// Angles passed in and returned are in degrees; only the trig calls and the round-tower
        /// arc length work in radians.
        /// </summary>
        const double DEG_TO_RAD = Math.PI / 180.0;
        const double RAD_TO_DEG = 180.0 / Math.PI;

        #region Offset to Polar

        /// <summary>
        /// Converts a single offset attribute (ladder section, TX line, antenna, etc.)
        /// to polar coordinates.
        /// </summary>
        public static PolarCoordinate OffsetToPolar(
            float towerOrientation,
            int towerType,
            float faceAzimuth,
            float faceOffset,
            float legAzimuth,
            float legOffset,
            int numLegs,
            float faceWidth)
        {
            // Convert azimuth values into offset from tower orientation
            float legOffsetAngle = legAzimuth - towerOrientation;
            // Adds 360 to a negative relative angle: azimuth 10 with orientation 30 gives -20,
            // then 340. Only one wrap is done, so a difference below -360 stays negative, and
            // GetLegNum and GetFaceNum then return 0.
            if (legOffsetAngle < 0)
                legOffsetAngle = (float)(360 - Math.Abs(legOffsetAngle));

            float faceOffsetAngle = faceAzimuth - towerOrientation;
            if (faceOffsetAngle < 0)
                faceOffsetAngle = (float)(360 - Math.Abs(faceOffsetAngle));

            // Round towers have arbitrary azimuth from offset placement
            if (towerType == 3)
            {
                // The face width acts as the diameter here, so the radius is half of it plus the
                // face offset; the leg azimuth and leg offset play no part on this path.
                float r = faceWidth / 2.0f + faceOffset;
                // Here the face offset angle is scaled by 360 / (pi * faceWidth), so it is read as
                // an arc length along the circumference. With faceWidth 10 and an arc of 15.708,
                // the result is 180 degrees. The tower orientation is added back, as in the other paths.
                float azimuth = (float)((faceOffsetAngle * 360.0 / (faceWidth * Math.PI))) + towerOrientation;
                // Wrapped once only, so a sum of exactly 360 is left as 360.
                if (azimuth > 360)
                    azimuth -= 360;
                return new PolarCoordinate(r, azimuth);
            }

            // Any leg count other than 4 takes the three-leg path, and for counts other than 3
            // GetLegNum and GetFaceNum return 0 there.
            if (numLegs == 4)
                return OffsetToPolar4Leg(towerOrientation, faceOffsetAngle, faceOffset, legOffsetAngle, legOffset, numLegs, faceWidth);
            return OffsetToPolar3Leg(towerOrientation, faceOffsetAngle, faceOffset, legOffsetAngle, legOffset, numLegs, faceWidth);
        }

        /// <summary>
        /// Builds a north/east vector from the leg offset and face offset, then shifts it by the
        /// leg's corner so it is measured from the tower center. Example: leg azimuth 45 and face
        /// azimuth 90 give leg 1, face 1 and key 11. faceN gives (1, 0) and faceE gives (0, 1), so
        /// N = legOffset and E = faceOffset. With legOffset 2, faceOffset 1 and width 10, the
        /// corner (5, 5) makes N 7 and E 6: radius about 9.22 at 40.6 degrees plus orientation.
        /// </summary>
        private static PolarCoordinate OffsetToPolar4Leg(
            float towerOrientation,
            float faceAzim,
            float faceOffset,
            float legAzim,
            float legOffset,
            int numLegs,
            float fw)
        {
            // Normal factor lookup tables
            // Each array: Index, N normal, E normal
            var faceN = new NE[]
            {
                new(11,  1,  0), new(14,  0,  1), new(21, -1,  0), new(22,  0,  1),
                new(32,  0, -1), new(33, -1,  0), new(43,  1,  0), new(44,  0, -1)
            };
            var faceE = new NE[]
            {
                new(11,  0,  1), new(14,  1,  0), new(21,  0,  1), new(22, -1,  0),
                new(32, -1,  0), new(33,  0, -1), new(43,  0, -1), new(44,  1,  0)
            };
            // Corners sit at plus or minus half the face width on each axis, keyed by leg 1 to 4;
            // a leg number of 0 is below the first key, so LookupNE returns -1 for both axes.
            var legNE = new NE[]
            {
                new(1, fw / 2,  fw / 2), new(2, -fw / 2,  fw / 2),
                new(3, -fw / 2, -fw / 2), new(4,  fw / 2, -fw / 2)
            };

            // Tower face/leg numbers derived from 0-indexed azimuth
            int leg = GetLegNum(legAzim, numLegs);
            int face = GetFaceNum(faceAzim, numLegs);
            // For example, leg 2 and face 1 give 21. Keys missing from a table resolve to the
            // nearest lower entry, so 23 reads the row for 22.
            int index = leg * 10 + face;

            // The leg offset's direction comes from the faceN table and the face offset's
            // direction from faceE, both read with the same key.
            double legN = LookupNE(index, faceN, true);
            double legE = LookupNE(index, faceN, false);
            double offN = LookupNE(index, faceE, true);
            double offE = LookupNE(index, faceE, false);

            double resultN = legOffset * legN + faceOffset * offN;
            double resultE = legOffset * legE + faceOffset * offE;

            // Move location to tower centerline
            double fXN = LookupNE(leg, legNE, true);
            double fXE = LookupNE(leg, legNE, false);
            resultN += fXN;
            resultE += fXE;

            return CartesianToPolar(resultN, resultE, towerOrientation);
        }

        /// <summary>
        /// Uses the same key scheme as the four-leg path, but each direction factor is further
        /// scaled by the legNorm row. The leg offset and the face offset use that row's two factors
        /// in opposite order on the N and E axes.
        /// </summary>
        private static PolarCoordinate OffsetToPolar3Leg(
            float towerOrientation,
            float faceAzim,
            float faceOffset,
            float legAzim,
            float legOffset,
            int numLegs,
            float fw)
        {
            var faceN = new NE[]
            {
                new(11, 1, -1), new(13,  1,  1), new(21, -1,  1),
                new(22, 0,  1), new(32,  0, -1), new(33, -1, -1)
            };
            var faceE = new NE[]
            {
                new(11, 1,  1), new(13, 1, -1), new(21, 1,  1),
                new(22, -1, 0), new(32, -1, 0), new(33, 1, -1)
            };
            var legNorm = new NE[]
            {
                new(11, 0.866025, 0.5), new(13, 0.866025, 0.5),
                new(21, 0.866025, 0.5), new(22, 0, 1.0),
                new(32, 0, 1.0),        new(33, 0.866025, 0.5)
            };

            double sqrt3 = Math.Sqrt(3.0);
            // Leg 1 sits at fw/√3 due north, and legs 2 and 3 at north -fw/(2√3), east ±fw/2. Each
            // leg is fw/√3 from the center and fw from the others, so the legs form an equilateral
            // triangle of side fw centred on the origin.
            var legNE = new NE[]
            {
                new(1, fw / sqrt3,       0),
                new(2, -fw / sqrt3 / 2,  fw / 2),
                new(3, -fw / sqrt3 / 2, -fw / 2)
            };

            int leg = GetLegNum(legAzim, numLegs);
            int face = GetFaceNum(faceAzim, numLegs);
            int index = leg * 10 + face;

            double legN = LookupNE(index, faceN, true);
            double legE = LookupNE(index, faceN, false);
            double legNorm_n = LookupNE(index, legNorm, true);
            double legNorm_e = LookupNE(index, legNorm, false);
            double offN = LookupNE(index, faceE, true);
            double offE = LookupNE(index, faceE, false);

            // Example with key 11: faceN gives (1, -1), faceE gives (1, 1) and legNorm gives
            // (0.866025, 0.5). So legOffset 2 and faceOffset 0 give N = 1.732 and E = -1 before
            // the leg 1 corner (fw/√3, 0) is added.
            double resultN = legOffset * legN * legNorm_n + faceOffset * offN * legNorm_e;
            double resultE = legOffset * legE * legNorm_e + faceOffset * offE * legNorm_n;

            double fXN = LookupNE(leg, legNE, true);
            double fXE = LookupNE(leg, legNE, false);
            resultN += fXN;
            resultE += fXE;

            return CartesianToPolar(resultN, resultE, towerOrientation);
        }

        #endregion

        #region Polar to Offset

        /// <summary>
        /// Converts a single polar coordinate to offset (leg/face-relative) coordinates.
        /// </summary>
        public static OffsetCoordinate PolarToOffset(
            float towerOrientation,
            int towerType,
            float radius,
            float azimuth,
            int numLegs,
            float faceWidth)
        {
            // Makes the azimuth relative to the tower orientation and wraps negatives once, as
            // OffsetToPolar does.
            float legAzimOffset = azimuth - towerOrientation;
            if (legAzimOffset < 0)
                legAzimOffset = (float)(360 - Math.Abs(legAzimOffset));

            var result = new OffsetCoordinate();

            // Round towers: no offsets, just arc-length placement
            if (towerType == 3)
            {
                // This is the inverse of the round-tower arc-length placement in OffsetToPolar:
                // angle 180 with face width 10 gives an arc of about 15.708, and the face offset
                // is the radius minus 5. The leg fields are not set, and this path returns before
                // the 360 wrap, so FaceAzimuth is the arc plus the orientation, unwrapped.
                result.FaceAzimuth = (float)(legAzimOffset * DEG_TO_RAD * faceWidth / 2.0);
                result.FaceOffset = radius - faceWidth / 2.0f;
                result.FaceAzimuth += towerOrientation;
                return result;
            }

            int faceNum = GetFaceNum(legAzimOffset, numLegs);

            if (numLegs == 3)
            {
                // This is the angle between the point and its face's midline at 60, 180 or 300
                // degrees. Its cosine, less fw/(2√3) (the center-to-face distance of the triangle
                // in OffsetToPolar3Leg), gives the distance out from the face.
                double angle = (faceNum - 1) * 120.0 + 60 - legAzimOffset;
                double sqrt3 = Math.Sqrt(3.0);
                result.FaceOffset = (float)(radius * Math.Cos(angle * DEG_TO_RAD) - faceWidth / (2.0 * sqrt3));
                result.FaceAzimuth = (faceNum * 2 - 1) * 60.0f;

                // n and e are two candidate leg offsets along the face, one for leg1 and one for
                // leg2, and the smaller magnitude wins. At azimuth 60 with orientation 0 (face 1,
                // angle 0), both are -fw/2. The strict comparison then picks leg2, at 120 degrees.
                double n = radius * Math.Sin(angle * DEG_TO_RAD) - faceWidth / 2.0;
                double e = -n - faceWidth;
                int leg1 = faceNum;
                // The leg after leg 3 wraps to leg 1, so face 3 lies between legs 3 and 1.
                int leg2 = (leg1 + 1 <= 3) ? leg1 + 1 : 1;

                if (Math.Abs(n) < Math.Abs(e))
                {
                    result.LegAzimuth = (leg1 - 1) * 120.0f;
                    result.LegOffset = (float)n;
                }
                else
                {
                    result.LegAzimuth = (leg2 - 1) * 120.0f;
                    result.LegOffset = (float)e;
                }
            }
            else // 4-leg
            {
                double angle;
                // Face 4 spans 315 to 45 degrees across north. From 315 to 360 the angle is 360
                // minus the azimuth (0 to 45), and from 0 to 45 it is the negated azimuth (0 to
                // -45).
                if (faceNum * 90 == 360)
                    angle = Math.Abs(0 - legAzimOffset) > 270 ? 360.0 - legAzimOffset : 0 - legAzimOffset;
                else
                    angle = faceNum * 90.0 - legAzimOffset;

                // The face offset is the distance beyond half the face width. Faces 1 to 4 get
                // face azimuths 90, 180, 270 and 0.
                result.FaceOffset = (float)(radius * Math.Cos(angle * DEG_TO_RAD) - faceWidth / 2.0);
                result.FaceAzimuth = faceNum * 90 < 360 ? faceNum * 90.0f : 0.0f;

                double n = radius * Math.Sin(angle * DEG_TO_RAD) - faceWidth / 2.0;
                double e = -n - faceWidth;
                int leg1 = faceNum;
                int leg2 = (leg1 + 1 <= 4) ? leg1 + 1 : 1;

                int resultLeg;
                // Unlike the three-leg branch, a tie goes to leg1 here: at azimuth 90 (face 1,
                // angle 0), n and e are both -fw/2 and leg 1 at 45 degrees is chosen.
                if (Math.Abs(n) <= Math.Abs(e))
                {
                    result.LegOffset = (float)n;
                    resultLeg = leg1;
                }
                else
                {
                    result.LegOffset = (float)e;
                    resultLeg = leg2;
                }

                // Leg azimuth derived from leg number
                result.LegAzimuth = resultLeg switch
                {
                    1 => 45.0f,
                    2 => 135.0f,
                    3 => 225.0f,
                    4 => 315.0f,
                    _ => 0.0f
                };
            }

            // Adjust azimuths relative to tower orientation
            result.LegAzimuth += towerOrientation;
            // Wrapped once, as in OffsetToPolar, so a result of exactly 360 stays 360.
            if (result.LegAzimuth > 360)
                result.LegAzimuth -= 360;

            result.FaceAzimuth += towerOrientation;
            if (result.FaceAzimuth > 360)
                result.FaceAzimuth -= 360;

            return result;
        }

        #endregion

        #region Face/Leg Location

        /// <summary>
        /// Returns leg number for the given 0-indexed azimuth and number of legs.
        /// </summary>
        public static int GetLegNum(float azimuth, int numLegs) => numLegs switch
        {
            3 => azimuth switch
            {
                > 300 and <= 360 => 1,
                > 360 => 0,
                >= 0 and <= 60 => 1,
                >= 0 and <= 180 => 2,
                >= 0 => 3,
                _ => 0
            },
            4 => azimuth switch
            {
                < 0 => 0,
                >= 0 and <= 90 => 1,
                <= 180 => 2,
                <= 270 => 3,
                <= 360 => 4,
                _ => 0
            },
            _ => 0
        };

        /// <summary>
        /// Returns face number for the given 0-indexed azimuth and number of legs.
        /// </summary>
        public static int GetFaceNum(float azimuth, int numLegs) => numLegs switch
        {
            3 => azimuth switch
            {
                < 0 => 0,
                >= 0 and <= 120 => 1,
                <= 240 => 2,
                <= 360 => 3,
                _ => 0
            },
            4 => azimuth switch
            {
                > 45 and <= 135 => 1,
                > 135 and <= 225 => 2,
                > 225 and <= 315 => 3,
                > 315 and <= 360 => 4,
                >= 0 and <= 45 => 4,
                _ => 0
            },
            _ => 0
        };

        #endregion

        #region Helpers

        /// <summary>
        /// acos(n/distance) gives 0 to 180 degrees measured from north, and a negative east value
        /// mirrors that to 360 minus the angle. For example, n 0 and e -5 give 90, then 270. Points
        /// within 0.0001 of the center get azimuth 0, which also keeps the division by distance
        /// from running on zero.
        /// </summary>
        private static PolarCoordinate CartesianToPolar(double n, double e, float towerOrientation)
        {
            double distance = Math.Sqrt(n * n + e * e);
            float azimuth;

            if (distance < 0.0001)
            {
                azimuth = 0f;
            }
            else
            {
                double normalized = Math.Acos(n / distance) * RAD_TO_DEG;
                azimuth = e < 0 ? (float)(360.0 - normalized) : (float)normalized;
            }

            azimuth += towerOrientation;
            if (azimuth > 360)
                azimuth -= 360;

            return new PolarCoordinate((float)distance, azimuth);
        }

        /// <summary>Struct holding a table entry: index key + N and E normal factors.</summary>
        private struct NE
        {
            public int Index;
            public double N;
            public double E;
            public NE(int index, double n, double e) { Index = index; N = n; E = e; }
        }

        /// <summary>
        /// Looks up an NE value from a sorted index table.
        /// </summary>
        private static double LookupNE(int index, NE[] array, bool returnN)
        {
            // Floor lookup in a table sorted by ascending Index: it returns the entry with the
            // largest Index not above the key. Keys below the first Index return -1, and keys at
            // or above the last Index return the last entry. With the four-leg faceN table, key 45
            // reads row 44 and key 5 returns -1. The table must be non-empty, since its first
            // entry is read before the loop.
            int match = -1;
            if (index < array[0].Index)
                return -1;

            for (int i = 0; i < array.Length; i++)
            {
                if (index >= array[array.Length - 1].Index)
                {
                    match = array.Length - 1;
                    break;
                }
                if (i < array.Length - 1 && index >= array[i].Index && index < array[i + 1].Index)
                {
                    match = i;
                    break;
                }
            }

            if (match < 0) return 0;
            return returnN ? array[match].N : array[match].E;
        }

        #endregion
    }
}
