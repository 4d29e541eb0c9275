using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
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
    /// The desktop program's non-WPF parts: its configuration file and the form XML a save sends.
    /// </summary>
    [Collection("AppContext")]
    public class DesktopTests
    {
        private static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void ProgramConfig_RegistersBothFactoriesTheStartupResolves()
        {
            var dir = new DirectoryInfo(Base);
            while (!Directory.Exists(Path.Combine(dir.FullName, "007_CALRIDEXPRIVELIXDesktop")))
            {
                dir = dir.Parent;
            }
            string configFile = Path.Combine(dir.FullName, "007_CALRIDEXPRIVELIXDesktop", "App.config");
            var config = new XmlDocument();
            config.Load(configFile);
            var appSettings = XDocument.Load(configFile).Root.Element("appSettings").Elements("add").ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            Assert.Equal("SqlMap.config", appSettings["SqlMapFile"]);
            Assert.Equal("ProjectSqlMap.config", appSettings["ProjectSqlMapFile"]);

            // App.ConfigureFactories resolves these two from the unity section.
            var section = (UnityConfigurationSection)new UnityConfigurationSection().Create(null, null, config.GetElementsByTagName("unity")[0]);
            var logger = section.Registrations.Single(r => r.From == typeof(ILoggerFactory));
            var mapper = section.Registrations.Single(r => r.From == typeof(ITypeMapperFactory));
            Assert.IsAssignableFrom<ILoggerFactory>(Activator.CreateInstance(logger.To));
            Assert.IsAssignableFrom<ITypeMapperFactory>(Activator.CreateInstance(mapper.To));
        }

        [Fact]
        public void BuildXml_MergesTheFormCellsIntoItsTemplate()
        {
            string bbdm = "TEST_BUILDXML";
            Directory.CreateDirectory(Path.Combine(Base, "velocity"));
            File.WriteAllText(Path.Combine(Base, "velocity", bbdm + ".xml"),
                "<taxML xmlns=\"http://www.chinatax.gov.cn/dataspec/\"><BB_DATA>\n" +
                "  <NSRMC>$NSRMC</NSRMC>\n" +
                "  #foreach($r in $MX)\n" +
                "  <MX><XH>$velocityCount</XH><MC>$r.MC</MC><JE>$r.JE</JE><BZ>$!r.BZ</BZ></MX>\n" +
                "  #end\n" +
                "</BB_DATA></taxML>\n");
            SetSession();
            var form = new DeclarationFormGeneric
            {
                BbDm = bbdm,
                BbzlDm = "100001",
                CellDataArray = new[]
                {
                    new FtclCellData { IRow = 1, ICol = 1, CValue = "甲公司", Velocity = "$NSRMC" },
                    new FtclCellData { IRow = 3, ICol = 1, CValue = "现金", Velocity = "$MX.MC" },
                    new FtclCellData { IRow = 3, ICol = 2, CValue = "100.00", Velocity = "$MX.JE" },
                    new FtclCellData { IRow = 4, ICol = 1, CValue = "银行存款", Velocity = "$MX.MC" },
                    new FtclCellData { IRow = 4, ICol = 2, CValue = "250.50", Velocity = "$MX.JE" },
                    new FtclCellData { IRow = 5, ICol = 1, CValue = "不报送", Velocity = null }
                }
            };

            XElement root = XElement.Parse(new BuildData().BuildXml(form));

            Assert.Equal("U001", (string)root.Element("USERBM"));
            Assert.Equal("XM001", (string)root.Element("XMBM"));
            Assert.Equal("100001", (string)root.Element("BBZL_DM"));
            XElement data = root.Element("BB_DATA");
            Assert.Equal("甲公司", (string)data.Element("NSRMC"));
            // One MX element per form row, in row order, numbered from 1.
            var rows = data.Elements("MX").Select(e => (string)e.Element("XH") + "|" + (string)e.Element("MC") + "|" + (string)e.Element("JE") + "|" + (string)e.Element("BZ")).ToArray();
            Assert.Equal(new[] { "1|现金|100.00|", "2|银行存款|250.50|" }, rows);
        }

        [Fact]
        public void BuildXml_WithoutTemplate_ThrowsNamingTheTemplate()
        {
            SetSession();
            var form = new DeclarationFormGeneric { BbDm = "NO_SUCH_TEMPLATE", CellDataArray = new FtclCellData[0] };

            var ex = Assert.Throws<FileNotFoundException>(() => new BuildData().BuildXml(form));
            Assert.Contains("NO_SUCH_TEMPLATE.xml", ex.Message);
        }

        private static void SetSession()
        {
            AppContext.CurrentUser = new User { UserID = "U001", EnterpriseID = "SWS01" };
            var todo = new DataTable();
            todo.Columns.Add("XMBM");
            todo.Rows.Add("XM001");
            AppContext.CurrentTODO = todo.DefaultView[0];
        }
    }
}
