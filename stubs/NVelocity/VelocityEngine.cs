// Stand-in for NVelocity's NVelocity.App.VelocityEngine: merges a template with a context. The
// template language covered is the part the program's report templates use: references $name,
// ${name}, $!name (quiet: renders nothing when unresolved) with property chains $a.b.c (a Hashtable
// or IDictionary is looked up by key, any other object by property name), #foreach($item in $list)
// ... #end with the loop counter $velocityCount, and ## line comments. An unresolved reference that
// is not quiet renders as written. A line holding only a directive renders nothing, not even its
// line break.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Commons.Collections;
using NVelocity.Context;

namespace NVelocity.App
{
    public class VelocityEngine
    {
        private const string CounterName = "velocityCount";
        private int counterInitialValue = 1;

        /// <summary>Reads the foreach counter's initial value; the encodings do not apply to text readers and writers.</summary>
        public void Init(ExtendedProperties properties)
        {
            // Only this one setting is read in this stub; NVelocity's Init also takes its other
            // properties, such as resource loader settings, which are ignored here.
            counterInitialValue = int.Parse(properties.GetString("directive.foreach.counter.initial.value", counterInitialValue.ToString()));
        }

        /// <summary>Renders the template read from reader into writer. A template error throws ParseErrorException.</summary>
        public bool Evaluate(IContext context, TextWriter writer, string logTag, TextReader reader)
        {
            // The log tag is ignored in this stub, whereas NVelocity uses it to name the template
            // in its log messages.
            var parser = new Parser(reader.ReadToEnd());
            List<Node> nodes = parser.ParseBlock(false);
            var scopes = new List<KeyValuePair<string, object>>();
            Render(nodes, context, scopes, writer);
            // This stub always returns true; NVelocity's Evaluate returns whether the merge
            // succeeded.
            return true;
        }

        private void Render(List<Node> nodes, IContext context, List<KeyValuePair<string, object>> scopes, TextWriter writer)
        {
            foreach (Node node in nodes)
            {
                if (node.Kind == NodeKind.Text)
                {
                    writer.Write(node.Text);
                }
                else if (node.Kind == NodeKind.Reference)
                {
                    object value = Resolve(node.Names, context, scopes);
                    writer.Write(value != null ? value.ToString() : (node.Quiet ? string.Empty : node.Text));
                }
                else
                {
                    object list = Resolve(node.Names, context, scopes);
                    IEnumerable items = list is IDictionary ? ((IDictionary)list).Values : (list is string ? null : list as IEnumerable);
                    if (items == null)
                    {
                        continue;
                    }
                    int counter = counterInitialValue;
                    foreach (object item in items)
                    {
                        scopes.Add(new KeyValuePair<string, object>(node.Variable, item));
                        scopes.Add(new KeyValuePair<string, object>(CounterName, counter++));
                        Render(node.Body, context, scopes, writer);
                        scopes.RemoveRange(scopes.Count - 2, 2);
                    }
                }
            }
        }

