// Stand-in for SharePoint's list view web part: shows a list of the current web and, connected to another
// web part, provides the list's items as a table (one column per visible field).
namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Web.UI.WebControls.WebParts;

    public class XsltListViewWebPart : WebPart, IWebPartTable
    {
        public Guid ListId { get; set; }

        [ConnectionProvider("Table", "TableProvider")]
        public IWebPartTable GetTableProvider()
        {
            return this;
        }

        public PropertyDescriptorCollection Schema
        {
            get { return ((ITypedList)GetTable().DefaultView).GetItemProperties(null); }
        }

        public void GetTableData(TableCallback callback)
        {
            callback(GetTable().DefaultView);
        }

        private DataTable GetTable()
        {
            SPList list = SPContext.Current.Web.Lists[ListId];
            var table = new DataTable(list.Title);
            foreach (SPField field in list.Fields)
            {
                if (!field.Hidden && !table.Columns.Contains(field.InternalName))
                {
                    table.Columns.Add(field.InternalName, typeof(object));
                }
            }
            foreach (SPListItem item in list.Items)
            {
                DataRow row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    row[column] = item[column.ColumnName] ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
