/*
 * Static helpers search an ASP.NET control tree in three ways: by ID, either through FindControl
 * or as a ClientID suffix; by exact runtime type among direct children or anywhere in a subtree;
 * and by exact runtime type among ancestors. Type matches use GetType() equality, so subclasses of
 * the requested type are not matched. Searches are depth-first and return the first match, or
 * null.
 */
using System;
using System.Web.UI;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    internal class WebControlUtils
    {

        public static Control RecurseFindControl(Control root, string id, bool resolveByClientId)
        {
            Control found = null;

            // The root is tested first, then its children in pre-order. An ordinal suffix match
            // lets "Box1" match "ctl00_Box1", but also "xBox1".
            if (resolveByClientId)
            {
                if (root.ClientID.EndsWith(id, StringComparison.Ordinal))
                    return root;

                if (root.Controls == null)
                    return null;

                foreach (Control child in root.Controls)
                {
                    found = RecurseFindControl(child, id, resolveByClientId);
                    if (found != null) break;
                }
            }
            else
            {
                //find local control first
                found = root.FindControl(id);
                
                //quit early if found
                if (found != null)
                    return found;

                if (root.Controls == null)
                    return null;

                foreach (Control child in root.Controls)
                {
                    found = RecurseFindControl(child, id, resolveByClientId);
                    if (found != null) break;
                }
            }

            return found;
        }

        /// <summary>
        /// Searches by server ID rather than by ClientID.
        /// </summary>
        public static Control RecurseFindControl(Control root, string id)
        {
            return RecurseFindControl(root, id, false);
        }

        public static Control GetChildControlByType(Control parent, Type controlType, int skipHowMany)
        {
            int skipped = 0;

            foreach (Control c in parent.Controls)
            {
                if (c.GetType() == controlType)
                {
                    // The post-increment counts matches before comparing. With skipHowMany = 1,
                    // the first match compares 0 >= 1 and is skipped, and the second compares 1 >=
                    // 1 and is returned.
                    if (skipped++ >= skipHowMany)
                    {
                        return c;
                    }
                }
            }

            return null;
        }

        public static Control GetChildControlByType(Control parent, Type controlType)
        {
            return GetChildControlByType(parent, controlType, 0);
        }

        /// <summary>
        /// The parent itself is tested first, then each child subtree in order.
        /// </summary>
        public static Control RecurseFindChildControlByType(Control parent, Type controlType)
        {
            if (parent == null)
                return null;

            System.Web.UI.Control foundCtl;

            if (parent.GetType() == controlType)
            {
                return parent;
            }
            else
            {
                foreach (Control ctl in parent.Controls)
                {
                    foundCtl = RecurseFindChildControlByType(ctl, controlType);

                    if (foundCtl != null)
                    {
                        return foundCtl;
                    }
                }
            }

            return null;


        }

        /// <summary>
        /// The search starts at child.Parent, so the child itself is never returned. Reaching the
        /// root without a match yields null.
        /// </summary>
        public static Control RecurseFindParentControlByType(Control child, Type controlType)
        {
            if (child == null)
                return null;

            Control parent = child.Parent;

            if (parent == null)
                return null;

            if (parent.GetType() == controlType)
            {
                return parent;
            }

            return RecurseFindParentControlByType(parent, controlType);
        }
    }
}
