/*
 * Enumerates three block kinds, and Paragraph is zero, so it is the default value.
 */
namespace Spot.Client
{
    public enum MdBlockKind
    {
        Paragraph,
        Bullet,
        Heading,
    }
}
