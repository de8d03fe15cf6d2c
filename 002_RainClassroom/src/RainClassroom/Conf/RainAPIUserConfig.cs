/*
 * Feeds the API configuration base with the active user's ID and auth value, read from the add-in
 * on every property access.
 */
using System.IO.Compression;

namespace RainClassroom.Conf
{
    public class RainAPIUserConfig : Rain.Data.Conf.RainAPIUserConfigBase
    {
        public override int UserID
        {
            get
            {
                return Globals.ThisAddIn.ActiveUser.UserID;
            }
        }

        public override string Auth
        {
            get
            {
                return Globals.ThisAddIn.ActiveUser.Auth;
            }
        }
    }
}
