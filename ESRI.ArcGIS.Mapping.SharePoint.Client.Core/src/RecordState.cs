/*
 * Record display states; selection and highlighting combine as SelectedAndHighlighted.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    public enum RecordState
    {
        Normal,
        Selected,
        Highlighted,
        SelectedAndHighlighted
    }
}
