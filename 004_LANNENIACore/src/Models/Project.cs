/*
 * Holds a whole project: header data such as the standard, units and parties involved, its list of
 * towers, and a latitude and longitude.
 */
using LANNENIA.Core.Enums;
using System.Collections.Generic;

namespace LANNENIA.Core.Models
{
    public class Project
    {
        /// <summary>
        /// Towers starts as an empty list, so a new project can be filled without a null check,
        /// though the setter still accepts null.
        /// </summary>
        public Project()
        {
            Towers = new List<Tower>();
        }

        public string Name { get; set; }
        public string Title { get; set; }
        
        // Header Data
        public StandardType Standard { get; set; }
        public float TowerAzimuth { get; set; }
        public UnitSystem Units { get; set; }
        /// <summary>
        /// UnitsCode defaults to "I", so a new project reports IsImperial as true and IsMetric as
        /// false.
        /// </summary>
        public string UnitsCode { get; set; } = "I";

        /// <summary>
        /// Both flags read UnitsCode rather than Units, so setting Units alone leaves them
        /// unchanged, and a code other than "I" or "M" makes both false.
        /// </summary>
        public bool IsImperial => UnitsCode == "I";
        public bool IsMetric => UnitsCode == "M";
        public string Location { get; set; }
        public string LocationID { get; set; }
        public string Owner { get; set; }
        public string Fabricator { get; set; }
        public string Installer { get; set; }
        public string Client { get; set; }
        public string Comment { get; set; }
        
        public List<Tower> Towers { get; set; }

        #region Location Metadata Properties

        /// <summary>
        /// Geographic latitude in decimal degrees.
        /// </summary>
        public float Latitude { get; set; }
        
        /// <summary>
        /// Geographic longitude in decimal degrees.
        /// </summary>
        public float Longitude { get; set; }

        #endregion
    }
}
