/*
 * Debug helpers that decode a packed board move. Bits 8–15 hold the top-row mask and bits 0–7 the
 * bottom-row mask. Bit 0 is column 6 and bit 6 is column 0, and bit 7 is never read. Execute
 * prints the set cells as (column,row) points with row 0 on top; Execute2 prints both rows as x/0
 * strings. Both always return true.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator.Tests
{
    public class TestMoveDecode
    {

        /// <summary>
        /// converts move number to list of board indices with spirit spot
        /// </summary>
        public static bool Execute(int move)
        {
            var topRowMask = (move >> 8) & 0xFF;
            var bottomRowMask = move & 0xFF;

            var v = new List<Point>();
            // Low bits are read first, so for move 0x4001 bottom bit 0 is found first at column 6
            // and top bit 6 last at column 0, printing (6,1) (0,0).
            for (var i = 6; i >= 0; i--)
            {
                if ((topRowMask & 0x01) == 0x01)
                    v.Add(new Point(i, 0));
                if ((bottomRowMask & 0x01) == 0x01)
                    v.Add(new Point(i, 1));

                topRowMask = topRowMask >> 1;
                bottomRowMask = bottomRowMask >> 1;
            }

            foreach (var p in v)
                Console.Write("(" + p.x + "," + p.y + ") ");

            return true;
        }

        public static bool Execute2(int move)
        {
            var topRowMask = (move >> 8) & 0xFF;
            var bottomRowMask = move & 0xFF;

            var row1 = "";
            var row2 = "";
            for (var i = 6; i >= 0; i--)
            {
                // Prepending while bits go from low to high makes the strings read columns 0 to 6
                // left to right; 0x4001 prints x000000 above 000000x.
                if ((topRowMask & 0x01) == 0x01)
                    row1 = "x" + row1;
                else
                    row1 = "0" + row1;

                if ((bottomRowMask & 0x01) == 0x01)
                    row2 = "x" + row2;
                else
                    row2 = "0" + row2;

                topRowMask = topRowMask >> 1;
                bottomRowMask = bottomRowMask >> 1;
            }

            Console.Write(row1 + "\n" + row2);

            return true;
        }
    }
}
