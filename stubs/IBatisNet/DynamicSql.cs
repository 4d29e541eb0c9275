// Stand-in for iBATIS.NET's statement SQL: the text of a statement with #name# parameters,
// $name$ text substitution and the dynamic elements the statement files use (<dynamic>,
// <isNotEmpty>, <isEmpty>, <isEqual>, <isNotEqual>, <isPropertyAvailable>, <iterate> over the
// parameter list, <include>), rendered per call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using IBatisNet.DataMapper.Exceptions;
using IBatisNet.DataMapper.MappedStatements;
using IBatisNet.DataMapper.Scope;

namespace IBatisNet.DataMapper.Configuration.Sql
{
    public interface ISql
    {
        /// <summary>Renders the SQL for the parameter object, with its bound values, into a new scope.</summary>
        RequestScope GetRequestScope(IMappedStatement mappedStatement, object parameterObject, ISqlMapSession session);
    }

    internal abstract class SqlNode
    {
    }

    internal class TextNode : SqlNode
    {
        public string Text;
    }

    internal class TagNode : SqlNode
    {
        public string Name, Prepend, Property, CompareValue, Conjunction;
        public List<SqlNode> Children;
    }

    /// <summary>Turns the XML content of a statement into nodes.</summary>
    internal class SqlParser
    {
        /// <summary>
        /// Only these dynamic tags are accepted. iBATIS.NET also has tags such as isNull, isNotNull
        /// and isGreaterThan, which make this parser throw.
        /// </summary>
        private static readonly HashSet<string> tags = new HashSet<string>
        {
            "dynamic", "isNotEmpty", "isEmpty", "isEqual", "isNotEqual", "isPropertyAvailable", "iterate"
        };

        private readonly IDictionary<string, XmlElement> fragments;
        private readonly Stack<string> including = new Stack<string>();

        public SqlParser(IDictionary<string, XmlElement> fragments)
        {
            this.fragments = fragments;
        }

        public List<SqlNode> ParseChildren(XmlElement element, string statementId)
        {
            return Parse(element.ChildNodes.Cast<XmlNode>(), statementId);
        }

        public List<SqlNode> Parse(IEnumerable<XmlNode> xmlNodes, string statementId)
        {
            var nodes = new List<SqlNode>();
            foreach (XmlNode node in xmlNodes)
            {
                if (node is XmlText || node is XmlCDataSection || node is XmlWhitespace || node is XmlSignificantWhitespace)
                {
                    nodes.Add(new TextNode { Text = node.Value });
                    continue;
                }
                var element = node as XmlElement;
                if (element == null)
                    continue;
                if (element.LocalName == "include")
                {
                    string refid = element.GetAttribute("refid");
                    XmlElement fragment;
                    if (!this.fragments.TryGetValue(refid, out fragment))
                        throw new ConfigurationException("Statement '" + statementId + "' includes unknown <sql id=\"" + refid + "\">.");
                    if (this.including.Contains(refid))
                        throw new ConfigurationException("Statement '" + statementId + "': <sql id=\"" + refid + "\"> includes itself.");
                    this.including.Push(refid);
                    nodes.AddRange(ParseChildren(fragment, statementId));
                    this.including.Pop();
                    continue;
                }
                if (!tags.Contains(element.LocalName))
                    throw new ConfigurationException("Statement '" + statementId + "': unsupported element <" + element.LocalName + ">.");
                // Only prepend, property, compareValue and conjunction are read from a tag.
                // Attributes such as compareProperty on isEqual or open and close on iterate are
                // ignored here, whereas iBATIS.NET applies them.
                nodes.Add(new TagNode
                {
                    Name = element.LocalName,
                    Prepend = NullIfEmpty(element.GetAttribute("prepend")),
                    Property = NullIfEmpty(element.GetAttribute("property")),
                    CompareValue = element.HasAttribute("compareValue") ? element.GetAttribute("compareValue") : null,
                    Conjunction = element.GetAttribute("conjunction"),
                    Children = ParseChildren(element, statementId)
                });
            }
            return nodes;
        }

        private static string NullIfEmpty(string s)
        {
            return string.IsNullOrEmpty(s) ? null : s;
        }
    }

    internal class DynamicSql : ISql
    {
        private readonly List<SqlNode> nodes;

        public DynamicSql(List<SqlNode> nodes)
        {
            this.nodes = nodes;
        }

        public RequestScope GetRequestScope(IMappedStatement mappedStatement, object parameterObject, ISqlMapSession session)
        {
            var context = new RenderContext(parameterObject);
            string sql = context.RenderChildren(this.nodes, false).Trim();
            return new RequestScope(sql, context.Parameters);
        }
    }

    /// <summary>State of one rendering: the parameter object, the values bound so far and the item of an open iteration.</summary>
    internal class RenderContext
    {
        private readonly object parameterObject;
        private object iterationItem;
        private bool iterating;
        public readonly List<KeyValuePair<string, object>> Parameters = new List<KeyValuePair<string, object>>();

        public RenderContext(object parameterObject)
        {
            this.parameterObject = parameterObject;
        }

