/*
 * Contract for objects that track a Changed flag and save, reporting success.
 */
using CALRIDEX.PRIRORIO.Core.DBHelper;

namespace CALRIDEX.PRIRORIO.Core.Domain
{
    public interface ISaver
    {
        bool Changed { get; set; }

        bool Save();
    }
}
