/*
 * Adds no members; all its state comes from TransformVM.
 */
namespace Rain
{
    public class PieVM : TransformVM
    {
    }
}
