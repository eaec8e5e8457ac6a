namespace Tornelia.Questland.Battle2.BattleSimulator
{
    /// <summary>
    /// A cell of the spirits board: x is the column (0..6), y the row (0..1).
    /// </summary>
    public struct Point
    {
        public int x;
        public int y;

        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
