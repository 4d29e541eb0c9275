// Stand-in for NVelocity's Commons.Collections.ExtendedProperties: the settings handed to
// VelocityEngine.Init, a table of property names and values.
using System.Collections;

namespace Commons.Collections
{
    public class ExtendedProperties : Hashtable
    {
        /// <summary>Sets a property; a later value for the same name replaces the earlier one.</summary>
        public void AddProperty(string key, object value)
        {
            this[key] = value;
        }

        /// <summary>The property as text, or defaultValue when it is not set.</summary>
        public string GetString(string key, string defaultValue)
        {
            object value = this[key];
            return value == null ? defaultValue : value.ToString();
        }
    }
}
