/*
 * Builds a DeclarationForm by appending the code to a fixed type-name prefix, falling back to the
 * Generic subclass when the code is empty or no such type is found.
 */
using System;

namespace CALRIDEX.PRIRORIO.CELL.Controls
{
    public class DeclarationService
    {
        public static DeclarationForm CreateDeclarationFormInstance(string sbbbm)
        {
            // For example, the code "200005" gives the type name
            // CALRIDEX.ADP.CELL.Controls.Form.DeclarationForm200005.
            string name = "CALRIDEX.ADP.CELL.Controls.Form.DeclarationForm";
            if (string.IsNullOrEmpty(sbbbm))
                sbbbm = "Generic";
            name += sbbbm;
            Type t = null;
            // Without an assembly name, Type.GetType searches only the calling assembly and the
            // core library.
            t = Type.GetType(name);
            if (t == null)
            {
                t = Type.GetType("CALRIDEX.ADP.CELL.Controls.Form.DeclarationFormGeneric");
            }
            return (DeclarationForm)Activator.CreateInstance(t);

        }
    }
}
