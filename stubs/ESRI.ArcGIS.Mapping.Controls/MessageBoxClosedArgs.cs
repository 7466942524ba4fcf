// Stand-in for the mapping framework: the button a message box was closed with.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows;

    public class MessageBoxClosedArgs : EventArgs
    {
        public MessageBoxResult Result { get; set; }
    }
}
