/*
 * Comparers that order sizes and rectangles by area (width times height), and a Sides class
 * holding four edge values. Each descending comparer has the same body as its ascending one but
 * swaps its parameter names, which reverses the result.
 */
using System.Drawing;
using System.Collections.Generic;

namespace ValriRen.Utilities.UI.Drawing
{
    public class CompareSizeAscending : IComparer<Size>
    {
        /// <summary>
        /// Returns -1, 0 or 1 by area only, so equal areas compare equal. Size(2, 3) against
        /// Size(3, 2) gives 0, and Size(2, 3) against Size(4, 1) gives 1 because 6 is above 4.
        /// </summary>
        public int Compare(Size r1, Size r2)
        {
            int a1 = r1.Width * r1.Height;
            int a2 = r2.Width * r2.Height;

            int v = 0;

            if (a1 < a2)
            {
                v = -1;
            }

            if (a1 == a2)
            {
                v = 0;
            }

            if (a1 > a2)
            {
                v = 1;
            }

            return v;
        }
    }

    public class CompareSizeDescending : IComparer<Size>
    {
        /// <summary>
        /// The first argument is bound to r2, so Size(2, 3) against Size(4, 1) gives -1 and larger
        /// areas sort first.
        /// </summary>
        public int Compare(Size r2, Size r1)
        {
            int a1 = r1.Width * r1.Height;
            int a2 = r2.Width * r2.Height;

            int v = 0;

            if (a1 < a2)
            {
                v = -1;
            }

            if (a1 == a2)
            {
                v = 0;
            }

            if (a1 > a2)
            {
                v = 1;
            }

            return v;
        }
    }

    public class CompareRectangleAscending : IComparer<Rectangle>
    {
        public int Compare(Rectangle r1, Rectangle r2)
        {
            int a1 = r1.Width * r1.Height;
            int a2 = r2.Width * r2.Height;

            int v = 0;

            if (a1 < a2)
            {
                v = -1;
            }

            if (a1 == a2)
            {
                v = 0;
            }

            if (a1 > a2)
            {
                v = 1;
            }

            return v;
        }
    }

    public class CompareRectangleDescending : IComparer<Rectangle>
    {
        public int Compare(Rectangle r2, Rectangle r1)
        {
            int a1 = r1.Width * r1.Height;
            int a2 = r2.Width * r2.Height;

            int v = 0;

            if (a1 < a2)
            {
                v = -1;
            }

            if (a1 == a2)
            {
                v = 0;
            }

            if (a1 > a2)
            {
                v = 1;
            }

            return v;
        }
    }

    /// <summary>
    /// BlockBar reads Left as the gap between blocks, Top as the blocks' offset from the top, and
    /// Bottom as the amount taken off their height.
    /// </summary>
    public class Sides
    {
        public int Top { get; set;  }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        /// <summary>
        /// Arguments go left, top, right, bottom, not in the order the properties are declared.
        /// </summary>
        public Sides(int left, int top, int right, int bottom)
        {
            Top = top;
            Left = left;
            Right = right;
            Bottom = bottom;
        }

        public Sides()
        {
            Top = 0;
            Left = 0;
            Right = 0;
            Bottom = 0;
        }
    }
}
