// Stand-in for NVelocity's context (NVelocity.VelocityContext, NVelocity.Context.IContext): the
// names a template's references resolve against.
using System.Collections;

namespace NVelocity.Context
{
    public interface IContext
    {
        object Get(string key);
    }
}

namespace NVelocity
{
    /// <summary>A context over a Hashtable; the table passed in is used as is, not copied.</summary>
    public class VelocityContext : Context.IContext
    {
        private readonly Hashtable values;

        public VelocityContext(Hashtable values)
        {
            this.values = values;
        }

        public object Get(string key)
        {
            return values[key];
        }
    }
}
