/*
 * Routes Business Connectivity Services method calls to per-operation handlers, then turns
 * whatever a handler produced into an enumerator for the runtime. ExecuteStatic checks its
 * arguments and reads the method's custom properties once. It then picks a handler by method
 * instance type. The four handlers are empty virtual methods here, so a subclass must override
 * them to do real work. The class offers no administrable properties and supplies no default type
 * reflector or connection manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.BusinessData.Infrastructure;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.BusinessData.Runtime;

using ESRI.ArcGIS.Client.Geometry;

using Microsoft.SqlServer.Types;
using ESRI.ArcGIS.Mapping.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// Endpoint Map For SharePoint Connector Interfact.
    /// </summary>
    public class EM4SPConnectorBase : ISystemUtility, IAdministrableSystem
    {

        #region IAdminiristrableSystem Members

        /// <summary>
        /// Represents a collection of properties that define the administrable properties of the LOB 
        /// system that is represented by the file adapter connection.
        /// </summary>
        public IList<AdministrableProperty> AdministrableLobSystemProperties
        {
            // A new empty list is built on every read, so no administrable settings are offered,
            // and a caller that adds to the returned list changes nothing the connector keeps.
            get { return new List<AdministrableProperty>(); }
        }

        /// <summary>
        /// Represents a collection of properties that define the administrable properties of the LOB 
        /// system instance that is represented by the file adapter connection.
        /// </summary>
        public IList<AdministrableProperty> AdministrableLobSystemInstanceProperties
        {
            // Like the LOB system list, this is empty and rebuilt on each read, so the system
            // instance exposes no administrable settings either.
            get { return new List<AdministrableProperty>(); }
        }
        #endregion

        #region ISystemUtility Members
        /// <summary>
        /// Provide a universal interface between BDC model method and connector instance dependent implementation.
        /// </summary>
        /// <param name="methodInstance">a method instance which defines connection and method information.</param>
        /// <param name="lobSystemInstance">a lob system instance which defines lobsystem property information.</param>
        /// <param name="methodSignatureArgs">method call arguments.</param>
        /// <param name="context">each call context over a connection.</param>
        public void ExecuteStatic(IMethodInstance methodInstance, ILobSystemInstance lobSystemInstance,
            object[] methodSignatureArgs, IExecutionContext context)
        {
            // Each argument is checked before anything is dereferenced; without this check a null
            // method instance would fail later inside GetMethod with a NullReferenceException
            // instead of a named ArgumentNullException.
            if (methodInstance == null)
            {
                throw new ArgumentNullException("methodInstance");
            }
            if (lobSystemInstance == null)
            {
                throw new ArgumentNullException("lobSystemInstance");
            }
            // Only null is rejected; an empty array passes and is handed unchanged to the chosen
            // handler.
            if (methodSignatureArgs == null)
            {
                throw new ArgumentNullException("args");
            }
            // The method's custom property bag is read once here and passed to whichever handler
            // runs, so an override reads its settings from miProperties instead of walking
            // methodInstance again.
            INamedPropertyDictionary mdProperties = methodInstance.GetMethod().GetProperties();
            // Only Finder, SpecificFinder, Updater and Deleter are dispatched; any other instance
            // type, such as Creator, matches no case and the call returns having done nothing.
            switch (methodInstance.MethodInstanceType)
            {
                // Every case calls a base handler whose body is empty, so in this class each
                // branch runs no code until a subclass overrides the matching execute method.
                case MethodInstanceType.Finder:

                    executeFinder(methodInstance, mdProperties, methodSignatureArgs);
                    break;
                case MethodInstanceType.SpecificFinder:

                    executeSpecificFinder(methodInstance, mdProperties, methodSignatureArgs);
                    break;
                case MethodInstanceType.Updater:

                    executeUpdater(methodInstance, mdProperties, methodSignatureArgs);
                    break;
                case MethodInstanceType.Deleter:

                    executeDeleter(methodInstance, mdProperties, methodSignatureArgs);
                    break;
            }
        }

        /// <summary>
        /// A base virtual method which will executed in connected O/RDBMS while updating a method.
        /// </summary>
        /// <param name="methodInstance">BCS method definition instance.</param>
        /// <param name="miProperties">BCS method custom definition instance.</param>
        /// <param name="args">method argument values.</param>
        public virtual void executeUpdater(IMethodInstance methodInstance, INamedPropertyDictionary miProperties, object[] args)
        {
        }
        
        /// <summary>
        /// A base virtual method which will executed in connected O/RDBMS while call specificFinder method.
        /// </summary>
        /// <param name="methodInstance">BCS method definition instance.</param>
        /// <param name="miProperties">BCS method custom definition instance.</param>
        /// <param name="args">method argument values.</param>
        public virtual void executeSpecificFinder(IMethodInstance methodInstance, INamedPropertyDictionary miProperties, object[] args)
        {
        }

        /// <summary>
        /// A base virtual method which will executed in connected O/RDBMS while call finder method.
        /// </summary>
        /// <param name="methodInstance">BCS method definition instance.</param>
        /// <param name="miProperties">BCS method custom definition instance.</param>
        /// <param name="args">method argument values.</param>
        public virtual void executeFinder(IMethodInstance methodInstance, INamedPropertyDictionary miProperties, object[] args)
        {
        }

        /// <summary>
        /// A base virtual method which will executed in connected O/RDBMS while call deleter method.
        /// </summary>
        /// <param name="methodInstance">BCS method definition instance.</param>
        /// <param name="miProperties">BCS method custom definition instance.</param>
        /// <param name="args">method argument values.</param>
        public virtual void executeDeleter(IMethodInstance methodInstance, INamedPropertyDictionary miProperties, object[] args)
        {
        }

        /// <summary>
        /// Creates an enumerator for a stream of entity instances that were returned by a 
        /// Business Connectivity Services (BCS) Finder or SpecificFinder method.
        /// </summary>
        /// <param name="rawAdapterEntityInstanceStream">The original object type that was returned by your Navigation LOB System methods.</param>
        /// <param name="sharedEntityState">The shared state object among all of the Identifiers of an EntityInstance that may belong to a preloaded association. This object is shared only when the access to the entity instance data is initiated by an association request.</param>
        /// <returns>An IEnumerator type that represents a stream of entity instances. </returns>
        public virtual IEnumerator CreateEntityInstanceDataEnumerator(object rawAdapterEntityInstanceStream, ISharedEntityState sharedEntityState)
        {
            // An enumerator is tried first and returned as is, so a result that is both an
            // enumerator and enumerable keeps its current position instead of being restarted by
            // GetEnumerator.
            IEnumerator enumerator = rawAdapterEntityInstanceStream as IEnumerator;

            if (enumerator != null)
                return enumerator;

            // Any other sequence, such as a List or an array of entity instances, is walked
            // through a fresh enumerator; a string would also match here and be enumerated
            // character by character.
            IEnumerable enumerable = rawAdapterEntityInstanceStream as IEnumerable;

            if (enumerable != null)
                return enumerable.GetEnumerator();

            // Null and any value that is not a sequence fail both casts and end here, because the
            // runtime cannot read entity instances from them.
            throw new InvalidOperationException("Connector or Model error.");
        }
        #endregion

        /// <summary>
        /// Returns null on every read, so the connector supplies no type reflector of its own.
        /// </summary>
        public Microsoft.BusinessData.Infrastructure.ITypeReflector DefaultTypeReflector
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Also always null, so the connector offers no default connection manager.
        /// </summary>
        public Microsoft.BusinessData.Infrastructure.IConnectionManager DefaultConnectionManager
        {
            get
            {
                return null;
            }
        }
    }
}
