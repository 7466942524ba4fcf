/*
 * Forwards a ComboBox's SelectionChanged events to the nearest AddressFieldsMappingControl above
 * it in the visual tree. It calls that control's RaiseFieldMappingChanged with the original sender
 * and arguments. If no such ancestor exists when the selection changes, the event is dropped
 * without error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    public class AddressFieldMappingChangedBehavior : Behavior<ComboBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            
            if (AssociatedObject == null) return;

            // Removing the handler before adding it keeps a single subscription if OnAttached runs
            // more than once.
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AssociatedObject == null) return;

            // The ancestor is looked up on every change rather than cached; while the ComboBox is
            // not yet in the visual tree, no parent is found and nothing is forwarded.
            var addressMappingControl = FindAncestorOfType<AddressFieldsMappingControl>(AssociatedObject);

            if (addressMappingControl == null) return;

            addressMappingControl.RaiseFieldMappingChanged(sender, e);
        }

        /// <summary>
        /// Searches the visual tree for an ancestor of a DependencyObject that matches the type provided
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The DependencyObject whose ancestor of Type T we are want to find</param>
        /// <returns></returns>
        public T FindAncestorOfType<T>(DependencyObject obj) where T : DependencyObject
        {
            // Begins with the parent, so obj itself never matches even if it is a T. The loop
            // returns the nearest match, or ends with null once GetParent reaches the root.
            while (obj != null)
            {
                obj = VisualTreeHelper.GetParent(obj);

                T retobj = obj as T;
                if (retobj != null)
                    return retobj;
            }
            return null;
        }
    }
}
