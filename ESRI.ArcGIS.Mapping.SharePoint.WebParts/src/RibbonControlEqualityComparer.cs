/*
 * Treats ribbon controls as equal when their IDs match, so hashed collections count same-ID
 * controls as duplicates, and a null ID hashes to zero.
 */
using ESRI.ArcGIS.Mapping.Core;
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
  internal class RibbonControlEqualityComparer : IEqualityComparer<RibbonControl>
  {
    public bool Equals(RibbonControl rc1, RibbonControl rc2)
    {
      return String.Equals(rc1.ID, rc2.ID);
    }

    public int GetHashCode(RibbonControl obj)
    {
      if (obj.ID == null)
      {
        return 0;
      }

      return obj.ID.GetHashCode();
    }

  }
}
