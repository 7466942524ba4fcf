/*
 * Adds list-existence checks to a web, matching either by ID or by exact title; both scan every
 * list in the web's collection.
 */
using System;
using Microsoft.SharePoint;
using System.Linq;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public static class SPWebExtensions
    {
        /// <summary>
        /// Determines if a list exists in the current web using ID.
        /// </summary>
        /// <param name="web">The SPWeb.</param>
        /// <param name="ID">The list ID.</param>
        /// <returns>true if the list exists; otherwise false.</returns>
        public static bool ListExists(this SPWeb web, Guid ID)
        {
            return web.Lists.Cast<SPList>().Any(list => list.ID == ID);
        }

        /// <summary>
        /// Determines if a list exists in the current web using title.
        /// </summary>
        /// <param name="web">The SPWeb.</param>
        /// <param name="title">The list title.</param>
        /// <returns>true if the list exists; otherwise false.</returns>
        public static bool ListExists(this SPWeb web, string title)
        {
            // Title matching uses ordinal, case-sensitive equality, e.g. "tasks" does not match a
            // list titled "Tasks".
            return web.Lists.Cast<SPList>().Any(list => list.Title == title);
        }
    }
}
