/*
 * Exposes one shared, settable IDBHelper for the whole process; it stays null until something
 * assigns it.
 */
using CALRIDEX.PRIRORIO.Core.DBHelper;

namespace CALRIDEX.PRIRORIO.CELL
{
    public static class CellDB
    {
        public static IDBHelper DBHelper { get; set; }
    }
}
