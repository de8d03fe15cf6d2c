namespace Rain
{
    public class ColumnVM : TransformVM
    {
    }
}
