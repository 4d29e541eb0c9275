// Stand-in for NVelocity's context (NVelocity.VelocityContext, NVelocity.Context.IContext): the
// names a template's references resolve against.
using System.Collections;

namespace NVelocity.Context
{
    public interface IContext
    {
        object Get(string key);

        object Put(string key, object value);

        bool ContainsKey(object key);
    }
}

namespace NVelocity
{
    /// <summary>A context over a Hashtable; the table passed in is used as is, not copied.</summary>
    public class VelocityContext : Context.IContext
    {
        private readonly Hashtable values;

        public VelocityContext()
            : this(new Hashtable())
        {
        }

        public VelocityContext(Hashtable values)
        {
            this.values = values ?? new Hashtable();
        }

        public object Get(string key)
        {
            return values[key];
        }

        public object Put(string key, object value)
        {
            object old = values[key];
            values[key] = value;
            return old;
        }

        public bool ContainsKey(object key)
        {
            return values.ContainsKey(key);
        }
    }
}
