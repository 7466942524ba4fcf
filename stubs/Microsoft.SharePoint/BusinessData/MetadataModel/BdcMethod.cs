// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a method read from the model: its properties, parameters in order, and instances.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcMethod : IMethod
    {
        private readonly BdcPropertyDictionary properties;
        private readonly BdcMethodInstanceDictionary instances = new BdcMethodInstanceDictionary();

        internal BdcMethod(XElement e)
        {
            Name = BdcXml.Attr(e, "Name");
            properties = BdcXml.Properties(e);
            List<XElement> parameters = BdcXml.Children(e, "Parameters", "Parameter").ToList();
            ParameterNames = parameters.Select(p => BdcXml.Attr(p, "Name")).ToList();
            ParameterTypes = parameters.Select(p => BdcXml.Children(p, "TypeDescriptor").Select(t => new BdcTypeDescriptor(t)).FirstOrDefault()).ToList();
            foreach (XElement i in BdcXml.Children(e, "MethodInstances", "MethodInstance"))
            {
                BdcMethodInstance instance = new BdcMethodInstance(i, this);
                instances[instance.Name] = instance;
            }
        }

        public string Name { get; }

        internal List<string> ParameterNames { get; }

        internal List<BdcTypeDescriptor> ParameterTypes { get; }

        internal int ParameterIndex(string name)
        {
            return string.IsNullOrEmpty(name) ? -1 : ParameterNames.FindIndex(n => string.Equals(n, name, StringComparison.Ordinal));
        }

        public INamedPropertyDictionary GetProperties()
        {
            return properties;
        }

        public INamedMethodInstanceDictionary GetMethodInstances()
        {
            return instances;
        }
    }
}
