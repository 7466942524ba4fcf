// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the metadata catalog of a BDC service: the models imported into it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.BusinessData.MetadataModel;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcCatalog : IMetadataCatalog
    {
        private readonly List<BdcEntity> entities = new List<BdcEntity>();

        // Adds the LOB systems and entities of a BDC model (.bdcm XML); an entity of the same namespace and name
        // is replaced.
        internal void Import(string modelXml)
        {
            XElement model = XElement.Parse(modelXml);
            lock (entities)
            {
                foreach (XElement l in BdcXml.Children(model, "LobSystems", "LobSystem"))
                {
                    BdcLobSystem lobSystem = new BdcLobSystem(l);
                    foreach (XElement e in BdcXml.Children(l, "Entities", "Entity"))
                    {
                        BdcEntity entity = new BdcEntity(e, lobSystem);
                        entities.RemoveAll(x => x.Namespace == entity.Namespace && x.Name == entity.Name);
                        entities.Add(entity);
                    }
                }
            }
        }

        public IEntity GetEntity(string @namespace, string name)
        {
            lock (entities)
            {
                BdcEntity entity = entities.FirstOrDefault(e => e.Namespace == @namespace && e.Name == name);
                if (entity == null)
                    throw new InvalidOperationException("The external content type " + @namespace + "/" + name + " does not exist.");
                return entity;
            }
        }

        // Names may use * as a wildcard.
        public ICollection<IEntity> GetEntities(string wildcardedName)
        {
            Regex pattern = new Regex("^" + Regex.Escape(wildcardedName ?? "*").Replace("\\*", ".*") + "$");
            lock (entities)
            {
                return entities.Where(e => pattern.IsMatch(e.Name)).Cast<IEntity>().ToList();
            }
        }
    }
}
