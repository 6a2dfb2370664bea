using System;
using System.Collections.Generic;

namespace LANNENIA.Core.Models
{
    /// <summary>
    /// Saved workspace state, holding the root nodes and the Id of the node opened last.
    /// </summary>
    public class WorkspaceConfiguration
    {
        /// <summary>
        /// New configurations are stamped "1.0".
        /// </summary>
        public string Version { get; set; } = "1.0";
        public List<WorkspaceNode> RootNodes { get; set; } = new List<WorkspaceNode>();
        /// <summary>
        /// Holds a WorkspaceNode.Id value, which is null when nothing has been opened.
        /// </summary>
        public string LastOpenedNodeId { get; set; }
        
        /// <summary>
        /// Timestamp of when the configuration was last saved to disk
        /// </summary>
        public DateTime LastSaved { get; set; }
    }
}
