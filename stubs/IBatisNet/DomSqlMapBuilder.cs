// Stand-in for iBATIS.NET's DomSqlMapBuilder: reads a sqlMapConfig file (the SQLite provider, one
// data source, the list of statement files) and the statement files it names, and builds an
// ISqlMapper. Parsed statements are kept per config file and reused while no file has changed.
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
            public Dictionary<string, DateTime> Files = new Dictionary<string, DateTime>();
            public string DataSourceName;
            public string ConnectionString;
            public string ProviderName;
            public Dictionary<string, MappedStatement> Statements = new Dictionary<string, MappedStatement>();
        }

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
            string path = ResolvePath(resource, null);
            ParsedConfig config;
            lock (cache)
            {
                if (!cache.TryGetValue(path, out config) || config.Files.Any(f => !File.Exists(f.Key) || File.GetLastWriteTimeUtc(f.Key) != f.Value))
                {
                    config = Parse(path);
                    cache[path] = config;
                }
            }
            var dataSource = new DataSource
            {
                Name = config.DataSourceName,
                ConnectionString = config.ConnectionString,
                ProviderName = config.ProviderName
            };
            return new SqlMapper(dataSource, config.Statements);
        }

        internal static string ResolvePath(string resource, string relativeTo)
        {
            if (string.IsNullOrWhiteSpace(resource))
                throw new ConfigurationException("No file name given.");
            string name = resource.Trim();
            if (name.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                name = new Uri(name).LocalPath;
            name = name.Replace('\\', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(name))
                return Path.GetFullPath(name);
            string fromBase = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
            if (File.Exists(fromBase) || relativeTo == null)
                return fromBase;
            string fromConfig = Path.GetFullPath(Path.Combine(relativeTo, name));
            return File.Exists(fromConfig) ? fromConfig : fromBase;
        }

        private static XmlDocument Load(string path, ParsedConfig config)
        {
            if (!File.Exists(path))
                throw new ConfigurationException("File not found: " + path);
            var doc = new XmlDocument();
            doc.Load(path);
            config.Files[path] = File.GetLastWriteTimeUtc(path);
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
            XmlElement root = Load(path, config).DocumentElement;

            foreach (var database in Elements(root, "database"))
            {
                foreach (var provider in Elements(database, "provider"))
                    config.ProviderName = Attr(provider, "name");
                foreach (var dataSource in Elements(database, "dataSource"))
                {
                    config.DataSourceName = Attr(dataSource, "name");
                    config.ConnectionString = Attr(dataSource, "connectionString");
                }
            }
            if (!string.IsNullOrEmpty(config.ProviderName) && config.ProviderName.IndexOf("sqlite", StringComparison.OrdinalIgnoreCase) < 0)
                throw new ConfigurationException("Provider '" + config.ProviderName + "' is not supported; only SQLite is.");

            // All statement files are read first, so <include> finds <sql> fragments of any file.
            var maps = new List<KeyValuePair<string, XmlElement>>();
            foreach (var sqlMaps in Elements(root, "sqlMaps"))
                foreach (var sqlMap in Elements(sqlMaps, "sqlMap"))
                {
                    string file = Attr(sqlMap, "resource") ?? Attr(sqlMap, "url");
                    if (file == null)
                        throw new ConfigurationException("A <sqlMap> in " + path + " names no resource.");
                    string mapPath = ResolvePath(file, Path.GetDirectoryName(path));
                    maps.Add(new KeyValuePair<string, XmlElement>(mapPath, Load(mapPath, config).DocumentElement));
                }

            var aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var fragments = new Dictionary<string, XmlElement>();
            foreach (var map in maps)
            {
                string ns = Attr(map.Value, "namespace");
                foreach (var alias in Elements(map.Value, "alias"))
                    foreach (var typeAlias in Elements(alias, "typeAlias"))
                        aliases[Attr(typeAlias, "alias")] = Attr(typeAlias, "type");
                foreach (var statements in Elements(map.Value, "statements"))
                    foreach (var fragment in Elements(statements, "sql"))
                    {
                        fragments[Attr(fragment, "id")] = fragment;
                        if (!string.IsNullOrEmpty(ns))
                            fragments[ns + "." + Attr(fragment, "id")] = fragment;
                    }
            }

            var parser = new SqlParser(fragments);
            foreach (var map in maps)
            {
                string ns = Attr(map.Value, "namespace");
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
                        if (Attr(element, "resultMap") != null || Attr(element, "parameterMap") != null)
                            throw new ConfigurationException("Statement '" + id + "' in " + map.Key + ": resultMap/parameterMap are not supported, use resultClass and column aliases.");

                        var statement = new Statement(element.LocalName, id, Attr(element, "parameterClass"),
                            Attr(element, "resultClass"), aliases);
                        var nodes = new List<XmlNode>();
                        foreach (XmlNode child in element.ChildNodes)
                        {
                            var childElement = child as XmlElement;
                            if (childElement != null && childElement.LocalName == "selectKey")
                                statement.SelectKey = new SelectKey(Attr(childElement, "property"), Attr(childElement, "type"),
                                    Attr(childElement, "resultClass"), aliases, new DynamicSql(parser.ParseChildren(childElement, id)));
                            else
                                nodes.Add(child);
                        }
                        try
                        {
                            statement.Sql = new DynamicSql(parser.Parse(nodes, id));
                        }
                        catch (ConfigurationException e)
                        {
                            throw new ConfigurationException(e.Message + " (" + map.Key + ")");
                        }
                        var mapped = new MappedStatement(statement);
                        Register(config, id, mapped, map.Key);
                        if (!string.IsNullOrEmpty(ns))
                            config.Statements[ns + "." + id] = mapped;
                    }
            }
            return config;
        }

        private static void Register(ParsedConfig config, string id, MappedStatement mapped, string file)
        {
            if (config.Statements.ContainsKey(id))
                throw new ConfigurationException("Statement id '" + id + "' is defined twice (again in " + file + ").");
            config.Statements[id] = mapped;
        }
    }

    public class ConfigurationException : DataMapperException
    {
        public ConfigurationException(string message) : base(message)
        {
        }
    }
}
