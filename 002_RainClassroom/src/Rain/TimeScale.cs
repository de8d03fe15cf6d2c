/*
 * A three-value enum; UNDEFINE comes first, so it is the default value.
 */
namespace Rain
{
    public enum TimeScale
    {
        UNDEFINE,
        SECOND,
        MINUTE
    }
}
