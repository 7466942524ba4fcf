/*
 * Names a server-side ribbon command for the web part to invoke, together with the ribbon context
 * it belongs to.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [DataContract]
    public class WebPartRibbonCommand
    {
        /// <summary>
        /// Chains to the two-argument constructor with Global, so new WebPartRibbonCommand("X") has
        /// Context Global.
        /// </summary>
        public WebPartRibbonCommand(string id) : this(id, WebPartRibbonCommandType.Global){}

        public WebPartRibbonCommand(string id, WebPartRibbonCommandType context)
        {
            // The ID is stored as given; nothing here checks it for, or adds, a Del- or Con-
            // prefix matching the context.
            ID = id;
            Context = context;
        }

        /// <summary>
        /// The id of the server side command that needs to be invoked from the web part
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// The context of the ribbon in which the command will be invoked, if this belongs to a delegate control
        /// or a consumer of this control then the first 4 characters of the ID will be either Del- or Con- indicating
        /// delgate and consumer respectfully. If the command is global then it should not have a prefix, but still
        /// should be set to Global.
        /// </summary>
        [DataMember]
        public WebPartRibbonCommandType Context { get; set; }
    }
}
