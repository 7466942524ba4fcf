// Tests of the map web part's ribbon: the system ribbon, its configuration form, filtering and the edit-mode Configure entries.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using Xunit;

namespace Tests.WebParts
{
    public class RibbonBuilderTests
    {
        private const string Component = "WebPartWPQ2";

        private static IEnumerable<RibbonControl> controlsOf(RibbonConfiguration configuration)
        {
            return configuration.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Controls);
        }

        private static XmlDocument storedRibbon()
        {
            var document = new XmlDocument();
            document.LoadXml(RibbonBuilder.GetRibbonConfigurationWithAllSystemCommands(Component).ToRibbonXml(false));
            return document;
        }

        [Fact]
        public void SystemRibbon_HoldsTheWebPartsDefaultControlsWithLabelsAndSurvivesItsStoredForm()
        {
            RibbonConfiguration configuration = RibbonBuilder.GetRibbonConfigurationWithAllSystemCommands(Component);
            var defaults = (List<RibbonControl>)typeof(MapWebPart).GetMethod("getDefaultRibbonControls", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Component });
            var ids = controlsOf(configuration).Select(c => c.ID).ToList();

            Assert.All(defaults, d => Assert.Contains(d.ID, ids));
            Assert.All(configuration.Tabs, t => Assert.StartsWith(Component + "_", t.Id));
            Assert.All(controlsOf(configuration), c => Assert.False(string.IsNullOrEmpty(c.Title) || c.Title.StartsWith("$Resources:")));

            RibbonConfiguration reread = RibbonBuilder.BuildRibbonConfigurationFromRibbonXml(configuration.ToRibbonXml(false), Component);
            Assert.Equal(ids, controlsOf(reread).Select(c => c.ID).ToList());
            Assert.Equal(controlsOf(configuration).Select(c => c.Command), controlsOf(reread).Select(c => c.Command));
        }

        [Fact]
        public void BuildRibbonConfigurationFromRibbonXml_GivesNullForXmlItCannotRead()
        {
            Assert.Null(RibbonBuilder.BuildRibbonConfigurationFromRibbonXml("<ContextualGroup><Tab>", Component));
        }

        [Fact]
        public void FilterRibbonBasedOnAllowedCandidates_KeepsAllowedControlsAndTheTabsHoldingThem()
        {
            XmlDocument ribbon = storedRibbon();
            string allowed = Component + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ViewLayerGroup.ZoomToAll";
            string disallowed = Component + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ViewLayerGroup.RefreshLayer";
            var candidates = new List<RibbonControl> { new RibbonControl(allowed) { IsAllowed = true }, new RibbonControl(disallowed) { IsAllowed = false } };

            List<string> rootNames;
            RibbonBuilder.FilterRibbonBasedOnAllowedCandidates(ribbon, candidates, null, Component, out rootNames);

            Assert.Equal(new[] { Component + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab" }, rootNames);
            var remaining = ribbon.SelectNodes("//Controls/*").Cast<XmlElement>().Select(e => e.GetAttribute("Id")).ToList();
            Assert.Equal(new[] { allowed }, remaining);
            Assert.Single(ribbon.SelectNodes("//Group"));
            Assert.Single(ribbon.SelectNodes("//Scaling/*"));
        }

        [Fact]
        public void MakeExtensionControlsConfigurableInEditMode_GivesConfigurableControlsTheCommandsTheMapAppHandles()
        {
            XmlDocument ribbon = storedRibbon();

            List<string> configureCommands = RibbonBuilder.MakeExtensionControlsConfigurableInEditMode(ribbon, Component);

            Assert.Equal(new[] { "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand.Configure.Command" }, configureCommands);
            var flyout = (XmlElement)ribbon.SelectSingleNode("//FlyoutAnchor[@Id='" + Component + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.Print']");
            Assert.Equal("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand.FlyoutAnchor.Command", flyout.GetAttribute("Command"));
            var commands = flyout.SelectNodes(".//Button").Cast<XmlElement>().Select(b => b.GetAttribute("Command")).ToList();
            Assert.Equal(new[] { "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand", configureCommands[0] }, commands);
        }
    }
}
