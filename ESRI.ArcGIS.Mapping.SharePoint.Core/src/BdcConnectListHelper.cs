/*
 * Mirrors the rows returned by the entity's first finder into a list. Each source row is matched
 * to a list item by its first identifier value, which is stored in Title. Unseen identifiers get
 * new items, and the secondary columns and the shape fields chosen by the list's stored geometry
 * pattern are copied over. An item is saved only when something changed. The identifiers seen
 * during that pass then drive a query that deletes every list item whose Title is not among them,
 * so the copy must run before the delete. addExternalDataColumn creates the Business Data column
 * and default view columns that the copy later fills, and both paths use the same finder,
 * identifier and type-filtered field lookups on the entity given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.BusinessData;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.SharePoint.BusinessData.MetadataModel;
using Microsoft.SharePoint.BusinessData.SharedService;
using Microsoft.BusinessData.Runtime;
using System.Globalization;
using Microsoft.SharePoint.BusinessData.Runtime;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public class BdcConnectListHelper
    {
        public IEntity entity;
        /// <summary>
        /// When false, which is its default, the shape source fields are left out of both the
        /// created Business Data column and the copied secondary columns.
        /// </summary>
        private bool displayNativeGeometryField;
        /// <summary>
        /// A new array is built on every read, and matching against it is by substring, so any
        /// field whose name merely contains one of these names is treated as geometry.
        /// </summary>
        public String[] geometryColumns
        {
            get
            {
                return new string[] { "BCSShapeX", "BCSShapeY", "BCSShapeColumn" };
            }
        }

        /// <summary>
        /// Type names are matched by substring, so System.Int matches both System.Int32 and
        /// System.Int64. A type such as System.DateTime or System.Boolean matches none of them and
        /// never becomes a secondary column.
        /// </summary>
        public String[] typeFilter
        {
            get
            {
                return new string[] { "System.Int", "System.Double", "System.String", "System.Decimal" };
            }
        }

        public BdcConnectListHelper(IEntity entity)
        {
            this.entity = entity;
        }

        /// <summary>
        /// Keeps, in their original order, the fields whose names contain none of the geometry
        /// names; for example BCSShapeX and BCSShapeColumn are dropped while Name stays.
        /// </summary>
        public BDCDbField[] removeGeometryColumns(BDCDbField[] cols)
        {
            if (geometryColumns == null)
            {
                return cols;
            }
            List<BDCDbField> returnCols = new List<BDCDbField>();

            foreach (BDCDbField field in cols)
            {
                if (!geometryColumns.Cast<string>().Any(o => ((field.BdcDbFieldName.IndexOf(o)) > -1) ? true : false))
                {
                    returnCols.Add(field);
                }
            }

            return returnCols.ToArray();
        }



        //remove the rows that no longer exists in source

        public void updateConnectList(SPList list)
        {
            List<String> remainingIds = populateExternalDataColumn(list);
            deleteItems(list, remainingIds);
        }

        /// <summary>
        /// Returns the identifier of every source row read, as text. The list is filled inside the
        /// elevated delegate, which runs before this method returns, so the caller sees the
        /// complete set. If the Business Data column or the finder is missing, nothing is copied
        /// and the list comes back empty.
        /// </summary>
        public List<String> populateExternalDataColumn(SPList list)
        {
            List<String> remainingIds = new List<string>();
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (new AllowUnsafeUpdateScope(list.ParentWeb))
                {
                    //get the information about external data field from the selected list
                    String externalDataFieldName = SPListExtensions.GetRootFolderProperty(list, "ExternalDataFieldName") as String;
                    // This pattern decides which shape fields are copied further down; a value
                    // other than LatLng or ShapeAsJson leaves the shape fields untouched.
                    BdcGeometryPattern geometryPattern = (BdcGeometryPattern)SPListExtensions.GetRootFolderProperty(list, "ExternalGeometryPattern");
                    ILobSystem lobSystem = entity.GetLobSystem();
                    var lobSystemInstances = lobSystem.GetLobSystemInstances();
                    // Only the first LOB system instance is read from.
                    ILobSystemInstance lobSystemInstance = lobSystemInstances.First().Value;

                    //get the case-sensitive first readItem method name where we will get its ID field
                    String firstReadItemMethodName = getFirstMethodNameByType(MethodInstanceType.Finder);

                    // Source rows are matched to list items by this identifier's value, kept as
                    // text in the Title column.
                    String idFieldName = getFirstIdentityFieldName();

                    //get the information needed to create a new item

                    SPField field = null;
                    // The loop does not stop at a match, so if several Business Data fields share
                    // the stored internal name, the last one wins.
                    foreach (SPField f in list.Fields)
                    {
                        if (f.TypeAsString == "BusinessData" && f.InternalName == externalDataFieldName)
                        {
                            field = f;
                        }
                    }
                    //if the BDC field does not exist, return
                    if (field != null)
                    {
                        SPBusinessDataField bdc_field = field as SPBusinessDataField;
                        // Secondary list columns are named as this title, a colon and a space,
                        // then the source field name, for example 'Customers: City'.
                        String myBdcFieldName = field.Title;

                        BDCDbField[] fields = getSecondaryFieldsbyFilter(typeFilter);
                        if (!displayNativeGeometryField)
                        {
                            fields = removeGeometryColumns(fields);
                        }
                        if (firstReadItemMethodName != null)
                        {
                            IMethodInstance methodInstance = entity.GetMethodInstance(firstReadItemMethodName, MethodInstanceType.Finder);
                            IEntityInstanceEnumerator entityInstanceEnumerator = entity.FindFiltered(methodInstance.GetFilters(), lobSystemInstance);
                            while (entityInstanceEnumerator.MoveNext())
                            {
                                String title = entityInstanceEnumerator.Current[idFieldName].ToString();
                                remainingIds.Add(title);
                                bool updateFlag = false;
                                // Every source row scans all list items and compares Title with
                                // the identifier text, so a source identifier of 17 finds only an
                                // item whose Title is '17'.
                                SPListItem SPlistItem = list.Items.Cast<SPListItem>().Where(item1 => Object.Equals(item1[ListConstants.Title], title)).FirstOrDefault();
                                if (SPlistItem == null)  // create a new item if the id does not exist
                                {
                                    SPlistItem = list.Items.Add();
                                    SPlistItem[ListConstants.Title] = title;
                                    // The related field gets the encoded entity instance
                                    // identifier, while the Business Data column itself gets the
                                    // raw identifier value.
                                    SPlistItem[bdc_field.RelatedField] = Microsoft.SharePoint.BusinessData.Infrastructure.EntityInstanceIdEncoder.EncodeEntityInstanceId(new object[] { entityInstanceEnumerator.Current[idFieldName] });
                                    SPlistItem[myBdcFieldName] = entityInstanceEnumerator.Current[idFieldName];
                                    updateFlag = true;
                                }

                                try
                                {
                                    foreach (BDCDbField bdcField in fields)
                                    {
                                        if (entityInstanceEnumerator.Current[bdcField.BdcDbFieldName] != null)
                                        {
                                            if (SPlistItem[myBdcFieldName + ": " + bdcField.BdcDbFieldName] != null)
                                            {
                                                // Both values are converted to the source field's
                                                // declared type with the invariant culture before
                                                // comparing, so list text '42' and a source integer
                                                // 42 count as equal and do not mark the item
                                                // changed. A nullable type is unwrapped first
                                                // because Convert.ChangeType cannot target
                                                // Nullable<T>.
                                                Type fieldType = Type.GetType(bdcField.BdcDbFieldType);
                                                if (Nullable.GetUnderlyingType(fieldType) != null)
                                                {
                                                    fieldType = Nullable.GetUnderlyingType(fieldType);
                                                }
                                                object newValue = Convert.ChangeType(SPlistItem[myBdcFieldName + ": " + bdcField.BdcDbFieldName], fieldType, CultureInfo.InvariantCulture);
                                                object oldValue = Convert.ChangeType(entityInstanceEnumerator.Current[bdcField.BdcDbFieldName], fieldType, CultureInfo.InvariantCulture);
                                                if (!newValue.Equals(oldValue))
                                                {
                                                    updateFlag = true;
                                                }
                                            }
                                            else
                                            {
                                                updateFlag = true;
                                            }
                                            // The source value is always written; the comparison
                                            // above only decides whether the item gets saved.
                                            SPlistItem[myBdcFieldName + ": " + bdcField.BdcDbFieldName] = entityInstanceEnumerator.Current[bdcField.BdcDbFieldName];
                                        }
                                        else
                                        {
                                            // A null source value clears the list column, and
                                            // marks the item changed when the column held a value.
                                            if (SPlistItem[myBdcFieldName + ": " + bdcField.BdcDbFieldName] != null)
                                            {
                                                updateFlag = true;
                                            }
                                            SPlistItem[myBdcFieldName + ": " + bdcField.BdcDbFieldName] = null;
                                        }
                                    }
                                    switch (geometryPattern)
                                    {
                                        case BdcGeometryPattern.LatLng:
                                            // Coordinates are compared as doubles with the
                                            // invariant culture, so a stored 12.5 equal to a
                                            // source 12.5 is not rewritten. An empty ShapeX is
                                            // always filled and marks the item changed.
                                            if (SPlistItem["ShapeX"] != null)
                                            {
                                                if (Convert.ToDouble(SPlistItem["ShapeX"], CultureInfo.InvariantCulture) != Convert.ToDouble(entityInstanceEnumerator.Current["BCSShapeX"], CultureInfo.InvariantCulture))
                                                {
                                                    SPlistItem["ShapeX"] = entityInstanceEnumerator.Current["BCSShapeX"];
                                                    updateFlag = true;
                                                }
                                            }
                                            else
                                            {
                                                SPlistItem["ShapeX"] = entityInstanceEnumerator.Current["BCSShapeX"];
                                                updateFlag = true;
                                            }
                                            if (SPlistItem["ShapeY"] != null)
                                            {
                                                if (Convert.ToDouble(SPlistItem["ShapeY"], CultureInfo.InvariantCulture) != Convert.ToDouble(entityInstanceEnumerator.Current["BCSShapeY"], CultureInfo.InvariantCulture))
                                                {
                                                    SPlistItem["ShapeY"] = entityInstanceEnumerator.Current["BCSShapeY"];
                                                    updateFlag = true;
                                                }
                                            }
                                            else
                                            {
                                                SPlistItem["ShapeY"] = entityInstanceEnumerator.Current["BCSShapeY"];
                                                updateFlag = true;
                                            }
                                            break;
                                        case BdcGeometryPattern.ShapeAsJson:
                                            // The shape is compared by its string form; a null
                                            // source shape leaves the list's Shape as it is.
                                            if (entityInstanceEnumerator.Current["BCSShapeColumn"] != null)
                                            {
                                                try
                                                {
                                                    if (SPlistItem["Shape"] != null)
                                                    {
                                                        if (SPlistItem["Shape"].ToString() != entityInstanceEnumerator.Current["BCSShapeColumn"].ToString())
                                                        {
                                                            SPlistItem["Shape"] = entityInstanceEnumerator.Current["BCSShapeColumn"].ToString();
                                                            updateFlag = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        SPlistItem["Shape"] = entityInstanceEnumerator.Current["BCSShapeColumn"].ToString();
                                                        updateFlag = true;
                                                    }

                                                }
                                                catch
                                                {
                                                    // If reading or writing the shape fails, Shape is
                                                    // set to an empty string, and this step does not
                                                    // mark the item changed.
                                                    SPlistItem["Shape"] = String.Empty;
                                                }
                                            }
                                            break;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    throw ex;
                                }
                                //only update the item when necessary
                                if (updateFlag) SPlistItem.Update();
                            }
                        }
                        //don't forget submit the changes
                        list.Update();
                    }
                }

            });
            return remainingIds;
        }

        /// <summary>
        /// Builds one CAML query whose filter requires Title to differ from every kept identifier,
        /// then deletes everything it returns. For ids A and B the filter is And(Neq A, Neq B), for
        /// A alone Neq A. Values are XML-escaped, so an identifier such as 'A&amp;B' still
        /// compares as written.
        /// </summary>
        private static void deleteItems(SPList list, List<String> ids)
        {

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (new AllowUnsafeUpdateScope(list.ParentWeb))
                {

                    String combinedIdsQuery = null;
                    foreach (String id in ids)
                    {
                        String neq = String.Format("<Neq><FieldRef Name='Title' /><Value Type='Text'>{0}</Value></Neq>", System.Security.SecurityElement.Escape(id));
                        combinedIdsQuery = combinedIdsQuery == null ? neq : "<And>" + combinedIdsQuery + neq + "</And>";
                    }
                    SPQuery queryItem1 = new SPQuery();
                    // With no identifiers left every item is stale, and an empty query returns them all.
                    queryItem1.Query = combinedIdsQuery == null ? "" : "<Where>" + combinedIdsQuery + "</Where>";


                    //delete items if not in remainingIds
                    try
                    {
                        SPListItemCollection itemList = list.GetItems(queryItem1);
                        // Deleting from the end keeps the indexes of items not yet deleted
                        // unchanged, since removing an item shifts only the ones after it.
                        for (int i = (itemList.Count - 1); i >= 0; i--)//remove from the end of list
                        {
                            itemList.Delete(i);
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
            });



        }
        /// <summary>
        /// Returns at once if the list already has any Business Data column. Otherwise the new
        /// column is bound to the entity through the first LOB system instance and given the
        /// type-filtered secondary fields and the first identifier field. It is then added to the
        /// list and shown in the default view together with one view column per secondary field.
        /// </summary>
        public void addExternalDataColumn(SPList list, String externalDataFieldName)
        {

            if (SharepointUtils.GetNumOfFieldOfTypeName(list, "BusinessData") >= 1) return;

            SPBusinessDataField bdc_field = (list.Fields.CreateNewField("BusinessData", externalDataFieldName) as SPBusinessDataField);
            ILobSystem lobSystem = entity.GetLobSystem();
            var lobSystemInstances = lobSystem.GetLobSystemInstances();
            ILobSystemInstance lobSystemInstance = lobSystemInstances.First().Value;
            bdc_field.SystemInstanceName = lobSystemInstance.Name;
            bdc_field.EntityNamespace = entity.Namespace;
            bdc_field.EntityName = entity.Name;

            bdc_field.HasActions = true;

            BDCDbField[] fields = getSecondaryFieldsbyFilter(typeFilter);
            if (!displayNativeGeometryField)
            {
                fields = removeGeometryColumns(fields);
            }
            bdc_field.SetSecondaryFieldsNames(Array.ConvertAll(fields, item => item.BdcDbFieldName));
            bdc_field.BdcFieldName = getFirstIdentityFieldName();// explicit declaration


            list.Fields.Add(bdc_field);
            SPView myView = list.DefaultView;
            myView.ViewFields.Add(bdc_field.Title);
            foreach (BDCDbField field in fields)
            {
                // These names follow the same 'column: field' form that the copy writes to, so the
                // view shows the values the copy fills.
                myView.ViewFields.Add(String.Format("{0}: {1}", externalDataFieldName, field.BdcDbFieldName));
            }

            myView.Update();
        }
        /// <summary>
        /// Only the first instance of each method is examined, in the entity's method order. The
        /// returned name is that instance's, and null means no first instance has the requested
        /// type.
        /// </summary>
        public string getFirstMethodNameByType(MethodInstanceType type)
        {
            foreach (var current in entity.GetMethods())
            {
                var mi = current.Value.GetMethodInstances().First().Value;
                if (mi.MethodInstanceType == type)
                {
                    return mi.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Fields come from the first finder's view. A null filter keeps every field, and the
        /// result is null rather than empty when the entity has no finder.
        /// </summary>
        public BDCDbField[] getSecondaryFieldsbyFilter(String[] typefilter)
        {
            String firstReadItemMethodName = getFirstMethodNameByType(MethodInstanceType.Finder);
            if (firstReadItemMethodName != null)
            {
                IFieldCollection fieldCollection = entity.GetFinderView(firstReadItemMethodName).Fields;
                List<BDCDbField> returnFields = new List<BDCDbField>();
                foreach (Field field in fieldCollection)
                {
                    if ((typefilter == null) ? true : typefilter.Any(o => ((field.TypeDescriptor.TypeName.IndexOf(o)) > -1) ? true : false))
                    {
                        returnFields.Add(new BDCDbField { BdcDbFieldName = field.Name, BdcDbFieldType = field.TypeDescriptor.TypeName });
                    }
                }
                return returnFields.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Returns the first field in the finder view whose type descriptor is marked as an
        /// identifier, so with a compound identifier only that first part is used. Returns null
        /// when there is no finder or no identifier field.
        /// </summary>
        public String getFirstIdentityFieldName()
        {
            String firstReadItemMethodName = getFirstMethodNameByType(MethodInstanceType.Finder);
            if (firstReadItemMethodName != null)
            {
                IFieldCollection fieldCollection = entity.GetFinderView(firstReadItemMethodName).Fields;
                foreach (Field field in fieldCollection)
                {
                    if (field.TypeDescriptor.IsIdentifierSet)
                    {
                        return field.Name;
                    }
                }
                return null;
            }
            return null;
        }

    }
}
