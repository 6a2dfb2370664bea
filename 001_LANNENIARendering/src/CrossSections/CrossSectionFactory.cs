using System;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders;
using LANNENIA.Rendering.CrossSections.Profiles;
using LANNENIA.Common;
using  LANNENIA.Common.Helpers;

namespace LANNENIA.Rendering.CrossSections
{
    /// <summary>
    /// Factory class for creating 2D cross section profiles from materials
    /// </summary>
    public static class CrossSectionFactory
    {
        /// <summary>
        /// Create a cross section profile from a member's material
        /// </summary>
        /// <param name="member">The member whose material the profile is created from</param>
        /// <param name="units">Unit system for dimensions</param>
        /// <param name="numberOfElements"></param>
        /// <returns>A cross section profile</returns>
        public static ICrossSectionProfile Create(MemberData member, UnitSystem units, int numberOfElements = 1)
        {
            // A null member throws NullReferenceException here, before the material check below.
            Material material = member.Material;
            MaterialType type = MaterialType.SolidRound;

            if (material == null)
                throw new ArgumentNullException(nameof(material));
            // The material type code decides which profile is built, not material.MaterialType,
            // which appears only in the error message.
            type = MaterialTypeMapper.FromCode(material.MaterialTypeCode);

            // The element count comes from the material; the numberOfElements parameter is not
            // used.
            int nlegs = material.NumberOfElements;
            switch (type)
            {
                case MaterialType.SolidRound:
                    return CreateRoundOrEllipticalProfile(material, units, nlegs);  

                case MaterialType.Pipe:
                    // Pipes, like round and elliptical solids, are built with 24 segments.
                    return new PipeProfile(material, units, nlegs, 24);

                case MaterialType.Angle:
                    // The member's leg count and member type decide the angle shape. The
                    // material's element count is passed separately as the profile's element
                    // count.
                    return RightOrShiffAngleProfile(material, member.NumberOfLegs, member.MemberType, units, nlegs);

                case MaterialType.WideFlange:
                    return new WideFlangeProfile(material, units, nlegs);

                case MaterialType.Tee:
                    return new TeeProfile(material, units, nlegs);

                case MaterialType.Hollow:
                    return new HSSProfile(material, units, nlegs);

                case MaterialType.Plate:
                    return new PlateProfile(material, units, nlegs);

                case MaterialType.Channel:
                    return new ChannelProfile(material, units, nlegs);

                default:
                    throw new ArgumentException($"Unsupported material type: {material.MaterialType}", nameof(material));
            }
        }

        /// <summary>
        /// Only a leg member of a three-legged member gets the schifflerized angle; every other
        /// angle uses the plain profile.
        /// </summary>
        private static ICrossSectionProfile RightOrShiffAngleProfile(Material material,  int nlegs, MemberType memberType, UnitSystem units, int numberOfElements = 1)
        {
            // For special shifflerized angle shifflerized; for other cases, use regular angle profile
            if (nlegs == 3 && memberType == MemberType.Leg)
            { 
                return new SchifflerizedAngleProfile(material, units, numberOfElements);
            }

            return new AngleProfile(material, units, numberOfElements);
        }

        /// <summary>
        /// Create a schifflerized angle profile specifically
        /// </summary>
        /// <param name="material">The material to create a prfile from</param>
        /// <param name="units">Unit sytem for dimensions</param>
        /// <param name="numberOfElements"></param>
        /// <returns>A schifflerized angle cross secction profile</returns>
        public static ICrossSectionProfile CreateSchifflerizedAngle(Material material, UnitSystem units, int numberOfElements = 1)
        {
            return new SchifflerizedAngleProfile(material, units, numberOfElements);
        }

        /// <summary>
        /// Determines whether to create a round or elliptical profile based on Width and Height dimensions
        /// </summary>
        private static ICrossSectionProfile CreateRoundOrEllipticalProfile(Material material, UnitSystem units,int numberOfElements)
        {
            // Width = minor axis (minimum - smaller dimension)
            // Height = major axis (maximum - larger dimension)
            double major = material.Height; 
            // A zero Width means the section is round with diameter Height.
            double minor = material.Width == 0? material.Height: material.Width; 

            
            // If Width and Height are equal (or very close), create a round profile
            const double tolerance = 0.001; // Small tolerance for floating point comparison
            // Within 0.001 of each other, in the material's own units, the dimensions are treated
            // as equal. For example, 2.0 and 2.0005 give a round profile.
            if (Math.Abs(major - minor) < tolerance)
            {
                return new SolidRoundProfile(material, units, numberOfElements, 24);
            }

            // Otherwise, create an elliptical profile
            // Major axis = Height (larger dimension)
            // Minor axis = Width (smaller dimension)
            return new EllipticalProfile(material, units, minor, major, numberOfElements, 24);
        }

      

    }
}
