/*
 * Plain data holders for a schematic: a wire as a list of points, a placed symbol with position,
 * type, name and rotation, and a named flag at a point, plus WPF path-markup strings describing
 * the drawn shapes of an inductor, resistor, capacitor and ground.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Wasabi
{
    class _Wire
    {
        public List<Point> Line = new List<Point>();
        public _Wire(List<Point> _Line)
        {
            // Stores the caller's list itself, so later changes to that list show up in the wire.
            Line = _Line;
        }
    }
    class _SYMBOL
    {
        public Point coordinate;
        public String type = "";
        public String name = "";
        public int rotate;

        public _SYMBOL()
        {
            type="";
            name="";
            coordinate = new Point();
            rotate = 0;
        }
        /// <summary>
        /// rotate defaults to 0 when the caller omits it.
        /// </summary>
        public _SYMBOL(Point _coordinate,String _type,String _name,int _rotate=0)
        {
            coordinate = _coordinate;
            type = _type;
            name = _name;
            rotate = _rotate;
        }
    }
    class _FLAG
    {
        public Point coordinate;
        public String name = "";
        public _FLAG()
        {
            name = "";
            coordinate = new Point();
        }
        public _FLAG(Point _coordinate, String _name)
        {
            coordinate = _coordinate;
            name = _name;
        }
    }
    static class Symbol_Fig_Data
    {
        /// <summary>
        /// Each string is WPF path mini-language: a leading F1 selects the nonzero fill rule, and
        /// M, L and C start figures, draw lines and draw cubic Béziers.
        /// </summary>
        public static String inductor = "F1 M 148.18,-126.487L 148.18,-69.3573L 149.749,-69.1253C 167.717,-69.1253 183.076,-54.56 183.076,-36.5933C 183.076,-18.6253 168.907,-4.05997 150.939,-4.05997C 168.907,-4.05997 183.672,10.5067 183.672,28.4747C 183.672,46.4413 169.205,61.0067 151.237,61.0067C 169.205,61.0067 183.82,75.5733 183.82,93.5413C 183.82,111.508 167.693,126.073 149.724,126.073L 148.18,125.843L 148.18,184.18";
        public static String resistor = "M 141.5,-17.5758L 114.257,-7.06901L 164.409,10.775L 114.257,28.6257L 164.409,46.4817L 114.257,64.331L 164.409,82.1937L 138.667,94.0908M 140.001,-92.4092L 140.001,-15.0758M 140.001,91.5908L 140.001,164.924";
        public static String capacitor = "M 18.6666,60.0002L 90.6666,60.0002M 18.6666,36.0002L 90.6666,36.0002M 54.6666,90.6668L 54.6666,58.6668M 54.6666,34.6668L 54.6666,2.66683";
        public static String gnd = "F1 M 10.6666,11L 27.9199,33.3333L 45.1746,11L 10.6666,11 Z";
    }
}
