/*
 * Four enums whose members all have explicit values starting at 0 and rising by one, so reordering
 * the lines leaves each number unchanged; an unset field of any of them holds its 0 member, such
 * as Disabled or Low.
 */
namespace App.Metrics
{
    public enum OnOffState
    {
        Disabled = 0,
        Enabled = 1
    }

    public enum FieldKind
    {
        Alpha = 0,
        Beta = 1,
        Gamma = 2,
        Delta = 3,
        Epsilon = 4,
        Zeta = 5,
        Eta = 6
    }

    public enum ExportKind
    {
        Standard = 0,
        Compact = 1,
        Verbose = 2,
        Minimal = 3,
        Extended = 4
    }

    public enum PriorityLevel
    {
        Low = 0,
        Medium = 1,
        High = 2
    }
}
