/*
 * Resets the web part's theme to its defaults. On Execute it replaces the options' colour set with
 * a new one that has SyncDesignHostBrushes on, then tells that set to restore the default colours
 * to the application. Both CanExecute and Execute do nothing useful when the startup options are
 * null.
 */
using System;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public class RestoreDefaultThemeCommand : System.Windows.Input.ICommand
    {
        #region Constructor
        public RestoreDefaultThemeCommand(MapWebPartStartupOptions mapWebPartStartupOptions)
        {
            this.MapWebPartStartupOptions = mapWebPartStartupOptions;
        }
        #endregion

        #region Properties
        private MapWebPartStartupOptions MapWebPartStartupOptions { get; set; }

        #endregion

        #region ICommand
        public bool CanExecute(object parameter)
        {
            return (MapWebPartStartupOptions != null);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (MapWebPartStartupOptions == null)
            {
                return;
            }

            // Any colours the existing set held are discarded, not reset in place, so code that
            // keeps a reference to the old set still sees the old colours.
            MapWebPartStartupOptions.ApplicationColorSet = new ApplicationColorSet()
            {
                SyncDesignHostBrushes = true
            };
            // The defaults are pushed to the application only after the new set has been assigned
            // to the options.
            MapWebPartStartupOptions.ApplicationColorSet.RestoreDefaultsColorsToApplication();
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
