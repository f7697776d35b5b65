/*
 * Declaration order sets the values, so NameErr is 0 and Error is 3.
 */
namespace ReviewSheet;

public enum Severity : int
{
    NameErr,
    Info,
    Warning,
    Error
}
