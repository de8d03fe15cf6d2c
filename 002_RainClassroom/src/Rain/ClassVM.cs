namespace Rain
{
    public class ClassVM : BaseVM
    {
    }
}
