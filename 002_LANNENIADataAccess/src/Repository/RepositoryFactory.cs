/*
 * Creates a new IProjectRepository on each call. The choice comes from either a FileFormat value
 * or the file extension: ".gmp" maps to the SQLite repository and ".min" to the binary one.
 */
using LANNENIA.DataAccess.Binary;
using LANNENIA.DataAccess.Interfaces;
using LANNENIA.DataAccess.SQLite;

namespace LANNENIA.DataAccess.Repository
{
    public static class RepositoryFactory
    {
        public static IProjectRepository Create(FileFormat format)
        {
            return format switch
            {
                FileFormat.SQLite => new SQLiteProjectRepository(),
                FileFormat.Binary => new BinaryLodRepository(),
                _ => throw new ArgumentException($"Unknown format: {format}")
            };
        }

        public static IProjectRepository CreateFromFile(string filePath)
        {
            // The extension is lowercased, so "TOWER.GMP" maps to SQLite; a path with no extension
            // gives an empty string and NotSupportedException.
            var ext = Path.GetExtension(filePath).ToLowerInvariant();

            return ext switch
            {
                ".gmp" => new SQLiteProjectRepository(),
                ".min" => new BinaryLodRepository(),
                _ => throw new NotSupportedException($"Unsupported file format: {ext}")
            };
        }
    }
}
