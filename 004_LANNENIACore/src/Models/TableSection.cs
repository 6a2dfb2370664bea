/*
 * Groups string table IDs under a title; both start empty rather than null.
 */
using System.Collections.Generic;

namespace LANNENIA.Core.Models;

public class TableSection
{
    public string Title { get; set; } = string.Empty;
    public List<string> TableIds { get; set; } = new();
}
