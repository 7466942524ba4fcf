/*
 * The metadata half of HeatMapSharePointLayer: the map's spatial reference the points are
 * projected to, and the check that the saved list and view still exist. A list or view that was
 * deleted and created again under the same title is found by title and its new IDs are kept.
 */
using System;
using System.ComponentModel;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Mapping.Controls.Design;
using ESRI.ArcGIS.Mapping.Core;
using Microsoft.SharePoint.Client;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    public partial class HeatMapSharePointLayer
    {
        [TypeConverter(typeof(SpatialReferenceTypeConverter))]
        public SpatialReference MapSpatialReference { get; set; }

        private void reconcileListAndViewMetaData(EventHandler onSuccess, EventHandler<ExceptionEventArgs> onFailed)
        {
            var clientContext = new ClientContext(SiteUrl);
            var list = clientContext.Web.Lists.GetById(ListId);
            var view = list.GetView(ViewId);
            clientContext.Load(list, lst => lst.Title);
            clientContext.Load(view, v => v.Title);
            clientContext.ExecuteQueryAsync((o, e) =>
            {
                ListTitle = list.Title;
                ViewTitle = view.Title;
                onSuccess(this, EventArgs.Empty);
            }, (o, e) =>
            {
                if (string.IsNullOrEmpty(ListTitle) || string.IsNullOrEmpty(ViewTitle))
                {
                    onFailed(this, new ExceptionEventArgs(e.Exception, null));
                    return;
                }
                var titleContext = new ClientContext(SiteUrl);
                var listByTitle = titleContext.Web.Lists.GetByTitle(ListTitle);
                var viewByTitle = listByTitle.Views.GetByTitle(ViewTitle);
                titleContext.Load(listByTitle, lst => lst.Id);
                titleContext.Load(viewByTitle, v => v.Id);
                titleContext.ExecuteQueryAsync((o2, e2) =>
                {
                    ListId = listByTitle.Id;
                    ViewId = viewByTitle.Id;
                    onSuccess(this, EventArgs.Empty);
                }, (o2, e2) => onFailed(this, new ExceptionEventArgs(e2.Exception, null)));
            });
        }
    }
}
