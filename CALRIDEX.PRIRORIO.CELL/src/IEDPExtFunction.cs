/*
 * Describes an extension function and its parameters and renders them as a help text.
 * IEDPExtFunction builds two signature texts as parameters are added: one shows "int" as "Double",
 * the other shows types as given. ToString closes both, combines them with the description, and
 * caches the result. Parameters added after the first ToString call do not appear in the cached
 * text.
 */
using System.Collections.Generic;

namespace CALRIDEX.PRIRORIO.CELL
{

    internal class IEDPExtFunctionParameter
    {
        private string name;
        private string type;
        private bool optional;
 
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool Optional
        {
            get { return optional; }
            set { optional = value; }
        }

        public IEDPExtFunctionParameter(string name, string type, bool optional)
        {
            this.name = name;
            this.type = type;
            this.optional = optional;
        }

        /// <summary>
        /// Optional parameters are wrapped in brackets and "int" is shown as "Double", so an
        /// optional int named x gives "[Double x]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}{1} {2}{3}", optional?"[":"", type=="int"?"Double":type, name, optional ? "]" : "");
        }

        /// <summary>
        /// Shows the type exactly as given, so the same optional int parameter gives "[int x]".
        /// </summary>
        public string ToDispString()
        {
            return string.Format("{0}{1} {2}{3}", optional ? "[" : "", type, name, optional ? "]" : "");
        }
    }

    internal class IEDPExtFunction
    {
        private string name;
        private string returnType;
        private string desciption;
        private List<IEDPExtFunctionParameter> parameters;
        private System.Delegate handler;

        private System.Text.StringBuilder buff;
        private System.Text.StringBuilder dispBuff;
        private string functionString = string.Empty;

        public IEDPExtFunction(string name, string returnType, string description)
        {
            this.name = name;
            this.returnType = returnType;
            this.desciption = description;

            this.buff = new System.Text.StringBuilder();
            this.dispBuff = new System.Text.StringBuilder();

            this.parameters = new List<IEDPExtFunctionParameter>();            
            // Both buffers begin as "returnType name(" and grow with each AddParameter call.
            buff.AppendFormat("{0} {1}(", returnType, name);
            dispBuff.AppendFormat("{0} {1}(", returnType, name);
        }

        public string Name { get { return name; } }
        public string ReturnType { get { return returnType; } }
        public string Description { get { return desciption; } }
        public List<IEDPExtFunctionParameter> Parameters { get { return parameters; } }

 
        public void AddParameter(string paramName, string paramType, bool optional)
        {
            IEDPExtFunctionParameter newParam = new IEDPExtFunctionParameter(paramName, paramType, optional);
            // A separator goes only between parameters: buff uses ", " and dispBuff uses "," with
            // no space. For int a and string b, buff holds "Double a, string b".
            if (this.parameters.Count > 0)
            {
                buff.Append(", ");
                dispBuff.Append(",");
            }
            buff.Append(newParam.ToString());
            dispBuff.Append(newParam.ToDispString());

            this.parameters.Add(newParam);
        }

        public System.Delegate Handler
        {
            set { this.handler = value; }
            get { return this.handler; }
        }

        public override string ToString()
        {
            // Caches the text so the closing ")" is appended once; without this, each call would
            // add another parenthesis.
            if (functionString != string.Empty)
            {
                return this.functionString;
            }
            buff.Append(")");
            dispBuff.Append(")");

            // Produces the quoted "IEDP" tag and the signature, then a BEGIN_HELP/END_HELP block
            // with the display signature and the description.
            functionString = string.Format("\"{0}\" {1}\r\n BEGIN_HELP\r\n {2} \r\n {3} \r\nEND_HELP", "IEDP", buff, dispBuff, desciption);
            return functionString;
        }
    }
}
