/*
 * Plain settable property bag for a project summary: title, standard, tower type, tower count,
 * file version, modification time, latitude and longitude. The string properties start out null.
 */
namespace LANNENIA.DataAccess.Interfaces
{
    /// <summary>
    /// Lightweight project summary without loading full tower geometry.
    /// </summary>
    public class ProjectMetadata
    {
        public string Title { get; set; }
        public string Standard { get; set; }
        public DateTime LastModified { get; set; }
        public int TowerCount { get; set; }
        public string FileVersion { get; set; }
        public string TowerType { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
    }
}
