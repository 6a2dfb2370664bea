/*
 * Node kinds in a workspace; Root is 0, so unset values read as Root.
 */
namespace LANNENIA.Core.Models;

public enum WorkspaceNodeType
{
    Root,
    Folder,
    Group,
}
