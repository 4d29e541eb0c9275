/*
 * Checks two parts of the desktop program outside its WPF views. The first climbs from the test
 * output folder to the desktop project, loads its App.config as XML, checks the SQL map settings
 * and creates the types the unity section registers for the logger and type-mapper factories. The
 * second builds the save XML for a form whose template file is absent and expects the exception to
 * name that file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using CALRIDEX.ADP.CELL.Controls.Form;
using CALRIDEX.PRIRORIO.CELL.Entities;
using CALRIDEX.PRIRORIO.Core.Logging;
using CALRIDEX.PRIRORIO.Core.TypeMapper;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using Microsoft.Practices.Unity.Configuration;
using Xunit;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;

namespace CALRIDEX.Tests
{
    /// <summary>
    /// The desktop program's non-WPF parts: its configuration file and the form XML a save sends
    /// (its round trip is in FormTests).
    /// </summary>
    public class DesktopTests
    {
        private static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void ProgramConfig_RegistersBothFactoriesTheStartupResolves()
        {
            var dir = new DirectoryInfo(Base);
            // Climbs one parent per pass. At the drive root Parent is null, so the next FullName
            // read throws and the test fails instead of looping.
            while (!Directory.Exists(Path.Combine(dir.FullName, "CALRIDEX.PRIVELIX.Desktop")))
            {
                dir = dir.Parent;
            }
            string configFile = Path.Combine(dir.FullName, "CALRIDEX.PRIVELIX.Desktop", "App.config");
            var config = new XmlDocument();
            config.Load(configFile);
            // ToDictionary throws on a repeated key, so a duplicated appSettings entry fails here.
            var appSettings = config.SelectNodes("/configuration/appSettings/add").Cast<XmlElement>().ToDictionary(e => e.GetAttribute("key"), e => e.GetAttribute("value"));
            Assert.Equal("SqlMap.config", appSettings["SqlMapFile"]);
            Assert.Equal("ProjectSqlMap.config", appSettings["ProjectSqlMapFile"]);

            // App.ConfigureFactories resolves these two from the unity section.
            var section = (UnityConfigurationSection)new UnityConfigurationSection().Create(null, null, config.GetElementsByTagName("unity")[0]);
            // Single demands exactly one registration per interface, so zero or two registrations
            // fail the test.
            var logger = section.Registrations.Single(r => r.From == typeof(ILoggerFactory));
            var mapper = section.Registrations.Single(r => r.From == typeof(ITypeMapperFactory));
            Assert.IsAssignableFrom<ILoggerFactory>(Activator.CreateInstance(logger.To));
            Assert.IsAssignableFrom<ITypeMapperFactory>(Activator.CreateInstance(mapper.To));
        }

        [Fact]
        public void BuildXml_WithoutTemplate_ThrowsNamingTheTemplate()
        {
            // The current user and to-do row are static state, so they are set before the build.
            AppContext.CurrentUser = new User { UserID = "U001", EnterpriseID = "SWS01" };
            LedgerData.SetTodo("XMBM", "XM001");
            var form = new DeclarationFormGeneric { BbDm = "NO_SUCH_TEMPLATE", CellDataArray = new FtclCellData[0] };

            var ex = Assert.Throws<FileNotFoundException>(() => new BuildData().BuildXml(form));
            Assert.Contains("NO_SUCH_TEMPLATE.xml", ex.Message);
        }
    }
}
