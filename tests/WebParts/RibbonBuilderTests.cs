// Tests of the map web part's ribbon: every command of the map application and the base map gallery in it, the
// ids of user-added tools, the system ribbon's configuration form, filtering and the edit-mode Configure entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Tests.WebParts
{
    /// <summary>
    /// Component serves as the web part's client id. The system ribbon's ids carry it plus an
    /// underscore as a prefix, as SystemRibbon_ResolvesLabelsAndSurvivesItsStoredForm asserts.
    /// </summary>
    public class RibbonBuilderTests
    {
        private const string Component = "WebPartWPQ2";

        private static IEnumerable<RibbonControl> controlsOf(RibbonConfiguration configuration)
        {
            // Controls are flattened tab by tab and group by group in document order, so ID and
            // command lists can be compared position by position.
            return configuration.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Controls);
        }

        private static XmlDocument storedRibbon()
        {
            var document = new XmlDocument();
            // ToRibbonXml(false) gives the stored form of the ribbon with every system command.
            // Each caller gets a fresh document because the builder methods change it in place.
            document.LoadXml(RibbonBuilder.GetRibbonConfigurationWithAllSystemCommands(Component).ToRibbonXml(false));
            return document;
        }

        // The command ids of 011's command table (RibbonCommandHelper.getRibbonCommands), read from its source: the
        // system commands before the extension commands.
        private static IEnumerable<string> commandTableOfTheMapApp([CallerFilePath] string testFile = null)
        {
            // CallerFilePath supplies this file's compile-time path, and the helper's source is
            // found two directories above it. The test therefore needs the source tree present
            // where it was built.
            string source = File.ReadAllText(Path.Combine(Path.GetDirectoryName(testFile), "..", "..", "ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart", "src", "RibbonCommandHelper.cs"));
            int start = source.IndexOf("private Dictionary<string, ICommand> getRibbonCommands()");
            // The table runs from the method signature to the "// Configurable commands" marker.
            // If either text is missing, IndexOf gives -1 and Substring throws, so the test fails
            // instead of reading an empty table.
            string table = source.Substring(start, source.IndexOf("// Configurable commands", start) - start);
            // Only quoted ids in the MapWebPart command namespace are taken, each once.
            return Regex.Matches(table, "\"(ESRI\\.ArcGIS\\.Mapping\\.SharePoint\\.MapWebPart\\.[^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).Distinct();
        }

        [Fact]
        public void EditModeRibbon_HoldsEveryCommandOfTheMapAppAndTheBaseMapsOfTheList()
        {
            SPWeb web = SPFarm.Local.CreateSite("http://localhost/sites/ribbon" + Guid.NewGuid().ToString("N")).RootWeb;
            SPContext.Current = new SPContext(web);
            // The list order sets each base map's CommandValueId: Streets gets 0 and Imagery gets
            // 1.
            BaseMapsConfigListHelper.addBaseMapConfigurationList(web, new[]
            {
                new BaseMapInfo { Name = "Streets", DisplayName = "Streets map", Url = "http://127.0.0.1/streets", ThumbnailImage = "~site/streets.png" },
                new BaseMapInfo { Name = "Imagery", DisplayName = "Imagery map", Url = "http://127.0.0.1/imagery", ThumbnailImage = "~site/imagery.png" }
            });

            // As MapWebPart.addContextualTab builds it in edit mode from the ribbon with all system commands.
            XmlDocument ribbon = storedRibbon();
            // The order matters. The gallery goes in first so that its "~site/..." thumbnails are
            // rewritten by the site-relative step, and the Configure entries are added last.
            RibbonBuilder.BuildBaseMapsGallery(ribbon);
            RibbonBuilder.ProcessRibbonXmlForSiteRelativeUrls(ribbon, web.ServerRelativeUrl);
            RibbonBuilder.MakeExtensionControlsConfigurableInEditMode(ribbon, Component);

            // Every attribute value in the finished ribbon is collected, so a command counts as
            // present whichever attribute names it.
            var values = new HashSet<string>(ribbon.SelectNodes("//@*").Cast<XmlAttribute>().Select(a => a.Value));
            // Containers 011 still registers hold nothing now: the selection tools sit on the layer tab and the
            // configurable controls button in the ribbon group, where MapWebPart and MigrationHelper name them; the two
            // base map commands that nothing handles have no button.
            var legacy = new[] { "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ToolsTab", "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapTabConfigurableControlsGroup",
                "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.BrowseForBaseMap", "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.EnterUrlForBaseMap" };
            // Any command in the table, minus the legacy ids, that appears in no attribute is
            // reported here.
            Assert.Empty(commandTableOfTheMapApp().Except(legacy).Where(c => !values.Contains(c)));

            var buttons = ribbon.SelectNodes("//Gallery[@Command='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.BaseMapGallery']/GalleryButton").Cast<XmlElement>().ToList();
            // ToolTipTitle comes from DisplayName, and CommandValueId from the base map's position
            // in the list.
            Assert.Equal(new[] { "Streets map|0", "Imagery map|1" }, buttons.Select(b => b.GetAttribute("ToolTipTitle") + "|" + b.GetAttribute("CommandValueId")));
            Assert.All(buttons, b => Assert.Equal("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeBaseMap", b.GetAttribute("Command")));
            // "~site/imagery.png" becomes the server-relative site URL plus "/imagery.png".
            // TrimEnd('/') keeps a root site ("/") from giving "//".
            Assert.Equal(web.ServerRelativeUrl.TrimEnd('/') + "/imagery.png", buttons[1].GetAttribute("Image"));
        }

        [Fact]
        public void UserAddedTool_KeepsTheCommandIdsTheMapAppRegistersForIt()
        {
            // A tab, group and configurable tool as the map application's ribbon manager adds and stores them.
            string tabId = Guid.NewGuid().ToString(), groupId = Guid.NewGuid().ToString(), toolId = Guid.NewGuid().ToString();
            // Serialized straight to the stored XML, the form in which it is later read back.
            var stored = new RibbonConfiguration { Tabs = new List<RibbonTab> { new RibbonTab
            {
                Id = tabId, Title = "Mine", Command = tabId + ".Command",
                MaxSizeInfos = new List<GroupScalingInfo> { new GroupScalingInfo { GroupId = groupId, Size = "Large" } },
                Groups = new List<RibbonGroup> { new RibbonGroup
                {
                    Id = groupId, Title = "Tools", Command = groupId + ".Command", Template = "Ribbon.Templates.ArcGISMapWebPartTemplate",
                    Controls = new List<RibbonControl> { new RibbonControl(toolId) { Title = "Measure", Command = toolId + ".Command", CommandValueId = "Type=T;Assembly=A;IsCustomCommand=true;SupportsConfiguration=true" } }
                } }
            } } }.ToRibbonXml(false);

            // The component id is passed in, and the assert below shows that custom GUID ids do
            // not get its prefix.
            RibbonConfiguration read = RibbonBuilder.BuildRibbonConfigurationFromRibbonXml(stored, Component);
            RibbonTab tab = read.Tabs.Single();
            RibbonControl tool = controlsOf(read).Single();
            // MapWebPart hands 011 "{id}.Command" of a custom tab or group and the tool's ID, from which 011 registers
            // "{ID}.Command", "{ID}.Configure.Command" and "{ID}.FlyoutAnchor.Command": the ids stay the GUIDs.
            Assert.Equal(new[] { tabId, groupId, toolId }, new[] { tab.Id, tab.Groups.Single().Id, tool.ID });
            // The scaling entry still points at the same group id after reading.
            Assert.Equal(groupId, tab.MaxSizeInfos.Single().GroupId);

            var ribbon = new XmlDocument();
            ribbon.LoadXml(stored);
            // The method returns the Configure commands it adds. There is exactly one here: the
            // only control, whose CommandValueId carries SupportsConfiguration=true.
            Assert.Equal(new[] { toolId + ".Configure.Command" }, RibbonBuilder.MakeExtensionControlsConfigurableInEditMode(ribbon, Component));
            // The tool becomes a flyout anchor holding the tool's own button followed by its
            // Configure button.
            var flyout = (XmlElement)ribbon.SelectSingleNode("//FlyoutAnchor");
            Assert.Equal(toolId + ".FlyoutAnchor.Command", flyout.GetAttribute("Command"));
            Assert.Equal(new[] { toolId + ".Command", toolId + ".Configure.Command" }, flyout.SelectNodes(".//Button").Cast<XmlElement>().Select(b => b.GetAttribute("Command")));
        }

        [Fact]
        public void SystemRibbon_ResolvesLabelsAndSurvivesItsStoredForm()
        {
            RibbonConfiguration configuration = RibbonBuilder.GetRibbonConfigurationWithAllSystemCommands(Component);
            var ids = controlsOf(configuration).Select(c => c.ID).ToList();

            Assert.All(configuration.Tabs, t => Assert.StartsWith(Component + "_", t.Id));
            // Every title must be non-empty and must not be an unresolved "$Resources:" token.
            Assert.All(controlsOf(configuration), c => Assert.False(string.IsNullOrEmpty(c.Title) || c.Title.StartsWith("$Resources:")));

            // Round trip through the stored form. Ids and commands must come back in the same
            // order, so the stored form loses nothing.
            RibbonConfiguration reread = RibbonBuilder.BuildRibbonConfigurationFromRibbonXml(configuration.ToRibbonXml(false), Component);
            Assert.Equal(ids, controlsOf(reread).Select(c => c.ID).ToList());
            Assert.Equal(controlsOf(configuration).Select(c => c.Command), controlsOf(reread).Select(c => c.Command));
        }

        [Fact]
        public void BuildRibbonConfigurationFromRibbonXml_GivesNullForXmlItCannotRead()
        {
            // Unclosed XML makes the method return null rather than throw.
            Assert.Null(RibbonBuilder.BuildRibbonConfigurationFromRibbonXml("<ContextualGroup><Tab>", Component));
        }

        [Fact]
        public void FilterRibbonBasedOnAllowedCandidates_KeepsAllowedControlsAndTheTabsHoldingThem()
        {
            XmlDocument ribbon = storedRibbon();
            // Both candidate ids carry the component prefix, as the system ribbon's control ids
            // do.
            string allowed = Component + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ViewLayerGroup.ZoomToAll";
            string disallowed = Component + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ViewLayerGroup.RefreshLayer";
            var candidates = new List<RibbonControl> { new RibbonControl(allowed) { IsAllowed = true }, new RibbonControl(disallowed) { IsAllowed = false } };

            List<string> rootNames;
            // rootNames receives the ids of the tabs that still hold controls after filtering.
            RibbonBuilder.FilterRibbonBasedOnAllowedCandidates(ribbon, candidates, null, Component, out rootNames);

            // Only the layer tab holds the allowed control, so it is the only root left.
            Assert.Equal(new[] { Component + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab" }, rootNames);
            // Controls missing from the candidates are removed, as well as the one marked not
            // allowed, leaving only the allowed control.
            var remaining = ribbon.SelectNodes("//Controls/*").Cast<XmlElement>().Select(e => e.GetAttribute("Id")).ToList();
            Assert.Equal(new[] { allowed }, remaining);
            // Groups left with no controls are removed along with their scaling entries, so one
            // group and one scaling entry remain.
            Assert.Single(ribbon.SelectNodes("//Group"));
            Assert.Single(ribbon.SelectNodes("//Scaling/*"));
        }

        [Fact]
        public void MakeExtensionControlsConfigurableInEditMode_GivesConfigurableControlsTheCommandsTheMapAppHandles()
        {
            XmlDocument ribbon = storedRibbon();

            List<string> configureCommands = RibbonBuilder.MakeExtensionControlsConfigurableInEditMode(ribbon, Component);

            // In the system ribbon the print control is the only configurable one, so exactly one
            // Configure command comes back.
            Assert.Equal(new[] { "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand.Configure.Command" }, configureCommands);
            var flyout = (XmlElement)ribbon.SelectSingleNode("//FlyoutAnchor[@Id='" + Component + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.Print']");
            Assert.Equal("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand.FlyoutAnchor.Command", flyout.GetAttribute("Command"));
            var commands = flyout.SelectNodes(".//Button").Cast<XmlElement>().Select(b => b.GetAttribute("Command")).ToList();
            // The first button runs the print command itself; the second runs the Configure
            // command the method returned.
            Assert.Equal(new[] { "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand", configureCommands[0] }, commands);
        }
    }
}
