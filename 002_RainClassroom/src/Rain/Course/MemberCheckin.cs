namespace Rain.Course
{
    /// <summary>
    /// A member of the lesson in the sign-in lists.
    /// </summary>
    public class MemberCheckin
    {
        public string identityId { get; set; }
    }
}
