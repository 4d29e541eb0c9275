// Stand-in for iBATIS.NET's DomSqlMapBuilder: reads a sqlMapConfig file (the SQLite provider, one
// data source, the list of statement files) and the statement files it names, and builds an
// ISqlMapper. Parsed statements are kept per config file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using IBatisNet.Common;
using IBatisNet.DataMapper.Configuration.Sql;
using IBatisNet.DataMapper.Configuration.Statements;
using IBatisNet.DataMapper.Exceptions;
using IBatisNet.DataMapper.MappedStatements;

namespace IBatisNet.DataMapper.Configuration
{
    public class DomSqlMapBuilder
    {
        /// <summary>The config file read by Configure() with no name, in the application base directory.</summary>
        public const string DEFAULT_FILE_CONFIG_NAME = "SqlMap.config";

        private class ParsedConfig
        {
            public string ConnectionString;
            public Dictionary<string, MappedStatement> Statements = new Dictionary<string, MappedStatement>();
        }

        /// <summary>
        /// Parsed configs are kept in a static cache by full path for the life of the process, so
        /// later edits to a config or statement file are not read again by Configure().
        /// iBATIS.NET's builder parses the files on each Configure() call.
        /// </summary>
        private static readonly Dictionary<string, ParsedConfig> cache = new Dictionary<string, ParsedConfig>(StringComparer.OrdinalIgnoreCase);

        public ISqlMapper Configure()
        {
            return Configure(DEFAULT_FILE_CONFIG_NAME);
        }

        /// <summary>
        /// Builds a mapper from a config file given by path, absolute or relative to the
        /// application base directory.
        /// </summary>
        public ISqlMapper Configure(string resource)
        {
            string path = ResolvePath(resource);
            ParsedConfig config;
            lock (cache)
            {
                if (!cache.TryGetValue(path, out config))
                {
                    config = Parse(path);
                    cache[path] = config;
                }
            }
            return new SqlMapper(new DataSource { ConnectionString = config.ConnectionString }, config.Statements);
        }

        /// <summary>A file name as the full path, relative names under the application base directory.</summary>
        private static string ResolvePath(string name)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
        }

        private static XmlDocument Load(string path)
        {
            if (!File.Exists(path))
                throw new ConfigurationException("File not found: " + path);
            var doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        private static IEnumerable<XmlElement> Elements(XmlNode parent, string localName = null)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(e => localName == null || e.LocalName == localName);
        }

        private static string Attr(XmlElement e, string name)
        {
            var a = e.Attributes[name];
            return a == null ? null : a.Value;
        }

        private static ParsedConfig Parse(string path)
        {
            var config = new ParsedConfig();
            XmlElement root = Load(path).DocumentElement;

            foreach (var database in Elements(root, "database"))
            {
                // Any provider whose name does not contain "sqlite" throws here. iBATIS.NET
                // supports other database providers too.
                foreach (var provider in Elements(database, "provider"))
                    if (Attr(provider, "name").IndexOf("sqlite", StringComparison.OrdinalIgnoreCase) < 0)
                        throw new ConfigurationException("Provider '" + Attr(provider, "name") + "' is not supported; only SQLite is.");
                foreach (var dataSource in Elements(database, "dataSource"))
                    config.ConnectionString = Attr(dataSource, "connectionString");
            }

            // All statement files are read first, so <include> finds <sql> fragments of any file.
            var maps = new List<KeyValuePair<string, XmlElement>>();
            foreach (var sqlMaps in Elements(root, "sqlMaps"))
                foreach (var sqlMap in Elements(sqlMaps, "sqlMap"))
                {
                    string file = Attr(sqlMap, "resource");
                    if (file == null)
                        throw new ConfigurationException("A <sqlMap> in " + path + " names no resource.");
                    string mapPath = ResolvePath(file);
                    maps.Add(new KeyValuePair<string, XmlElement>(mapPath, Load(mapPath).DocumentElement));
                }

            var aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var fragments = new Dictionary<string, XmlElement>();
            foreach (var map in maps)
            {
                foreach (var alias in Elements(map.Value, "alias"))
                    foreach (var typeAlias in Elements(alias, "typeAlias"))
                        aliases[Attr(typeAlias, "alias")] = Attr(typeAlias, "type");
                foreach (var statements in Elements(map.Value, "statements"))
                    foreach (var fragment in Elements(statements, "sql"))
                        fragments[Attr(fragment, "id")] = fragment;
            }

            var parser = new SqlParser(fragments);
            foreach (var map in maps)
            {
                foreach (var statements in Elements(map.Value, "statements"))
                    foreach (var element in Elements(statements))
                    {
                        if (element.LocalName == "sql")
                            continue;
                        if (!Statement.Kinds.Contains(element.LocalName))
                            throw new ConfigurationException("Unsupported element <" + element.LocalName + "> in " + map.Key);
                        string id = Attr(element, "id");
                        if (string.IsNullOrEmpty(id))
                            throw new ConfigurationException("A <" + element.LocalName + "> without id in " + map.Key);
                        // In this stub, resultMap and parameterMap attributes throw. In iBATIS.NET
                        // they define how parameters and result columns are mapped.
                        if (Attr(element, "resultMap") != null || Attr(element, "parameterMap") != null)
                            throw new ConfigurationException("Statement '" + id + "' in " + map.Key + ": resultMap/parameterMap are not supported, use resultClass and column aliases.");

                        var statement = new Statement(Attr(element, "resultClass"), aliases);
                        try
                        {
                            statement.Sql = new DynamicSql(parser.ParseChildren(element, id));
                        }
                        catch (ConfigurationException e)
                        {
                            throw new ConfigurationException(e.Message + " (" + map.Key + ")");
                        }
                        if (config.Statements.ContainsKey(id))
                            throw new ConfigurationException("Statement id '" + id + "' is defined twice (again in " + map.Key + ").");
                        config.Statements[id] = new MappedStatement(statement);
                    }
            }
            return config;
        }
    }

    public class ConfigurationException : DataMapperException
    {
        public ConfigurationException(string message) : base(message)
        {
        }
    }
}
