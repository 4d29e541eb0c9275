// Stand-in for Microsoft.Practices.Unity.Configuration: LoadConfiguration() and the "unity" section of
// the application configuration file, in the subset this program uses:
//   <configSections>
//     <section name="unity" type="Microsoft.Practices.Unity.Configuration.UnityConfigurationSection, Microsoft.Practices.Unity" />
//   </configSections>
//   <unity xmlns="http://schemas.microsoft.com/practices/2010/unity">
//     <alias alias="ILoggerFactory" type="Namespace.ILoggerFactory, Assembly" />
//     <container>
//       <register type="ILoggerFactory" mapTo="Namespace.FileLoggerFactory, Assembly">
//         <lifetime type="singleton" />
//       </register>
//     </container>
//   </unity>
// type and mapTo are an alias or an assembly-qualified type name; lifetime "singleton" (or
// "ContainerControlledLifetimeManager") keeps one object per container, none builds one per resolve.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>
    /// Reads the "unity" section into its registrations.
    /// </summary>
    public class UnityConfigurationSection : IConfigurationSectionHandler
    {
        /// <summary>
        /// Registrations of the unnamed container, in file order.
        /// </summary>
        public IList<Registration> Registrations { get; private set; }

        public object Create(object parent, object configContext, XmlNode section)
        {
            UnityConfigurationSection result = new UnityConfigurationSection();
            result.Registrations = new List<Registration>();
            Dictionary<string, string> aliases = new Dictionary<string, string>();
            foreach (XmlNode node in section.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.LocalName == "alias")
                {
                    aliases[Attribute(node, "alias", true)] = Attribute(node, "type", true);
                }
            }
            foreach (XmlNode container in section.ChildNodes)
            {
                if (container.NodeType != XmlNodeType.Element || container.LocalName != "container" || !string.IsNullOrEmpty(Attribute(container, "name", false)))
                {
                    continue;
                }
                foreach (XmlNode register in container.ChildNodes)
                {
                    if (register.NodeType != XmlNodeType.Element || register.LocalName != "register")
                    {
                        continue;
                    }
                    Registration registration = new Registration();
                    registration.From = FindType(Attribute(register, "type", true), aliases, register);
                    string mapTo = Attribute(register, "mapTo", false);
                    registration.To = string.IsNullOrEmpty(mapTo) ? registration.From : FindType(mapTo, aliases, register);
                    registration.Name = Attribute(register, "name", false);
                    foreach (XmlNode lifetime in register.ChildNodes)
                    {
                        if (lifetime.NodeType == XmlNodeType.Element && lifetime.LocalName == "lifetime")
                        {
                            string kind = Attribute(lifetime, "type", true);
                            if (kind != "singleton" && kind != "ContainerControlledLifetimeManager")
                            {
                                throw new ConfigurationErrorsException("Unknown lifetime type: " + kind, lifetime);
                            }
                            registration.Singleton = true;
                        }
                    }
                    result.Registrations.Add(registration);
                }
            }
            return result;
        }

        private static string Attribute(XmlNode node, string name, bool required)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null && required)
            {
                throw new ConfigurationErrorsException(string.Format("<{0}> needs the attribute {1}.", node.LocalName, name), node);
            }
            return attribute == null ? null : attribute.Value;
        }

        private static Type FindType(string name, Dictionary<string, string> aliases, XmlNode node)
        {
            string typeName;
            if (!aliases.TryGetValue(name, out typeName))
            {
                typeName = name;
            }
            Type type = Type.GetType(typeName, false);
            if (type == null)
            {
                throw new ConfigurationErrorsException("Type not found: " + typeName, node);
            }
            return type;
        }

        /// <summary>
        /// One register element.
        /// </summary>
        public class Registration
        {
            public Type From { get; set; }

            public Type To { get; set; }

            public string Name { get; set; }

            public bool Singleton { get; set; }
        }
    }

    /// <summary>
    /// Container extension that applies the "unity" section.
    /// </summary>
    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Registers every type of the default container in the application configuration's "unity"
        /// section; a file without the section leaves the container empty.
        /// </summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container)
        {
            UnityConfigurationSection section = (UnityConfigurationSection)ConfigurationManager.GetSection("unity");
            if (section != null)
            {
                foreach (UnityConfigurationSection.Registration registration in section.Registrations)
                {
                    container.RegisterType(registration.From, registration.To, registration.Name, registration.Singleton ? new ContainerControlledLifetimeManager() : null);
                }
            }
            return container;
        }
    }
}
