/*
 * Enumerates three text styles, and Plain is zero, so it is the default value.
 */
namespace Spot.Client
{
    public enum MdStyle
    {
        Plain,
        Bold,
        Code,
    }
}
