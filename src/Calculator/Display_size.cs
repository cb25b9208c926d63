/*
 * Sizes a window to half the primary screen's height and width and caps the width at 815, so a
 * 1920-wide screen gives 815.
 */
using System.Windows.Forms;

namespace Calculator
{
    static class Display_Size
    {
        static public void OptimizeWindow(System.Windows.Window target)
        {
            target.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height /2;
            target.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width /2;
            if (target.Width > 815.0){
                target.Width = 815.0;
            }

        }
    }
}
