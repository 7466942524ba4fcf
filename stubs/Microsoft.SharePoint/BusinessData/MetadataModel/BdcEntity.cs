// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): an external content type read from the model. Find calls go to the LOB system's connector through
// ISystemUtility.ExecuteStatic with one argument slot per method parameter (identifier values in the In
// parameters); the result is read from the return parameter's slot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.BusinessData.Runtime;
using Microsoft.SharePoint.BusinessData.Runtime;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcEntity : IEntity
    {
        private readonly BdcPropertyDictionary properties;
        private readonly BdcMethodDictionary methods = new BdcMethodDictionary();

        internal BdcEntity(XElement e, BdcLobSystem lobSystem)
        {
            Name = BdcXml.Attr(e, "Name");
            Namespace = BdcXml.Attr(e, "Namespace");
            properties = BdcXml.Properties(e);
            LobSystem = lobSystem;
            foreach (XElement m in BdcXml.Children(e, "Methods", "Method"))
            {
                BdcMethod method = new BdcMethod(m);
                methods[method.Name] = method;
            }
        }

        public string Name { get; }

        public string Namespace { get; }

        internal BdcLobSystem LobSystem { get; }

        public INamedPropertyDictionary GetProperties()
        {
            return properties;
        }

        public ILobSystem GetLobSystem()
        {
            return LobSystem;
        }

        public INamedMethodDictionary GetMethods()
        {
            return methods;
        }

        private IEnumerable<BdcMethodInstance> Instances(MethodInstanceType type)
        {
            return methods.Values.Cast<BdcMethod>().SelectMany(m => m.GetMethodInstances().Values.Cast<BdcMethodInstance>()).Where(i => i.MethodInstanceType == type);
        }

        internal BdcMethodInstance Instance(string name, MethodInstanceType type)
        {
            BdcMethodInstance instance = Instances(type).FirstOrDefault(i => name == null || i.Name == name);
            if (instance == null)
                throw new InvalidOperationException("The entity " + Name + " has no " + type + " method instance" + (name == null ? "." : " named " + name + "."));
            return instance;
        }

        public IMethodInstance GetMethodInstance(string methodInstanceName, MethodInstanceType methodInstanceType)
        {
            return Instance(methodInstanceName, methodInstanceType);
        }

        public IView GetFinderView(string methodInstanceName)
        {
            return new BdcView(methodInstanceName, Instance(methodInstanceName, MethodInstanceType.Finder).ReturnFields());
        }

        // The name of the first identifier field the specific finder (or finder) returns.
        internal string IdentifierFieldName()
        {
            BdcMethodInstance instance = Instances(MethodInstanceType.SpecificFinder).FirstOrDefault() ?? Instances(MethodInstanceType.Finder).FirstOrDefault();
            IField field = instance == null ? null : instance.ReturnFields().FirstOrDefault(f => f.TypeDescriptor.IsIdentifierSet);
            return field == null ? null : field.Name;
        }

        // Runs a method instance: in values fill the In parameter slots in order; the return slot is given back.
        internal object Execute(BdcMethodInstance instance, ILobSystemInstance lobSystemInstance, object[] inValues)
        {
            BdcMethod method = instance.Method;
            object[] args = new object[method.ParameterNames.Count];
            int returnIndex = method.ParameterIndex(instance.ReturnParameterName);
            int next = 0;
            for (int i = 0; i < args.Length && next < inValues.Length; i++)
            {
                if (i != returnIndex)
                    args[i] = inValues[next++];
            }
            ISystemUtility utility = LobSystem.CreateSystemUtility();
            utility.ExecuteStatic(instance, lobSystemInstance, args, null);
            return returnIndex < 0 ? null : args[returnIndex];
        }

        public IEntityInstanceEnumerator FindFiltered(IFilterCollection filters, ILobSystemInstance lobSystemInstance)
        {
            return FindFiltered(filters, null, lobSystemInstance);
        }

        /// <summary>
        /// The filters are ignored in this stub. The finder runs with every In parameter null,
        /// whereas BDC fills the parameters from the filter values.
        /// </summary>
        public IEntityInstanceEnumerator FindFiltered(IFilterCollection filters, string finderMethodInstanceName, ILobSystemInstance lobSystemInstance)
        {
            BdcMethodInstance instance = Instance(finderMethodInstanceName, MethodInstanceType.Finder);
            object raw = Execute(instance, lobSystemInstance, new object[0]);
            IEnumerator rows = LobSystem.CreateSystemUtility().CreateEntityInstanceDataEnumerator(raw ?? new object[0], null);
            return new BdcEntityInstanceEnumerator(this, lobSystemInstance, rows);
        }

        public IEntityInstance FindSpecific(Identity identity, ILobSystemInstance lobSystemInstance)
        {
            return FindSpecific(identity, null, lobSystemInstance);
        }

        public IEntityInstance FindSpecific(Identity identity, string specificFinderMethodInstanceName, ILobSystemInstance lobSystemInstance)
        {
            BdcMethodInstance instance = Instance(specificFinderMethodInstanceName, MethodInstanceType.SpecificFinder);
            object raw = Execute(instance, lobSystemInstance, identity.GetIdentifierValues());
            if (raw != null && !(raw is DynamicType) && raw is IEnumerable)
                raw = ((IEnumerable)raw).Cast<object>().FirstOrDefault();
            if (raw == null)
                throw new ObjectNotFoundException("No item of " + Name + " has the identity given.");
            return new BdcEntityInstance(this, lobSystemInstance, (DynamicType)raw);
        }
    }
}
