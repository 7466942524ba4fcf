/*
 * Command bound to a theme colour picker that applies one colour to the web part's application
 * colour set. The colour is read as a hex string from index 0 of a browser ScriptObject passed as
 * the parameter, and the property it sets is fixed at construction by PropertyName. If the options
 * hold no colour set yet, one is created with SyncDesignHostBrushes on before the colour is
 * applied.
 */
using System;
using System.Windows.Browser;
using System.Windows.Media;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public class ApplyThemeChangeCommand : System.Windows.Input.ICommand
    {
        #region Constructor
        public ApplyThemeChangeCommand(MapWebPartStartupOptions mapWebPartStartupOptions, ThemeColorProperty propertyName)
        {
            this.MapWebPartStartupOptions = mapWebPartStartupOptions;
            this.PropertyName = propertyName;
        }       
        #endregion
        #region Properties
        private MapWebPartStartupOptions MapWebPartStartupOptions { get; set; }
        private ThemeColorProperty PropertyName { get; set; }
        #endregion

        #region ICommand
        public bool CanExecute(object parameter)
        {
            return (MapWebPartStartupOptions != null) ;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Execute returns without doing anything when the parameter is not a ScriptObject or
            // its first entry is not a non-empty string.
            ScriptObject scriptObject = parameter as ScriptObject;
            if (scriptObject == null)
            {
                return;
            }
            
            string hexColor = scriptObject.GetProperty(0) as string;
            if (string.IsNullOrEmpty(hexColor))
            {
                return;
            }

            System.Windows.Media.Color color = Utils.FromHex(hexColor);
            // Creating the colour set lazily means the first colour change also starts syncing
            // design host brushes; later calls reuse the same set.
            if (MapWebPartStartupOptions.ApplicationColorSet == null)
            {
                MapWebPartStartupOptions.ApplicationColorSet = new ApplicationColorSet()
                {
                    SyncDesignHostBrushes = true
                };
            }

            // PropertyName decides which theme slot receives the converted colour.
            ThemeColorHelper.ApplyColorProperty(MapWebPartStartupOptions.ApplicationColorSet, color, this.PropertyName);
        }

        protected virtual void OnCanExecuteChanged()
        {
            EventHandler canExecuteChanged = this.CanExecuteChanged;
            if (canExecuteChanged != null)
            {
                canExecuteChanged(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
