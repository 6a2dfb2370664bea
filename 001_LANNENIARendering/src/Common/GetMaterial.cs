/*
 * Looks up a material by its ID in the given list. It returns the first match, or null when the
 * list is null, empty or holds no such ID.
 */
using LANNENIA.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace LANNENIA.Rendering.Common
{
    /// <summary>
    /// Static class for resolving Material properties
    /// </summary>
    public static class GetMaterial
    {
        public static Material? GetMaterialById(int materialId, List<Material> allmaterials)
        {
            if (allmaterials is null || !allmaterials.Any())
                return null;

            return allmaterials.FirstOrDefault(m => m.ID == materialId);
        }
    }
}
