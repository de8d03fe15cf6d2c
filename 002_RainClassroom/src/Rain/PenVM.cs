/*
 * Declares a subclass of BaseVM that adds no members of its own.
 */
namespace Rain
{
    public class PenVM : BaseVM
    {
    }
}
