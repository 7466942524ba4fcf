/*
 * The theme colour that a ribbon theme command changes in the application's colour set.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public enum ThemeColorProperty
    {
        Dark1,
        Light1,
        Light2,
        Accent,
        AccentText,
        SelectionColor,
        SelectionColorOutline
    }
}
