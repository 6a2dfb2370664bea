using System;
using LANNENIA.Core.Models;

namespace LANNENIA.Rendering.ViewModels
{
    /// <summary>
    /// Event args for material added event.
    /// </summary>
    public class MaterialAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the added material.
        /// </summary>
        public Material Material { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialAddedEventArgs"/> class.
        /// </summary>
        /// <param name="material">The added material.</param>
        public MaterialAddedEventArgs(Material material)
        {
            // The material is kept as given; a null argument is stored as null, so handlers must
            // allow for it.
            Material = material;
        }
    }

    /// <summary>
    /// Event args for material modified event.
    /// </summary>
    public class MaterialModifiedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the modified material.
        /// </summary>
        public Material Material { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialModifiedEventArgs"/> class.
        /// </summary>
        /// <param name="material">The modified material.</param>
        public MaterialModifiedEventArgs(Material material)
        {
            // The material is kept as given, with no null check or copy, so handlers see the same
            // instance the sender changed.
            Material = material;
        }
    }

    /// <summary>
    /// Event args for material deleted event.
    /// </summary>
    public class MaterialDeletedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the deleted material ID.
        /// </summary>
        public int MaterialID { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialDeletedEventArgs"/> class.
        /// </summary>
        /// <param name="materialId">The ID of the deleted material.</param>
        public MaterialDeletedEventArgs(int materialId)
        {
            // Only the ID travels with a deletion, so handlers must look the material up by ID
            // themselves if they need its other values.
            MaterialID = materialId;
        }
    }
}