        private static object Resolve(string[] names, IContext context, List<KeyValuePair<string, object>> scopes)
        {
            object value = null;
            bool found = false;
            for (int i = scopes.Count - 1; i >= 0; i--)
            {
                if (scopes[i].Key == names[0])
                {
                    value = scopes[i].Value;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                value = context.Get(names[0]);
            }
            for (int i = 1; i < names.Length && value != null; i++)
            {
                var dictionary = value as IDictionary;
                if (dictionary != null)
                {
                    value = dictionary.Contains(names[i]) ? dictionary[names[i]] : null;
                    continue;
                }
                PropertyInfo property = value.GetType().GetProperty(names[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                value = property == null || property.GetIndexParameters().Length > 0 ? null : property.GetValue(value, null);
            }
            return value;
        }

        private enum NodeKind
        {
            Text,
            Reference,
            Foreach
        }

        private class Node
        {
            public NodeKind Kind;
            public string Text;
            public string[] Names;
            public bool Quiet;
            public string Variable;
            public List<Node> Body;
        }

        /// <summary>Splits a template into text, references and foreach blocks.</summary>
        private class Parser
        {
            private readonly string s;
            private int pos;

            public Parser(string template)
            {
                s = template ?? string.Empty;
            }

            /// <summary>Parses up to the end of the template, or up to #end when inBlock.</summary>
            public List<Node> ParseBlock(bool inBlock)
            {
                var nodes = new List<Node>();
                var text = new StringBuilder();
                while (pos < s.Length)
                {
                    char c = s[pos];
                    if (c == '#' && At("##"))
                    {
                        int start = pos;
                        int end = s.IndexOf('\n', pos);
                        pos = end < 0 ? s.Length : end;
                        TrimDirectiveLine(text, start);
                        if (pos < s.Length && s[pos] == '\n')
                        {
                            pos++;
                        }
                        continue;
                    }
                    if (c == '#' && (AtWord("#end") || At("#{end}")))
                    {
                        if (!inBlock)
                        {
                            throw new ParseErrorException("#end without #foreach at " + pos);
                        }
                        int start = pos;
                        pos += At("#{end}") ? 6 : 4;
                        TrimDirectiveLine(text, start);
                        Flush(text, nodes);
                        return nodes;
                    }
                    if (c == '#' && (AtWord("#foreach") || At("#{foreach}")))
                    {
                        int start = pos;
                        pos += At("#{foreach}") ? 10 : 8;
                        Node loop = ParseForeachHead();
                        TrimDirectiveLine(text, start);
                        Flush(text, nodes);
                        loop.Body = ParseBlock(true);
                        nodes.Add(loop);
                        continue;
                    }
                    if (c == '$')
                    {
                        Node reference = ParseReference();
                        if (reference != null)
                        {
                            Flush(text, nodes);
                            nodes.Add(reference);
                            continue;
                        }
                    }
                    // Any other character is copied as plain text, so directives NVelocity would
                    // parse, such as #if, #else, #set, #macro or #* *# block comments, come out
                    // literally in this stub.
                    text.Append(c);
                    pos++;
                }
                if (inBlock)
                {
                    throw new ParseErrorException("#foreach without #end");
                }
                Flush(text, nodes);
                return nodes;
            }

            private Node ParseForeachHead()
            {
                SkipSpaces();
                Expect('(');
                SkipSpaces();
                Expect('$');
                string variable = Identifier();
                SkipSpaces();
                if (!AtWord("in"))
                {
                    throw new ParseErrorException("#foreach needs 'in' at " + pos);
                }
                pos += 2;
                SkipSpaces();
                Node list = ParseReference();
                if (list == null)
                {
                    throw new ParseErrorException("#foreach needs a list reference at " + pos);
                }
                SkipSpaces();
                Expect(')');
                return new Node { Kind = NodeKind.Foreach, Variable = variable, Names = list.Names };
            }

            /// <summary>$name, $!name, ${name}, $!{name}, each with .property parts; null when '$' starts no reference.</summary>
            private Node ParseReference()
            {
                int start = pos;
                pos++;
                bool quiet = Peek() == '!';
                if (quiet)
                {
                    pos++;
                }
                bool braced = Peek() == '{';
                if (braced)
                {
                    pos++;
                }
                if (!IsIdentifierStart(Peek()))
                {
                    pos = start;
                    return null;
                }
                var names = new List<string> { Identifier() };
                // Only property parts are taken here: a method call such as $a.b() resolves $a.b
                // and leaves the parentheses as text, whereas NVelocity invokes the method.
                while (Peek() == '.' && pos + 1 < s.Length && IsIdentifierStart(s[pos + 1]))
                {
                    pos++;
                    names.Add(Identifier());
                }
                if (braced)
                {
                    if (Peek() != '}')
                    {
                        pos = start;
                        return null;
                    }
                    pos++;
                }
                return new Node { Kind = NodeKind.Reference, Names = names.ToArray(), Quiet = quiet, Text = s.Substring(start, pos - start) };
            }

            /// <summary>
            /// When the directive at start stands alone on its line, drops the indentation before it
            /// and the rest of the line after it, line break included.
            /// </summary>
            private void TrimDirectiveLine(StringBuilder text, int start)
            {
                int lineStart = start;
                while (lineStart > 0 && (s[lineStart - 1] == ' ' || s[lineStart - 1] == '\t'))
                {
                    lineStart--;
                }
                if (lineStart > 0 && s[lineStart - 1] != '\n')
                {
                    return;
                }
                int after = pos;
                while (after < s.Length && (s[after] == ' ' || s[after] == '\t' || s[after] == '\r'))
                {
                    after++;
                }
                if (after < s.Length && s[after] != '\n')
                {
                    return;
                }
                int indent = start - lineStart;
                if (text.Length >= indent)
                {
                    text.Length -= indent;
                }
                pos = after < s.Length ? after + 1 : after;
            }

            private static void Flush(StringBuilder text, List<Node> nodes)
            {
                if (text.Length > 0)
                {
                    nodes.Add(new Node { Kind = NodeKind.Text, Text = text.ToString() });
                    text.Length = 0;
                }
            }

            private string Identifier()
            {
                int start = pos;
                while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_' || s[pos] == '-'))
                {
                    pos++;
                }
                return s.Substring(start, pos - start);
            }

            private static bool IsIdentifierStart(char c)
            {
                return char.IsLetter(c) || c == '_';
            }

            private char Peek()
            {
                return pos < s.Length ? s[pos] : '\0';
            }

            private bool At(string text)
            {
                return string.CompareOrdinal(s, pos, text, 0, text.Length) == 0;
            }

            /// <summary>text at pos, not followed by a further identifier character.</summary>
            private bool AtWord(string text)
            {
                int next = pos + text.Length;
                return At(text) && (next >= s.Length || !(char.IsLetterOrDigit(s[next]) || s[next] == '_'));
            }

            private void SkipSpaces()
            {
                while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                {
                    pos++;
                }
            }

            private void Expect(char c)
            {
                if (Peek() != c)
                {
                    throw new ParseErrorException("'" + c + "' expected at " + pos);
                }
                pos++;
            }
        }
    }

    /// <summary>A template that cannot be parsed.</summary>
    public class ParseErrorException : Exception
    {
        public ParseErrorException(string message)
            : base(message)
        {
        }
    }
}
