// Tests of the geocode workflow's rule file: the condition that guards the review task branch.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace Tests.SharePointFarm
{
    public class GeocodeWorkflowRulesTests
    {
        [Fact]
        public void Condition1_IsTheWorkflowsCreateTaskFlagBeingTrue()
        {
            Assembly assembly = typeof(ESRI.ArcGIS.Mapping.SharePoint.MapWebPartFeatureReceiver).Assembly;
            XElement rules;
            using (Stream stream = assembly.GetManifestResourceStream("ESRI.ArcGIS.Mapping.SharePoint.GeocodeWorkflow.GeocodeWorkflow.rules"))
            {
                rules = XElement.Load(stream);
            }

            XElement condition = rules.Descendants().Single(e => e.Name.LocalName == "RuleExpressionCondition" && (string)e.Attribute("Name") == "Condition1");
            XElement comparison = condition.Descendants().First(e => e.Name.LocalName == "CodeBinaryOperatorExpression");
            Assert.Equal("ValueEquality", (string)comparison.Attribute("Operator"));
            XElement property = comparison.Descendants().Single(e => e.Name.LocalName == "CodePropertyReferenceExpression");
            Assert.Equal("CreateTask", (string)property.Attribute("PropertyName"));
            Assert.Contains(property.Descendants(), e => e.Name.LocalName == "CodeThisReferenceExpression");
            Assert.Equal("true", comparison.Descendants().Single(e => e.Name.LocalName == "Boolean").Value);
        }
    }
}
