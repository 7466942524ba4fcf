/*
 * Declares data contracts that carry database connection, table, field, entity and enrichment
 * settings as single serializable objects, so a workflow activity can receive a whole settings set
 * as one parameter. Only properties marked DataMember are written and read. They are serialized
 * under their property names, in alphabetical order, since no Order is given. A member missing
 * from incoming data keeps its default of null, false or zero. The types only hold values and run
 * no logic.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using ESRI.ArcGIS.Mapping.Core.GeoEnrich;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    ///  This is a data contract. Used with BCS workflow Activies which require workflow association
    /// Note: We can't paramaterize the workflow association activies because:
    /// -Workflow association parameters are not dependent properties <bug!>
    /// Workaround: wrap up the workflow definition parameters in this single custom data contract type as a workaround.
    /// We will use this data contract to pass in the entire set of parameters to the custom workflow association activity..
    /// </summary>
    [DataContract]
    public class BCSWorkflowAssociationData
    {
        /// <summary>
        /// Renaming any DataMember property changes the name it is serialized under, so data
        /// written under the old name is no longer read into it.
        /// </summary>
        [DataMember]
        public string ECTName { get; set; }
        [DataMember]
        public bool IsShapeXY { get; set; }
        [DataMember]
        public string DBConnString { get; set; }
        [DataMember]
        public string DBName { get; set; }
        [DataMember]
        public string DBServerName { get; set; }
        [DataMember]
        public string DBTableName { get; set; }
        [DataMember]
        public string GeometryField { get; set; }
        /// <summary>
        /// If this value is passed to setShapeColumn, it must be exactly
        /// Microsoft.SqlServer.Types.SqlGeography or Microsoft.SqlServer.Types.SqlGeometry; any
        /// other spelling or casing makes that method write no shape.
        /// </summary>
        [DataMember]
        public string NativeSpatialType { get; set; }
        [DataMember]
        public string IDField { get; set; }
        [DataMember]
        public bool UseExistECT { get; set; }
        [DataMember]
        public bool UseExistConnString { get; set; }
        [DataMember]
        public string ConnectListName { get; set; }
        [DataMember]
        public bool HasData { get; set; }
        /// <summary>
        /// May arrive as null when the sender left it out, so readers should check it before
        /// iterating.
        /// </summary>
        [DataMember]
        public string[] ExcludedFields { get; set; }
    }

    /// <summary>
    ///  This is a data contract. Used with GeoEnrich on Database.
    /// Note: We can't paramaterize the workflow association activies because:
    /// -Workflow association parameters are not dependent properties <bug!>
    /// Workaround: wrap up the workflow definition parameters in this single custom data contract type as a workaround.
    /// We will use this data contract to pass in the pack variables to the custom workflow association activity..
    /// </summary>
    [DataContract]
    public class GeoEnrichmentParameterDataContract
    {
        /// <summary>
        /// The array and its PackVariable items must themselves be serializable for this contract
        /// to be written; an omitted array deserializes as null.
        /// </summary>
        [DataMember]
        public string[] DataPacks { get; set; }

        [DataMember]
        public PackVariable[] Variables { get; set; }

        /// <summary>
        /// This is an int, so only whole values can be carried.
        /// </summary>
        [DataMember]
        public int Radii { get; set; }

        [DataMember]
        public string Unit { get; set; }

        [DataMember]
        public string GeoEnrichServerUrl { get; set; }

        [DataMember]
        public string SourceCountry { get; set; }
    }

    /// <summary>
    ///  This is a data contract. Used with Database association activies which require workflow association
    /// We will use this data contract to pass in the entire set of BDC Db parameters to the custom workflow association activity.
    /// </summary>
    [DataContract]
    public class BdcDbMetaData
    {
        [DataMember]
        public string BdcDbConnectionString { get; set; }

        /// <summary>
        /// A List member deserializes as null, not as an empty list, when it is absent from the
        /// data.
        /// </summary>
        [DataMember]
        public List<BDCDbTable> BdcDbTables { get; set; }
    }

    /// <summary>
    ///  This is a data contract. Used with Database association activies which require workflow association
    /// We will use this data contract to pass in the entire set of BDC Db parameters to the custom workflow association activity.
    /// </summary>
    [DataContract]
    public class BDCDbField
    {
        [DataMember]
        public string BdcDbFieldName { get; set; }

        [DataMember]
        public string BdcDbFieldType { get; set; }

        /// <summary>
        /// Each flag defaults to false when not sent, so a field reads as neither key nor unique
        /// unless the sender sets it.
        /// </summary>
        [DataMember]
        public bool IsKey { get; set; }

        [DataMember]
        public bool IsUnique { get; set; }

        [DataMember]
        public bool AllowDBNull { get; set; }

        [DataMember]
        public bool IsAutoIncrement { get; set; }

        [DataMember]
        public bool IsReadOnly { get; set; }
    }

    /// <summary>
    ///  This is a data contract. Used with Database association activies which require workflow association
    /// We will use this data contract to pass in the entire set of BDC Db parameters to the custom workflow association activity.
    /// </summary>
    [DataContract]
    public class BDCDbTable
    {
        [DataMember]
        public string BdcDbTableName { get; set; }

        [DataMember]
        public string BdcDbTableFullName { get; set; }

        [DataMember]
        public List<BDCDbField> BdcDbFields { get; set; }

        /// <summary>
        /// RowCount defaults to 0 when not sent, which looks the same as a table with no rows.
        /// </summary>
        [DataMember]
        public int RowCount { get; set; }
    }

    /// <summary>
    ///  This is a data contract. Used with Database association activies which require workflow association
    /// We will use this data contract to pass in the entire set of BDC Db parameters to the custom workflow association activity.
    /// </summary>
    [DataContract]
    public class BDCDbTableConnection
    {
        [DataMember]
        public string BdcDbConnectionString { get; set; }

        [DataMember]
        public string BdcDbTableName { get; set; }

        [DataMember]
        public string IdentityColumnName { get; set; }
    }
    
    /// <summary>
    ///  This is a data contract. Used with Database association activies which require workflow association
    /// We will use this data contract to pass in the entire set of BDC entity parameters to the custom workflow association activity.
    /// </summary>
    [DataContract]
    public class BdcEntityMetadata
    {
        [DataMember]
        public string BdcEntityName { get; set; }

        [DataMember]
        public string BdcConnectionString { get; set; }

        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public string IdFieldName { get; set; }

        [DataMember]
        public string GeometryFieldName { get; set; }

        /// <summary>
        /// FieldNames and FieldTypes are single strings, not arrays, so if they hold several
        /// fields, sender and reader must pack and split them the same way.
        /// </summary>
        [DataMember]
        public string FieldNames { get; set; }

        [DataMember]
        public string FieldTypes { get; set; }

        [DataMember]
        public string NativeSpatialType { get; set; }

        [DataMember]
        public bool IsPointData { get; set; }
    }
}
