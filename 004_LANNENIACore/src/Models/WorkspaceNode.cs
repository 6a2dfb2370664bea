/*
 * Forms a tree of workspace entries, each with its own child list, name, type and folder path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LANNENIA.Core.Models
{
    public class WorkspaceNode
    {
        /// <summary>
        /// Each new node gets a fresh GUID string, so nodes get distinct IDs unless one is
        /// overwritten.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        public WorkspaceNodeType Type { get; set; }
        public string PhysicalPath { get; set; }
        public List<WorkspaceNode> Children { get; set; } = new List<WorkspaceNode>();
        
        /// <summary>
        /// Group nodes are always valid; any other node is valid only when PhysicalPath is set and
        /// names an existing directory, so a file path gives false, and each read checks the disk.
        /// </summary>
        public bool IsValid 
        { 
            get 
            { 
                if (Type == WorkspaceNodeType.Group) return true;
                return !string.IsNullOrEmpty(PhysicalPath) && Directory.Exists(PhysicalPath);
            }
        }
    }
}
