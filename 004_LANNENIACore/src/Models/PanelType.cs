/*
 * Panel styles by letter code; A is 0, so unset values read as A.
 */
namespace LANNENIA.Core.Models;

public enum PanelType
{
    A,
    V,
    X,
    XS,
    S,
    Z,
    D,
    C,
}
