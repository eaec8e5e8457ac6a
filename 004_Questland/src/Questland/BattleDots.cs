/*
 * Keeps the battle's two rows of pet dots and works out which neighbouring dots of the same type
 * can merge with each one. It also converts merges to and from an int bit mask, with row 0 in the
 * high byte and row 1 in the low byte. The constructor and UpdateDots fill the row lists;
 * RecreateMoves then renumbers every dot from its list position and stores each possible direction
 * with the neighbour's ID. NotifyMerge encodes a dot and direction as that mask and hands it to
 * the delegate from SetAction. RemoveDots decodes a mask, deletes those dots, rebuilds the moves
 * and fires DotsUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using Tornelia.Stone;

namespace Questland {

    public class BattleDots {

        /// <summary>
        /// Each value is a single bit, so Possiblities can hold several directions at once.
        /// </summary>
        [Flags]
        public enum Direction {
            None        = 0,
            Top         = 1,
            Bottom      = 2,
            Left        = 4,
            Right       = 8,
            TopRight    = 16,
            BottomRight = 32,
            BottomLeft  = 64,
            TopLeft     = 128
        }

        public class Dot {
            /// <summary>
            /// Shared by every Dot, so each new Dot takes the next value; Neighbors and the merge
            /// sets refer to dots by this ID.
            /// </summary>
            private static int _id = 1;
            public readonly int ID;
            public GearItem.EquipSlot Type;
            /// <summary>
            /// Holds an entry only for directions set in Possiblities; RecreateMoves clears and
            /// refills both together.
            /// </summary>
            public readonly Dictionary<Direction, int> Neighbors = new Dictionary<Direction, int>();
            public int Row;
            public int Column;
            public Direction Possiblities;

            public Dot(GearItem.EquipSlot type) {
                Type = type;
                ID = _id++;
            }

            public bool IsPossible(Direction direction) {
                return (Possiblities & direction) != 0;
            }

            public override string ToString() {
                var sb = new System.Text.StringBuilder(string.Format("{0}:{1}\n", ID, Type));
                sb.AppendFormat("row {0} col {1}\n", Row, Column);
                foreach (Direction d in Enum.GetValues(typeof(Direction))) {
                    if (IsPossible(d)) {
                        sb.AppendLine(" -> " + d);
                    }
                }
                return sb.ToString();
            }
        }

        public List<List<Dot>> Dots;
        public Action DotsUpdated;
        /// <summary>
        /// Two rows of eight dots. FindInRow decodes mask bits 0 to 6 as columns 6 to 0, and
        /// IsPossibleMove never allows a rightward move out of column 6.
        /// </summary>
        private const int ROWS = 2;
        private const int COLUMNS = 8;
        private const int VISIBLE_COLUMNS = 7;
        private Random _random;
        private BattleDotsMergedDelegate _action;
        
        /// <summary>
        /// Falls back to random pet types when no layout is given; in both branches RecreateMoves
        /// runs before the constructor returns.
        /// </summary>
        public BattleDots(GearItem.EquipSlot[,] types) {
            if (types == null || types.Length == 0) {
                GLog.Error("missing initial battle dots config, creating random ones");
                FillMissingDots();
            }
            else {
                UpdateDots(types);
            }
            RecreateMoves();
        }

        private void RecreateMoves() {
            for (int r = 0; r < Dots.Count; r++) {
                for (int c = 0; c < Dots[r].Count; c++) {
                    var dot = Dots[r][c];
                    dot.Possiblities = Direction.None;
                    dot.Neighbors.Clear();
                    // Positions come from list indices, so dots shifted left by a removal get
                    // their new column here; GenerateMergedDots and GetDot rely on these values.
                    dot.Row = r;
                    dot.Column = c;

                    StoreIfMoveIsPossible(r, c, r - 1, c, dot, Direction.Top);
                    StoreIfMoveIsPossible(r, c, r + 1, c, dot, Direction.Bottom);
                    StoreIfMoveIsPossible(r, c, r, c - 1, dot, Direction.Left);
                    StoreIfMoveIsPossible(r, c, r, c + 1, dot, Direction.Right);
                    // Diagonals need both adjacent orthogonal moves. A diagonal merge therefore
                    // always covers a 2x2 block of one type, and GetMergedDots can read the
                    // matching orthogonal Neighbors entries without a missing key.
                    if (dot.IsPossible(Direction.Top) && dot.IsPossible(Direction.Left)) {
                        StoreIfMoveIsPossible(r, c, r - 1, c - 1, dot, Direction.TopLeft);
                    }
                    if (dot.IsPossible(Direction.Bottom) && dot.IsPossible(Direction.Left)) {
                        StoreIfMoveIsPossible(r, c, r + 1, c - 1, dot, Direction.BottomLeft);
                    }
                    if (dot.IsPossible(Direction.Top) && dot.IsPossible(Direction.Right)) {
                        StoreIfMoveIsPossible(r, c, r - 1, c + 1, dot, Direction.TopRight);
                    }
                    if (dot.IsPossible(Direction.Bottom) && dot.IsPossible(Direction.Right)) {
                        StoreIfMoveIsPossible(r, c, r + 1, c + 1, dot, Direction.BottomRight);
                    }
                }
            }
            // Fires after every rebuild, including those from UpdateDots and RemoveDots.
            if (DotsUpdated != null) {
                DotsUpdated();
            }
        }

        private void StoreIfMoveIsPossible(int r1, int c1, int r2, int c2, Dot dot, Direction direction) {
            if (dot == null) { return; }
            var neighbor = IsPossibleMove(r1, c1, r2, c2);
            if (neighbor == null) { return; }

            dot.Possiblities |= direction;
            dot.Neighbors[direction] = neighbor.ID;
        }

        private Dot IsPossibleMove(int r1, int c1, int r2, int c2) {
            // Only rightward moves out of column 6 are blocked here; vertical moves within column
            // 7 and leftward moves out of it are still checked by type.
            try {
                // is last column and cannot move to right
                if (c1 < c2 && c1 == VISIBLE_COLUMNS - 1) { return null; }
                
                // Indices outside the lists, such as Top from row 0 or Left from column 0, throw
                // from the indexer and end in the catch, which returns null.
                var dot2 = Dots[r2][c2];
                var dot1 = Dots[r1][c1];
                return dot1.Type == dot2.Type ? dot2 : null;
            }
            catch {
                // dot2 index out of range
            }
            return null;
        }

        public override string ToString() {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < Dots.Count; ++i) {
                sb.AppendLine(Dots[i].ToStringFull());
            }
            return sb.ToString();
        }

        private void FillMissingDots() {
            // Only adds missing rows and columns, so existing dots and their IDs are kept while
            // the grid is padded up to ROWS by COLUMNS.
            if (Dots == null) { Dots = new List<List<Dot>>(); }
            var row = 0;
            do {
                if (Dots.Count <= row) {
                    Dots.Add(new List<Dot>());
                }
                var rows = Dots[row];
                for (var column = 0; column < COLUMNS; ++column) {
                    if (rows.Count <= column) {
                        rows.Add(new Dot(GetRandomDotType()));
                    }
                }
                row++;
            } while (row < ROWS);
        }

        private GearItem.EquipSlot GetRandomDotType() {
            if (_random == null) {
                // Seeded once per instance from whole seconds since the Unix epoch, so instances
                // created in the same second draw the same sequence.
                System.DateTime epochStart = new System.DateTime(1970, 01, 01, 00, 00, 00, 00, System.DateTimeKind.Utc);
                _random = new Random((int)(System.DateTime.UtcNow - epochStart).TotalSeconds);
            }
            switch (_random.Next(0, 3)) {
                case 0: return GearItem.EquipSlot.PetOne;
                case 1: return GearItem.EquipSlot.PetTwo;
                case 2: return GearItem.EquipSlot.PetThree;
            }
            GLog.Error("Unknown pet thrown");
            return GearItem.EquipSlot.PetOne;
        }

        /// <summary>
        /// Linear search by ID. With remove set to false it only looks the dot up, which
        /// NotifyMerge uses to leave the grid intact.
        /// </summary>
        private Dot RemoveDot(int id, bool remove) {
            for (int r = 0; r < Dots.Count; r++) {
                for (int c = 0; c < Dots[r].Count; c++) {
                    var dot = Dots[r][c];
                    if (dot.ID == id) {
                        if (remove) {
                            Dots[r].RemoveAt(c);
                        }
                        return dot;
                    }
                }
            }
            return null;
        }

        public List<Dot> RemoveDots(int mergedDots) {
            // Dots are resolved by Row and Column before anything is removed, then deleted by ID.
            // Each RemoveAt shifts later dots in that row, and their stored positions are only
            // refreshed by the RecreateMoves call afterwards.
            var dots = GetMergedDots(mergedDots);
            for (int i = 0; i < dots.Count; ++i) {
                RemoveDot(dots[i].ID, true);
            }
            RecreateMoves();
            return dots;
        }

        public static HashSet<int> GetMergedDots(Dot dot, Direction direction) {
            var result = new HashSet<int>();
            // An illegal direction returns an empty set, while None returns just the dot itself as
            // a single-dot merge.
            if (dot == null || (direction != Direction.None && !dot.IsPossible(direction))) { return result; }
            result.Add(dot.ID);
            if (direction == Direction.None) { return result; }
            switch (direction) {
                case Direction.Top:
                    result.Add(dot.Neighbors[Direction.Top]);
                    break;
                case Direction.Bottom:
                    result.Add(dot.Neighbors[Direction.Bottom]);
                    break;
                case Direction.Left:
                    result.Add(dot.Neighbors[Direction.Left]);
                    break;
                case Direction.Right:
                    result.Add(dot.Neighbors[Direction.Right]);
                    break;
                // Diagonals collect four IDs. Example: the dot at row 1, column 2 with TopRight
                // gives itself plus row 0 column 2, row 1 column 3 and row 0 column 3.
                case Direction.TopRight:
                    result.Add(dot.Neighbors[Direction.Top]);
                    result.Add(dot.Neighbors[Direction.Right]);
                    result.Add(dot.Neighbors[Direction.TopRight]);
                    break;
                case Direction.BottomRight:
                    result.Add(dot.Neighbors[Direction.Bottom]);
                    result.Add(dot.Neighbors[Direction.Right]);
                    result.Add(dot.Neighbors[Direction.BottomRight]);
                    break;
                case Direction.BottomLeft:
                    result.Add(dot.Neighbors[Direction.Bottom]);
                    result.Add(dot.Neighbors[Direction.Left]);
                    result.Add(dot.Neighbors[Direction.BottomLeft]);
                    break;
                case Direction.TopLeft:
                    result.Add(dot.Neighbors[Direction.Top]);
                    result.Add(dot.Neighbors[Direction.Left]);
                    result.Add(dot.Neighbors[Direction.TopLeft]);
                    break;
            }
            return result;
        }

        public void NotifyMerge(Dot dot, Direction direction) {
            var valueHashSet = GetMergedDots(dot, direction);
            if (dot == null || valueHashSet == null || valueHashSet.Count == 0) { return; }
            // Dots are only looked up here, not removed; removal happens later through RemoveDots
            // with the mask. The count includes the dragged dot, so a tap reports 1 and a diagonal
            // 4.
            var deleted = valueHashSet.Select(i => RemoveDot(i, false)).ToList();
            ExecuteAction(GenerateMergedDots(deleted), dot.Type, deleted.Count);
        }

        /// <summary>
        ///  this is some logic as in server backend, byte slot where bits represent merged dots
        ///
        ///  row 1: 0000_0000
        ///  row 2: 0000_0000
        ///
        /// </summary>
        private static int GenerateMergedDots(List<Dot> dots) {
            var resultValue = 0;
            if (dots == null) { return resultValue; }
            for (var i = 0; i < dots.Count; i++) {
                var dot = dots[i];
                // Column c maps to bit 6 - c, and row 0 is moved up 8 bits. Example: row 1 column
                // 2 gives 16, row 0 column 2 gives 4096, row 1 column 3 gives 8 and row 0 column 3
                // gives 2048, together 6168 (0x1818).
                var bitShift = VISIBLE_COLUMNS - dot.Column;
                bitShift = ((1 << (bitShift - 1)) << (dot.Row == 0 ? COLUMNS : 0));
                resultValue |= bitShift;
            }
            return resultValue;
        }

        private List<Dot> GetMergedDots(int merged) {
            var dots = new List<Dot>();
            // Mirrors GenerateMergedDots, with the high byte for row 0 and the low byte for row 1.
            // For 6168 both bytes are 0x18, which selects columns 2 and 3 in each row.
            FindInRow(0, merged >> COLUMNS, dots);
            FindInRow(1, merged & 0x00FF, dots);
            return dots;
        }
        
        private void FindInRow(int rowIndex, int value, List<Dot> dots) {
            for (int i = 0; i < COLUMNS; ++i) {
                var pow = 1 << i;
                if ((value & pow) == pow) {
                    // Bit i is column 6 - i, so bit 7 gives column -1; no dot has that column, and
                    // the bit is logged and skipped.
                    var column = (VISIBLE_COLUMNS - 1) - i;
                    var dot = GetDot(rowIndex, VISIBLE_COLUMNS - 1 - i);
                    if (dot == null) {
                        GLog.Warning(string.Format("cannot find dot: [{0}, {1}]", rowIndex, column));
                        continue;
                    }
                    dots.Add(dot);
                }
            }
        }

        /// <summary>
        /// Matches on the stored Row and Column rather than the list index; the two agree once
        /// RecreateMoves has run.
        /// </summary>
        private Dot GetDot(int row, int col) {
            for (int r = 0; r < Dots.Count; r++) {
                for (int c = 0; c < Dots[r].Count; c++) {
                    var dot = Dots[r][c];
                    if (dot.Row == row && dot.Column == col) {
                        return dot;
                    }
                }
            }
            return null;
        }

        public static string DotsHumanReadable(int mergedDots) {
            // Drops bits 15 and 7 and shows columns 0 to 6 of each row from left to right; 6168
            // gives 0011000 on both lines.
            var strDots = Convert.ToString(mergedDots, 2).PadLeft(16, '0');
            return string.Format("{0}\n{1}", strDots.Substring(1, 7), strDots.Substring(9, 7));
        }

        /// <summary>
        /// Existing dots keep their IDs and only change Type. Missing rows or columns are appended
        /// as new dots, and dots beyond the given size are left in place.
        /// </summary>
        public void UpdateDots(GearItem.EquipSlot[,] types) {
            if (Dots == null) { Dots = new List<List<Dot>>(); }
            var rowSize = types.GetLength(0);
            var columnSize = types.GetLength(1);
            for (var row = 0; row < rowSize; ++row) {
                if (Dots.Count <= row) {
                    Dots.Add(new List<Dot>());
                }
                var rows = Dots[row];
                for (var column = 0; column < columnSize; ++column) {
                    if (rows.Count <= column) {
                        rows.Add(new Dot(types[row, column]));
                    }
                    else {
                        rows[column].Type = types[row, column];
                    }
                }
            }
            RecreateMoves();
        }

        private void ExecuteAction(int dotsMerged, GearItem.EquipSlot slot, int mergedCount) {
            // A zero mask means no dot was encoded, so the delegate is skipped. Otherwise
            // SetAction must have been called first, because _action is invoked without a null
            // check.
            if (dotsMerged == 0) { return; }
            _action(dotsMerged, slot, mergedCount);
        }

        public void SetAction(BattleDotsMergedDelegate action) {
            _action = action;
        }
    }
}
