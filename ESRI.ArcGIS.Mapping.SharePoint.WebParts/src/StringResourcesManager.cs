/*
 * Tells the base string-resource manager which assembly and resource name to read this project's
 * localized strings from.
 */
using ESRI.ArcGIS.Mapping.Core;
using Microsoft.SharePoint.Administration;
using System.Web;
using System.Reflection;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
	public class StringResourcesManager : StringResourcesManagerBase
	{
		public override Assembly Assembly
		{
			get { return this.GetType().Assembly; }
		}

		public override string ResourceFileName
		{
			get { return "ESRI.ArcGIS.Mapping.SharePoint.WebParts.Resources.Strings"; }
		}
	}
}
