// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a method instance read from the model.
using System;
using System.Xml.Linq;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.BusinessData.Runtime;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcMethodInstance : IMethodInstance
    {
        private readonly BdcPropertyDictionary properties;

        internal BdcMethodInstance(XElement e, BdcMethod method)
        {
            Name = BdcXml.Attr(e, "Name");
            MethodInstanceType = (MethodInstanceType)Enum.Parse(typeof(MethodInstanceType), BdcXml.Attr(e, "Type"));
            ReturnParameterName = BdcXml.Attr(e, "ReturnParameterName");
            properties = BdcXml.Properties(e);
            Method = method;
        }

        public string Name { get; }

        public MethodInstanceType MethodInstanceType { get; }

        internal string ReturnParameterName { get; }

        internal BdcMethod Method { get; }

        public IMethod GetMethod()
        {
            return Method;
        }

        public INamedPropertyDictionary GetProperties()
        {
            return properties;
        }

        /// <summary>
        /// This stub always returns an empty collection. BDC returns filters built from the filter
        /// descriptors the method declares.
        /// </summary>
        public IFilterCollection GetFilters()
        {
            return new BdcFilterCollection();
        }

        // The fields of the return parameter: the children of its record (of the element of a collection).
        internal BdcFieldCollection ReturnFields()
        {
            BdcFieldCollection fields = new BdcFieldCollection();
            int index = Method.ParameterIndex(ReturnParameterName);
            if (index < 0)
                return fields;
            BdcTypeDescriptor root = Method.ParameterTypes[index];
            if (root == null)
                return fields;
            BdcTypeDescriptor record = root.IsCollection && root.Children.Count > 0 ? root.Children[0] : root;
            foreach (BdcTypeDescriptor child in record.Children)
                fields.Add(new Field(child));
            return fields;
        }
    }
}
