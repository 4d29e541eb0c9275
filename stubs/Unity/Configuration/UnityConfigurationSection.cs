// Stand-in for Microsoft.Practices.Unity.Configuration: LoadConfiguration() and the "unity" section of
// the application configuration file, in the subset this program uses:
//   <configSections>
//     <section name="unity" type="Microsoft.Practices.Unity.Configuration.UnityConfigurationSection, Microsoft.Practices.Unity" />
//   </configSections>
//   <unity xmlns="http://schemas.microsoft.com/practices/2010/unity">
//     <container>
//       <register type="Namespace.ILoggerFactory, Assembly" mapTo="Namespace.FileLoggerFactory, Assembly">
//         <lifetime type="singleton" />
//       </register>
//     </container>
//   </unity>
// type and mapTo are assembly-qualified type names; lifetime "singleton" keeps one object per
// container, none builds one per resolve.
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
        /// Registrations of the container, in file order.
        /// </summary>
        public IList<Registration> Registrations { get; private set; }

        public object Create(object parent, object configContext, XmlNode section)
        {
            UnityConfigurationSection result = new UnityConfigurationSection();
            result.Registrations = new List<Registration>();
            foreach (XmlNode register in section.SelectNodes("*[local-name()='container']/*[local-name()='register']"))
            {
                Registration registration = new Registration();
                registration.From = FindType(register, "type");
                registration.To = FindType(register, "mapTo");
                foreach (XmlNode lifetime in register.SelectNodes("*[local-name()='lifetime']"))
                {
                    string kind = lifetime.Attributes["type"] == null ? null : lifetime.Attributes["type"].Value;
                    if (kind != "singleton")
                    {
                        throw new ConfigurationErrorsException("Unknown lifetime type: " + kind, lifetime);
                    }
                    registration.Singleton = true;
                }
                result.Registrations.Add(registration);
            }
            return result;
        }

        private static Type FindType(XmlNode register, string attribute)
        {
            string typeName = register.Attributes[attribute] == null ? null : register.Attributes[attribute].Value;
            Type type = typeName == null ? null : Type.GetType(typeName, false);
            if (type == null)
            {
                throw new ConfigurationErrorsException("<register> needs a known type in " + attribute + ": " + typeName, register);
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

            public bool Singleton { get; set; }
        }
    }

    /// <summary>
    /// Container extension that applies the "unity" section.
    /// </summary>
    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Registers every type of the container in the application configuration's "unity"
        /// section; a file without the section leaves the container empty.
        /// </summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container)
        {
            UnityConfigurationSection section = (UnityConfigurationSection)ConfigurationManager.GetSection("unity");
            if (section != null)
            {
                foreach (UnityConfigurationSection.Registration registration in section.Registrations)
                {
                    container.RegisterType(registration.From, registration.To, registration.Singleton ? new ContainerControlledLifetimeManager() : null);
                }
            }
            return container;
        }
    }
}
