/*
 * Refers to a ResourceItem by guid and resolves it on demand, keeping the result in cache. Lookups
 * use the catalog captured from Util.sCurrentCatalog at construction, falling back to
 * Catalog.sInstance when that is null. Holders built while a current catalog is set are also added
 * to Util.sReferenceList.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Mellero.Common.Resource
{
    public class ResourceHolder
    {
        [YamlDotNet.Serialization.YamlIgnoreAttribute]
        public ResourceItem cache = null;

        public Guid guid = Guid.Empty;
        
        [YamlDotNet.Serialization.YamlIgnoreAttribute]
        Catalog catalog = null;
        public Catalog Catalog
        {
            get
            {
                if (this.catalog != null)
                    return this.catalog;
                else
                    return Catalog.sInstance;
            }
            set
            {
                this.catalog = value;
            }
        }

        public ResourceHolder()
        {
            this.Catalog = Util.sCurrentCatalog;
            if (Util.sCurrentCatalog != null)
            {
                Util.sReferenceList.Add(this);
            }
        }

        /// <summary>
        /// Dropping the cache makes the next getResource look the new guid up again.
        /// </summary>
        public void setGuid(Guid id) { guid = id; cache = null; }
        public void setResource(ResourceItem item) { guid = item != null ? item.guId : Guid.Empty; cache = item; }

        public void clearCache() { cache = null; }

        /// <summary>
        /// An empty guid counts as no error; a guid that resolves to no item counts as an error.
        /// </summary>
        public Boolean IsError(Boolean inCheckDispOnly = true)
        {
            if(guid == Guid.Empty)
            {
                return false;   // 未設定なので問題ない。
            }
            var res = getResource();
            if(res == null)
            {
                return true;    // 設定されているのに見つからなかったのでエラー
            }
            return res.IsError(inCheckDispOnly);
        }

        public Guid getGuid()
        {
            return guid;
        }

        public ResourceItem getResource(Catalog inCatalog = null)
        {
            // A failed lookup leaves cache null, so each later call repeats the lookup. Once an
            // item is cached it is returned even when a different inCatalog is passed.
            if (cache == null)
            {
                cache = (inCatalog ?? Catalog).getItemFromGuid(guid, inCatalog == null) as ResourceItem;
            }
            return cache;
        }

        /// <summary>
        /// Writes the 16 guid bytes, then lets the resolved item append the guids it uses. An
        /// unresolved guid contributes only its own bytes.
        /// </summary>
        public void saveUsedGUID(BinaryWriter writer)
        {
            if (guid != Guid.Empty)
            {
                writer.Write(guid.ToByteArray());
                var item = getResource();
                if (item != null)
                {
                    item.saveUsedGUID(writer);
                }
            }
        }
    }
}
