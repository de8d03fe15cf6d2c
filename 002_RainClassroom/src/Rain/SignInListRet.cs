/*
 * Extends RainRet with a list of StudentInfo entries named Participations.
 */
using Rain.Data;
using System.Collections.Generic;

namespace Rain
{
    public class SignInListRet : RainRet
    {
        public List<StudentInfo> Participations { get; set; }
    }
}
