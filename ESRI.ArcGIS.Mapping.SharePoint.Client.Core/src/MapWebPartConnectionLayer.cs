/*
 * Turns the rows assigned to Data into map graphics when the layer initializes, using the base
 * layer's column settings and graphic creation.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Mapping.Core;

    public class MapWebPartConnectionLayer : SharePointGraphicsLayer
    {
        /// <summary>
        /// The Data being supplied to the layer.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> Data
        {
            get;
            set;
        }

        public override void Initialize()
        {
            base.Initialize();

            if (Data == null)
            {
                return;
            }

            // Rows need both coordinate columns or a shape column; with neither named,
            // initialization stops without building graphics.
            if (string.IsNullOrEmpty(XColumnName) || string.IsNullOrEmpty(YColumnName))
            {
                if (string.IsNullOrEmpty(ShapeColumnName))
                {
                    return;
                }
            }

            // Passing true replaces any existing graphics, and no completion callback is supplied.
            CreateGraphicsFromItems(
                Data,
                true,
                null);
        }
    }
}
