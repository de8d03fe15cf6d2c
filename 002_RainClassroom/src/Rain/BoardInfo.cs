/*
 * Holds one board identifier as a public field, with no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rain
{
    public class BoardInfo
    {
        public int BoardID;
   	}
}
