/*
 * Rewrite styles. AsSpoken alone means no rewriting unless English is on.
 */
namespace JalvoRo;

public enum Style
{
    AsSpoken,
    Natural,
    Business,
    Friendly,
}
