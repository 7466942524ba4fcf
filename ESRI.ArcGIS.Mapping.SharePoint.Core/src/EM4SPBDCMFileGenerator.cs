/*
 * Generates the XML text of a Business Data Connectivity model for one database table. Callers set
 * the public fields and then call GenerateSchema, which streams every element through one
 * XmlWriter into a StringBuilder. GenerateSchema writes the outer LobSystem and Entity structure
 * itself and hands off to private writers for the access lists, the identifier and three methods:
 * ReadList, ReadItem and Update. Each writer appends to whatever element is currently open, so the
 * calls must follow the nesting order. After writing, the text is patched to add the default
 * namespace and a utf-8 declaration.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Microsoft.BusinessData.MetadataModel;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// Holds the settings for one table model as public fields; GenerateSchema reads them all, and
    /// it needs FieldInfos and IdentityField to be non-null before it is called.
    /// </summary>
    public class EM4SPBdcmFileGenerator
    {
        public string Version;

        public string NameSpace;

        public string EntityName;

        public string DatabaseConnectionString;

        public string DatabaseTableName;

        public string GeometryColumnName;

        public string NativeSpatialType;

        /// <summary>
        /// Chooses the shape columns added to every method's type descriptors (BCSShapeX and
        /// BCSShapeY for LatLng, otherwise BCSShapeColumn) and decides the IsPointData method
        /// property.
        /// </summary>
        public BdcGeometryPattern GeometryPattern;

        public string GeometryServiceUrl;

        /// <summary>
        /// The order of this list sets the order of the FieldNames and FieldTypes properties and of
        /// the field type descriptors, so those lists stay position-aligned.
        /// </summary>
        public List<BDCDbField> FieldInfos;

        /// <summary>
        /// Matched against FieldInfos by BdcDbFieldName only; its type also becomes the TypeName of
        /// the entity's single Identifier.
        /// </summary>
        public BDCDbField IdentityField;

        private const string DEFAULT_NAMESPACE = "http://schemas.microsoft.com/windows/2007/BusinessDataCatalog";

        /// <summary>
        /// Returns the whole model as a string. The nesting it writes is Model, LobSystems,
        /// LobSystem (properties, access list, instances), then Entities, Entity (attributes,
        /// access list, identifiers, Methods).
        /// </summary>
        public string GenerateSchema()
        {
            if (Version == null)
            {
                this.Version = "1.0.0.0";
            }


                // Only the xsi and xsd prefixes are declared through the writer; the default
                // namespace is spliced into the text after writing.
                Dictionary<string, string> namespaces = new Dictionary<string, string>();
                namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                namespaces.Add("xsd", "http://www.w3.org/2001/XMLSchema");
                
                var stringBuilder = new StringBuilder();
                // A writer over a StringBuilder produces a declaration with encoding utf-16, which
                // the end of this method relies on when it computes offsets.
                var xmlWriter = XmlWriter.Create(stringBuilder);

                xmlWriter.WriteStartElement("Model");
                writeNamespaces(xmlWriter, namespaces);
                // Every name in the model derives from EntityName, e.g. a Parcels entity gives
                // ParcelsModel, ParcelsSystem and ParcelsInstance.
                xmlWriter.WriteAttributeString("Name", this.EntityName + "Model");
                xmlWriter.WriteAttributeString("DefaultDisplayName", this.EntityName + "Model");
                xmlWriter.WriteStartElement("LobSystems");
                xmlWriter.WriteStartElement("LobSystem");
                xmlWriter.WriteAttributeString("Name", this.EntityName + "System");
                xmlWriter.WriteAttributeString("Type", "Custom");
                writePropertyForLobSystem(xmlWriter);
                writeAccessControlLists(xmlWriter);
                xmlWriter.WriteStartElement("LobSystemInstances");
                xmlWriter.WriteStartElement("LobSystemInstance");
                xmlWriter.WriteAttributeString("Name", this.EntityName + "Instance");
                // The two end calls close LobSystemInstance and LobSystemInstances, so the
                // Entities element that follows is still inside LobSystem.
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("Entities");
                xmlWriter.WriteStartElement("Entity");

                // The entity's attributes must be written right after its start tag and before the
                // access list, because XmlWriter refuses attributes once child content has been
                // written.
                writeEntity(xmlWriter, this.EntityName, this.NameSpace);
                writeAccessControlLists(xmlWriter);
                // The name Identifier here must match the IdentifierName that writeMethods puts on
                // the identity field's type descriptors, which is how the model ties them
                // together.
                writeIdentifierForEntity(xmlWriter, "Identifier", this.IdentityField.BdcDbFieldType);

                xmlWriter.WriteStartElement("Methods");



                writeMethods(xmlWriter);

                // Closes, in order, Methods, Entity, Entities, then LobSystem, LobSystems and
                // Model; a missing call leaves the writer inside an open element and the text
                // incomplete.
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                // Flush is required before reading the StringBuilder, otherwise buffered output
                // would be missing from contents.
                xmlWriter.Flush();

                xmlWriter = null;

                string contents = stringBuilder.ToString();

                string replace = @"<?xml version=""1.0"" encoding=""utf-16""?>";
                // The offset skips the utf-16 declaration plus the seven characters of "<Model ",
                // e.g. 38 + 7 = 45, which lands on the first attribute of the root element.
                int startIndex = replace.Length + "<Model ".Length;
                string replacement = string.Format(@" xmlns=""{0}"" ", DEFAULT_NAMESPACE);
                // The default namespace is added as plain text because the elements were written
                // in no namespace, and declaring a different default namespace through the writer
                // on such an element would make it throw.
                contents = contents.Insert(startIndex, replacement);
                if (contents.StartsWith(replace))
                {
                    // Only the declaration is swapped; the body is kept unchanged, so the returned
                    // text declares utf-8.
                    contents = @"<?xml version=""1.0"" encoding=""utf-8""?>" + contents.Substring(replace.Length);
                }

                return contents;

        }

        /// <summary>
        /// Emits the same two principals with the same rights; it is called for the LobSystem, the
        /// Entity and each Method, so changing it changes all of them.
        /// </summary>
        private void writeAccessControlLists(XmlWriter writer)
        {
            writer.WriteStartElement("AccessControlList");
            writeAccessControlListEntry(writer, "NT Authority\\Authenticated Users");
            writeAccessControlListEntry(writer, "NT Authority\\Network Service");
            writer.WriteEndElement();
        }

        private void writeAccessControlListEntry(XmlWriter writer, string principal)
        {
            writer.WriteStartElement("AccessControlEntry");
            writer.WriteAttributeString("Principal", principal);

            // Every principal gets all four rights, one Right element each.
            string[] rights = new string[] { "Edit", "Execute", "SetPermissions", "SelectableInClients", };
            foreach (string right in rights)
            {
                writer.WriteStartElement("Right");
                writer.WriteAttributeString("BdcRight", right);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        private void writeEntity(XmlWriter writer, string entityName, string nameSpace)
        {
            writer.WriteAttributeString("Name",   entityName);
            writer.WriteAttributeString("DefaultDisplayName", entityName);
            writer.WriteAttributeString("Namespace", nameSpace);
            // The instance count is fixed at 1000 regardless of the table's size.
            writer.WriteAttributeString("EstimatedInstanceCount", "1000");
            writer.WriteAttributeString("Version", this.Version);

        }

        /// <summary>
        /// Used both for named method or LobSystem properties, where Value is filled in, and for
        /// type descriptors, where IdentifierName is set only for the identity field and left null
        /// otherwise.
        /// </summary>
        struct Property
        {
            public string Name;
            public string Type;
            public object Value;
            public string IdentifierName;
        }

        /// <summary>
        /// Plain data holders that writeMethods fills in and the matching write...ForEntity method
        /// turns into a Method element.
        /// </summary>
        class MethodBase
        {
            public string MethodName;
            public IEnumerable<Property> MethodProperties;
        }

        class FinderMethod : MethodBase
        {
            public IEnumerable<Property> ReturnTypeDescriptorProperties;
        }

        class SpecificFinderMethod : FinderMethod
        {
            public Property IdenfierProperty;
        }

        class DeleterMethod : FinderMethod
        {
            public Property IdenfierProperty;
        }

        class UpdaterMethod : MethodBase
        {
            public IEnumerable<Property> InTypeDescriptorProperties;
        }

        /// <summary>
        /// Builds one return descriptor list and shares the same list instance among ReadList,
        /// ReadItem and Update, then writes the methods in that order inside the open Methods
        /// element.
        /// </summary>
        private void writeMethods(XmlWriter write)
        {
            FinderMethod finderMethod = new FinderMethod();
            finderMethod.MethodName = "ReadList";
            finderMethod.MethodProperties = getMethodProperties();

            List<Property> returnTypeDescriptorProperties = new List<Property>();
            
            foreach(BDCDbField fieldInfo in FieldInfos)
            {
                
                // The identity field keeps its plain type and is tagged with IdentifierName
                // Identifier; if no field in FieldInfos matches by name, no descriptor carries the
                // identifier.
                if (fieldInfo.BdcDbFieldName == IdentityField.BdcDbFieldName)
                {
                    returnTypeDescriptorProperties.Add(new Property() { Name = fieldInfo.BdcDbFieldName, Type = fieldInfo.BdcDbFieldType, IdentifierName = "Identifier" });
                }
                else
                {
                    string fieldName = fieldInfo.BdcDbFieldType;
                    // Numeric types are wrapped in Nullable, so that, for example, System.Int32
                    // becomes System.Nullable`1[[System.Int32]], while System.String is left as it
                    // is.
                    if (fieldInfo.BdcDbFieldType.Contains("Int") || fieldInfo.BdcDbFieldType.Contains("Double") || fieldInfo.BdcDbFieldType.Contains("Decimal"))
                    {
                        fieldName = string.Format("System.Nullable`1[[{0}]]", fieldName);
                    }
                    returnTypeDescriptorProperties.Add(new Property() { Name = fieldInfo.BdcDbFieldName, Type = fieldName});
                }
            }
            // The extra shape descriptors come after the table fields and do not appear in the
            // FieldNames or FieldTypes properties, which getMethodProperties builds from
            // FieldInfos only.
            if (this.GeometryPattern == BdcGeometryPattern.LatLng)
            {
                returnTypeDescriptorProperties.Add(new Property() { Name = "BCSShapeX", Type = typeof(double).FullName });
                returnTypeDescriptorProperties.Add(new Property() { Name = "BCSShapeY", Type = typeof(double).FullName });
            }
            else
            {
                returnTypeDescriptorProperties.Add(new Property() { Name = "BCSShapeColumn", Type = typeof(string).FullName });
            }
            finderMethod.ReturnTypeDescriptorProperties = returnTypeDescriptorProperties;


            writeFinderMethodForEntity(write, EntityName, finderMethod);


            {
                SpecificFinderMethod specificFinderMethod = new SpecificFinderMethod();
                specificFinderMethod.MethodName = "ReadItem";
                specificFinderMethod.MethodProperties = getMethodProperties();
                specificFinderMethod.ReturnTypeDescriptorProperties = returnTypeDescriptorProperties;
                // Uses the same Identifier name as the entity's Identifiers element; it is written
                // as the ReadItem In parameter without ReadOnly.
                specificFinderMethod.IdenfierProperty = new Property() { IdentifierName = "Identifier", Name = this.IdentityField.BdcDbFieldName, Type = this.IdentityField.BdcDbFieldType};

                writeSpecificFinderMethodForEntity(write, EntityName, specificFinderMethod);

                {
                    UpdaterMethod updaterMethod = new UpdaterMethod();
                    updaterMethod.MethodName = "Update";
                    updaterMethod.MethodProperties = getMethodProperties();
                    // The update input reuses the finder's descriptors, so Update sees the same
                    // fields and shape columns, each marked UpdaterField by writeTypeDescriptor.
                    updaterMethod.InTypeDescriptorProperties = returnTypeDescriptorProperties;

                    writeUpdaterMethodForEntity(write, EntityName, updaterMethod);


                }
            }

        }

        /// <summary>
        /// Builds a new list of the connector settings on each call; writeMethods calls it once per
        /// method, so all three methods carry identical values.
        /// </summary>
        private IEnumerable<Property> getMethodProperties()
        {
            List<Property> properties = new List<Property>();
            List<BDCDbField> readOnlyFieldInfos = this.FieldInfos.FindAll((BDCDbField o) => { return o.IsReadOnly; });
            List<BDCDbField> allowDBNullFieldInfos = this.FieldInfos.FindAll((BDCDbField o) => { return o.AllowDBNull; });
            // Each name is wrapped in double brackets and joined by commas, e.g. fields OBJECTID
            // and Name give [[OBJECTID]],[[Name]]; an empty FieldInfos gives an empty string.
            string fieldNamesList = string.Join(",", FieldInfos.Select((BDCDbField o) => { return "[[" + o.BdcDbFieldName + "]]"; }).ToArray());
            string readOnlyFieldNames = string.Join(",", readOnlyFieldInfos.Select((BDCDbField o) => { return "[[" + o.BdcDbFieldName + "]]"; }).ToArray());
            string allowDBNullFieldNames = string.Join(",", allowDBNullFieldInfos.Select((BDCDbField o) => { return "[[" + o.BdcDbFieldName + "]]"; }).ToArray());
            // Types are joined without brackets, in the same order as FieldNames, so the nth type
            // belongs to the nth name.
            string fieldTypes = string.Join(",", FieldInfos.Select((BDCDbField o) => { return o.BdcDbFieldType; }).ToArray());
            properties.Add(new Property() { Name = "FieldNames", Type = typeof(string).FullName, Value = fieldNamesList });
            properties.Add(new Property() { Name = "ReadOnlyFieldNames", Type = typeof(string).FullName, Value = readOnlyFieldNames });
            properties.Add(new Property() { Name = "AllowDBNullFieldNames", Type = typeof(string).FullName, Value = allowDBNullFieldNames });
            properties.Add(new Property() { Name = "FieldTypes", Type = typeof(string).FullName, Value = fieldTypes });
            properties.Add(new Property() { Name = "ConnectionString", Type = typeof(string).FullName, Value = DatabaseConnectionString });
            properties.Add(new Property() { Name = "TableName", Type = typeof(string).FullName, Value = DatabaseTableName });
            properties.Add(new Property() { Name = "IdColumnName", Type = typeof(string).FullName, Value = IdentityField.BdcDbFieldName });
            properties.Add(new Property() { Name = "ShapeColumnName", Type = typeof(string).FullName, Value = GeometryColumnName });
            properties.Add(new Property() { Name = "NativeSpatialType", Type = typeof(string).FullName, Value = NativeSpatialType });
            // True only when GeometryPattern is LatLng; XmlWriter writes the bool as true or
            // false.
            properties.Add(new Property() { Name = "IsPointData", Type = typeof(bool).FullName, Value = GeometryPattern == BdcGeometryPattern.LatLng });
            properties.Add(new Property() { Name = "GeometryServiceUrl", Type = typeof(string).FullName, Value = GeometryServiceUrl });

            return properties;
        }

        private void writePropertyForLobSystem(XmlWriter writer)
        {
            List<Property> properties = new List<Property>();
            // The type name is followed by this generator's own assembly name, so the connector
            // type must be in the assembly that runs this code; the newline and spaces become part
            // of the value.
            properties.Add(
                new Property()
                {
                    Name = "SystemUtilityTypeName",
                    Type = typeof(string).FullName,
                    Value = string.Format(
"ESRI.ArcGIS.Mapping.SharePoint.Core.SqlServerConnector,\n          {0}", Assembly.GetExecutingAssembly().FullName)
                }
                );
            writeProperties(writer, properties);

        }



        /// <summary>
        /// Writes the Update method: its properties, access list, one In parameter with the entity
        /// descriptor in Updater mode, and an Updater method instance that has no return parameter.
        /// </summary>
        private void writeUpdaterMethodForEntity(XmlWriter writer, string entityName, UpdaterMethod updaterMethod)
        {
            writer.WriteStartElement("Method");
            writer.WriteAttributeString("Name", updaterMethod.MethodName);

            if (updaterMethod.MethodProperties != null)
            {
                writeProperties(writer, updaterMethod.MethodProperties);
            }

            this.writeAccessControlLists(writer);
            writer.WriteStartElement("Parameters");

            {
                writer.WriteStartElement("Parameter");
                writer.WriteAttributeString("Name", "In");
                writer.WriteAttributeString("Direction", "In");
                writeTypeDescriptorsForEntity(writer, entityName, updaterMethod.InTypeDescriptorProperties, MethodInstanceType.Updater);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            // Passing null means no ReturnParameterName attribute is written for the updater
            // instance.
            writeMethodInstance(writer, updaterMethod.MethodName + "Instance", "Updater", null);

            writer.WriteEndElement();

        }
        /// <summary>
        /// Writes the ReadItem method: an In parameter that holds only the identifier descriptor,
        /// and a return parameter named returnGeometry that holds the entity descriptor.
        /// </summary>
        private void writeSpecificFinderMethodForEntity(XmlWriter writer, string entityName, SpecificFinderMethod specificfinderMethod)
        {
            writer.WriteStartElement("Method");
            writer.WriteAttributeString("Name", specificfinderMethod.MethodName);
            if (specificfinderMethod.MethodProperties != null)
            {
                writeProperties(writer, specificfinderMethod.MethodProperties);
            }

            this.writeAccessControlLists(writer);

            writer.WriteStartElement("Parameters");

            writer.WriteStartElement("Parameter");
            writer.WriteAttributeString("Name", "In");
            writer.WriteAttributeString("Direction", "In");
            // The true flag marks this as an input parameter, which keeps ReadOnly off the
            // identifier here.
            writeTypeDescriptor(writer, specificfinderMethod.IdenfierProperty, MethodInstanceType.SpecificFinder, true);
            writer.WriteEndElement();

            writer.WriteStartElement("Parameter");
            writer.WriteAttributeString("Name", "returnGeometry");
            writer.WriteAttributeString("Direction", "Return");
            writeTypeDescriptorsForEntity(writer, entityName, specificfinderMethod.ReturnTypeDescriptorProperties, MethodInstanceType.SpecificFinder);
            writer.WriteEndElement();

            writer.WriteEndElement();
            // The return parameter name passed here must equal the Parameter name written above,
            // since the method instance refers to it.
            writeMethodInstance(writer, specificfinderMethod.MethodName + "Instance", "SpecificFinder", "returnGeometry");

            writer.WriteEndElement();
        }

        private void writeDeleterMethodForEntity(XmlWriter writer, string entityName, DeleterMethod deleterMethod)
        {
            writer.WriteStartElement("Method");
            writer.WriteAttributeString("Name", deleterMethod.MethodName);
            if (deleterMethod.MethodProperties != null)
            {
                writeProperties(writer, deleterMethod.MethodProperties);
            }

            this.writeAccessControlLists(writer);

            writer.WriteStartElement("Parameters");

            writer.WriteStartElement("Parameter");
            writer.WriteAttributeString("Name", "In");
            writer.WriteAttributeString("Direction", "In");
            writeTypeDescriptor(writer, deleterMethod.IdenfierProperty, MethodInstanceType.Creator, true);
            writer.WriteEndElement();

            writer.WriteEndElement();
            writeMethodInstance(writer, deleterMethod.MethodName + "Instance", "Deleter", "");

            writer.WriteEndElement();

        }

        /// <summary>
        /// Writes the ReadList method, whose return parameter is a collection descriptor named
        /// after the entity plus List, wrapping a single entity descriptor that holds the field
        /// descriptors.
        /// </summary>
        private void writeFinderMethodForEntity(XmlWriter writer, string entityName, FinderMethod finderMethod)
        {
            writer.WriteStartElement("Method");
            writer.WriteAttributeString("Name", finderMethod.MethodName);
            if (finderMethod.MethodProperties != null)
            {
                writeProperties(writer, finderMethod.MethodProperties);
            }

            this.writeAccessControlLists(writer);

            writer.WriteStartElement("Parameters");

            writer.WriteStartElement("Parameter");
            writer.WriteAttributeString("Name", "returnGeometries");
            writer.WriteAttributeString("Direction", "Return");

            writer.WriteStartElement("TypeDescriptor");

            // For example, entity Parcels gives ParcelsList of type DynamicType[].
            writer.WriteAttributeString("Name", string.Format("{0}List", entityName));

            writer.WriteAttributeString("TypeName", "Microsoft.BusinessData.Runtime.DynamicType[]");
            writer.WriteAttributeString("IsCollection", "true");


            writer.WriteStartElement("TypeDescriptors");
            writeTypeDescriptorsForEntity(writer, entityName, finderMethod.ReturnTypeDescriptorProperties, MethodInstanceType.Finder);
            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteEndElement();
            // Matches the returnGeometries parameter written above.
            writeMethodInstance(writer, finderMethod.MethodName + "Instance", "Finder", "returnGeometries");

            writer.WriteEndElement();

        }

        private void writeMethodInstance(XmlWriter writer, string name, string type, string returnParameterType)
        {
            writer.WriteStartElement("MethodInstances");
            writer.WriteStartElement("MethodInstance");
            writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("Type", type);
            // ReturnParameterName is written only when a non-empty name is given; null and empty
            // both leave it out.
            if (!string.IsNullOrEmpty(returnParameterType))
            {
                writer.WriteAttributeString("ReturnParameterName", returnParameterType);
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

        }


        /// <summary>
        /// Wraps the field descriptors in one non-collection DynamicType descriptor named after the
        /// entity, the shape each row takes in the finder, specific finder and updater.
        /// </summary>
        private void writeTypeDescriptorsForEntity(XmlWriter writer, string entityName, IEnumerable<Property> typeDescriptorProperties, MethodInstanceType miType)
        {
            writer.WriteStartElement("TypeDescriptor");

            writer.WriteAttributeString("Name", entityName);
            writer.WriteAttributeString("TypeName", "Microsoft.BusinessData.Runtime.DynamicType");
            writer.WriteAttributeString("IsCollection", "false");

            writeTypeDescriptors(writer,  typeDescriptorProperties, miType);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the properties as descriptors with isInParameterProperty false, so in finder
        /// modes the identity field gets ReadOnly.
        /// </summary>
        private void writeTypeDescriptors(XmlWriter writer, IEnumerable<Property> typeDescriptorProperties, MethodInstanceType miType)
        {
            writer.WriteStartElement("TypeDescriptors");
            foreach (Property typeDescriptorProperty in typeDescriptorProperties)
            {
                writeTypeDescriptor(writer, typeDescriptorProperty.Name, typeDescriptorProperty.Type, typeDescriptorProperty.IdentifierName, miType, false);
            }
            writer.WriteEndElement();
        }

        private void writeTypeDescriptor(XmlWriter writer, Property typeDescriptorProperty, MethodInstanceType miType, bool isInParameterProperty)
        {
            writeTypeDescriptor(writer, typeDescriptorProperty.Name, typeDescriptorProperty.Type, typeDescriptorProperty.IdentifierName, miType, isInParameterProperty);
        }
        /// <summary>
        /// Attribute rules: Updater mode marks every descriptor UpdaterField; an identifier name
        /// adds IdentifierName, and in Finder or SpecificFinder mode also ReadOnly unless the
        /// descriptor is an input. For example, the identity field is ReadOnly in the ReadList
        /// return but not in the ReadItem In parameter.
        /// </summary>
        private void writeTypeDescriptor(XmlWriter writer, string name, string typeName, string identifierName, MethodInstanceType miType, bool isInParameterProperty)
        {
            writer.WriteStartElement("TypeDescriptor");
            writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("TypeName", typeName);

            if (miType == MethodInstanceType.Updater)
            {
                writer.WriteAttributeString("UpdaterField", "true");
            }
            if (!string.IsNullOrEmpty(identifierName))
            {
                writer.WriteAttributeString("IdentifierName", identifierName);

                if(miType == MethodInstanceType.Finder || miType == MethodInstanceType.SpecificFinder)
            {
                if (!isInParameterProperty)
                {
                    writer.WriteAttributeString("ReadOnly", "true");
                }
            }
            }

            writer.WriteEndElement();

        }

        /// <summary>
        /// Writes one Identifiers block with a single identifier; the entity is keyed by one column
        /// only.
        /// </summary>
        private void writeIdentifierForEntity(XmlWriter writer, string singleIdentifierName, string typeName)
        {
            writer.WriteStartElement("Identifiers");
            writer.WriteStartElement("Identifier");
            writer.WriteAttributeString("Name", singleIdentifierName);
            writer.WriteAttributeString("TypeName", typeName);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Wraps the given properties in one Properties element, in the order the enumerable yields
        /// them.
        /// </summary>
        private void writeProperties(XmlWriter writer, IEnumerable<Property> properties)
        {
            writer.WriteStartElement("Properties");
            foreach (Property property in properties)
            {
                writeProperty(writer, property);
            }
            writer.WriteEndElement();
        }

        private static void writeProperty(XmlWriter writer, Property property)
        {
            writer.WriteStartElement("Property");
            writer.WriteAttributeString("Name", property.Name);
            writer.WriteAttributeString("Type", property.Type);
            // Value is written as element text through XmlWriter's typed conversion, so strings
            // come out as they are and bools in XML form.
            writer.WriteValue(property.Value ?? string.Empty);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Loops over the prefixes and writes each one as an xmlns:prefix declaration on the open
        /// element.
        /// </summary>
        private void writeNamespaces(XmlWriter writer, Dictionary<string, string> namespaces)
        {
            string defaultNamespace = DEFAULT_NAMESPACE;
            foreach (string prefix in namespaces.Keys)
            {
                if (namespaces.ContainsKey(prefix))
                {
                    defaultNamespace = namespaces[prefix];
                    writer.WriteAttributeString("xmlns", prefix, null, defaultNamespace);
                }
                else
                {
                    writer.WriteAttributeString("xmlns", defaultNamespace);
                }
            }
        }


        /// <summary>
        /// Reparses the text as an XmlDocument and saves it as a .bdcm file named after the entity,
        /// and only when the target directory already exists; otherwise it writes nothing.
        /// </summary>
        private void writeStringContentsToFile(string fileContents)
        {
            string directory = @"c:\temp\";

            if (Directory.Exists(directory))
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(fileContents);
                doc.Save(directory + EntityName + ".bdcm");
            }
        }
        
    }

}
