/*
 * Carries one cell's Row, Col and Text as plain settable values.
 */
namespace CALRIDEX.PRIRORIO.CELL
{
    public class CopyCell
    {
        public int Row { get; set; }

        public int Col { get; set; }

        public string Text { get; set; }
    }
}