        /// <summary>
        /// Renders nodes in order. A tag whose body comes out empty adds nothing; otherwise its
        /// prepend goes before its body, except for the first such tag inside &lt;dynamic&gt;,
        /// whose own prepend takes its place.
        /// </summary>
        public string RenderChildren(List<SqlNode> nodes, bool removeFirstPrepend)
        {
            var sb = new StringBuilder();
            bool first = removeFirstPrepend;
            foreach (SqlNode node in nodes)
            {
                var text = node as TextNode;
                if (text != null)
                {
                    sb.Append(Expand(text.Text));
                    continue;
                }
                var tag = (TagNode)node;
                string body = Render(tag);
                if (string.IsNullOrWhiteSpace(body))
                    continue;
                sb.Append(' ');
                if (!first && tag.Prepend != null)
                    sb.Append(tag.Prepend).Append(' ');
                first = false;
                sb.Append(body).Append(' ');
            }
            return sb.ToString();
        }

        private string Render(TagNode tag)
        {
            switch (tag.Name)
            {
                case "dynamic":
                    return RenderChildren(tag.Children, true);
                case "iterate":
                    return RenderIterate(tag);
                default:
                    return Test(tag) ? RenderChildren(tag.Children, false) : null;
            }
        }

        /// <summary>The children once per item of the parameter list, joined by the conjunction.</summary>
        private string RenderIterate(TagNode tag)
        {
            // In this stub, iterate always walks the parameter object itself and ignores the tag's
            // property attribute. In iBATIS.NET, that attribute names a list inside the parameter
            // object, so a Hashtable parameter holding a list renders nothing here.
            var items = this.parameterObject as IEnumerable;
            if (items == null || items is string || items is IDictionary)
                return null;
            var parts = new List<string>();
            this.iterating = true;
            foreach (object item in items)
            {
                this.iterationItem = item;
                string part = RenderChildren(tag.Children, false);
                if (!string.IsNullOrWhiteSpace(part))
                    parts.Add(part.Trim());
            }
            this.iterating = false;
            if (parts.Count == 0)
                return null;
            return string.Join(" " + tag.Conjunction + " ", parts);
        }

        private bool Test(TagNode tag)
        {
            if (tag.Name == "isPropertyAvailable")
                return ObjectProbe.HasProperty(this.parameterObject, tag.Property);

            object value = tag.Property == null ? this.parameterObject : Resolve(tag.Property, false);
            switch (tag.Name)
            {
                case "isEmpty": return IsEmpty(value);
                case "isNotEmpty": return !IsEmpty(value);
            }

            // isEqual / isNotEqual against compareValue; a null value equals nothing.
            bool isNull = value == null || value is DBNull;
            bool equal = !isNull && tag.CompareValue != null && Compare(value, tag.CompareValue) == 0;
            return tag.Name == "isEqual" ? equal : !equal;
        }

        private static bool IsEmpty(object value)
        {
            if (value == null || value is DBNull)
                return true;
            var s = value as string;
            if (s != null)
                return s.Length == 0;
            var c = value as ICollection;
            return c != null && c.Count == 0;
        }

        /// <summary>Numbers compare as numbers, booleans and everything else by their invariant text.</summary>
        private static int Compare(object value, object other)
        {
            decimal a, b;
            if (!(value is bool) && decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                && decimal.TryParse(Convert.ToString(other, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                return a.CompareTo(b);
            return string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), Convert.ToString(other, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }

        /// <summary>
        /// Replaces #name# by a bound parameter and $name$ by the value's text.
        /// </summary>
        public string Expand(string text)
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c != '#' && c != '$')
                {
                    sb.Append(c);
                    i++;
                    continue;
                }
                int end = text.IndexOf(c, i + 1);
                if (end < 0)
                {
                    sb.Append(text, i, text.Length - i);
                    break;
                }
                string name = text.Substring(i + 1, end - i - 1);
                i = end + 1;
                object value = Resolve(name.Trim(), true);
                if (c == '$')
                    sb.Append(value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture));
                else
                {
                    string parameterName = "@p" + this.Parameters.Count.ToString(CultureInfo.InvariantCulture);
                    this.Parameters.Add(new KeyValuePair<string, object>(parameterName, ToDbValue(value)));
                    sb.Append(parameterName);
                }
            }
            return sb.ToString();
        }

        private static object ToDbValue(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is Enum)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is char)
                return value.ToString();
            return value;
        }

        /// <summary>
        /// The value a name stands for. Inside &lt;iterate&gt;, "[]" is the current item and
        /// "[].name" a member of it. Elsewhere the name is a member of the parameter object.
        /// </summary>
        private object Resolve(string name, bool strict)
        {
            if (name.StartsWith("[]", StringComparison.Ordinal))
            {
                if (!this.iterating)
                    throw new DataMapperException("'" + name + "' is used outside an <iterate>.");
                string rest = name.Substring(2).TrimStart('.');
                return rest.Length == 0 ? this.iterationItem : ObjectProbe.GetValue(this.iterationItem, rest, strict);
            }
            return ObjectProbe.GetValue(this.parameterObject, name, strict);
        }
    }
}
