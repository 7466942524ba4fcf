/*
 * Contract for two-way conversion between a declared source type and a declared target type.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard {
    using System;

    #region json converters

    public interface IJsonTypeConverter {
        Type SourceType { get; }

        Type TargetType { get; }

        object ConvertTo(object obj);
        object ConvertFrom(object obj);
    }
    #endregion

}
