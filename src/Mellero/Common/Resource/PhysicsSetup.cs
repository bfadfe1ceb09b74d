/*
 * Holds the collision parts of one physics setup and an optional terrain guid. save writes the
 * base record, a part count, each part as a chunk through RomItem.writeChunk, and then the terrain
 * guid. load reads them back in that order, renames duplicate part names and notes the rom version
 * it loaded under. That version drives removeUnreferenced, which deletes setups loaded at version
 * 34 or lower that no GfxResourceBase points at through physicsId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    public class PhysicsSetup : ResourceItem
    {
        public List<CollisionInfo> list = new List<CollisionInfo>();
        /// <summary>
        /// Set from Catalog.sRomVersion in load. It stays 0 for setups never loaded, which
        /// therefore also count as version 34 or lower.
        /// </summary>
        int loadVersion = 0;

        public PhysicsSetup()
        {
        }

        public Guid terrainRef = Guid.Empty;
        public Guid Terrain
        {
            get { return terrainRef; }
            set { terrainRef = value; }
        }

        /// <summary>
        /// Returns true as soon as one part reports an error; an empty list never reports one.
        /// </summary>
        protected override Boolean IsErrorImp(Boolean inCheckDispOnly)
        {
            foreach(var c in list)
            {
                if(c.IsError(inCheckDispOnly))
                {
                    return true;
                }
            }
            return false;
        }

        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writer.Write(list.Count);
            foreach (CollisionInfo c in list)
            {
                RomItem.writeChunk(writer, c);
            }

            writer.Write(terrainRef.ToByteArray());
        }

        public override void load(BinaryReader reader)
        {
            loadVersion = Catalog.sRomVersion;

            base.load(reader);
            list.Clear();
            int num = reader.ReadInt32();
            for (int i = 0; i < num; ++i)
            {
                CollisionInfo ci = new CollisionInfo();
                RomItem.readChunk(reader, ci);
                // A duplicate name gets the first free numeric suffix, so three parts named wheel
                // load as wheel, wheel_1 and wheel_2. createSixDofConstraint finds bodies by name,
                // so names need to stay distinct.
                if (list.Exists(item => item.name == ci.name))
                {
                    for (int j = 1; j < Int32.MaxValue; ++j)
                    {
                        string newName = string.Format("{0}_{1}", ci.name, j);
                        if (!list.Exists(item => item.name == newName))
                        {
                            ci.name = newName;
                            break;
                        }
                    }
                }
                list.Add(ci);
            }

            // 古いデータでは0番目を強制的にコントローラにする。
            if (Catalog.sRomVersion < 28 && list.Count > 0)
            {
                list[0].type = CollisionInfo.Type.Control;
            }

            // The terrain guid is optional at the end of the record. Without it, terrainRef keeps
            // whatever value it already held.
            if (Util.isStreamEnded(reader))
                return;

            terrainRef = Util.readGuid(reader);
        }

        public override void saveUsedGUID(BinaryWriter writer, Boolean inIncludeChildUseRomGUID = true)
        {
            base.saveUsedGUID(writer, inIncludeChildUseRomGUID);

            foreach (CollisionInfo c in list)
            {
                c.mesh.saveUsedGUID(writer);
            }
        }

        /// <summary>
        /// Returns true when this setup was loaded at version 34 or lower and no GfxResourceBase in
        /// Catalog.sInstance has a physicsId equal to guId. For later versions it returns true
        /// without scanning.
        /// </summary>
        internal Boolean isReferenced()
        {
            if (this.loadVersion <= 34)
            {
                Boolean _using = false;

                Catalog.sInstance.enumItems<GfxResourceBase>( (_Object) =>
                {
                    if (_Object.physicsId.getGuid() == this.guId)
                    {
                        _using = true;
                    }
                });

                return !_using;
            }

            return true;
            
        }

        internal static void removeUnreferenced()
        {
            List<PhysicsSetup> _notUsedList = new List<PhysicsSetup>();

            // Candidates are collected inside the enumItems callback and deleted only after the
            // enumeration has finished.
            Catalog.sInstance.enumItems<PhysicsSetup>( (physicsSetup)=>{ if (physicsSetup.loadVersion <= 34 && physicsSetup.isReferenced()){_notUsedList.Add(physicsSetup);} });

            foreach (PhysicsSetup physicsSetup in _notUsedList)
            {
                Catalog.sInstance.deleteItem(physicsSetup);
            }

        }
        /// <summary>
        /// Returns every part's mesh holder, including holders whose guid is empty.
        /// </summary>
        public override List<ResourceHolder> GetResourceHolderList()
        {
            var res = new List<ResourceHolder>(list.Count);
            foreach(var c in list)
            {
                res.Add(c.mesh);
            }
            return res;
        }
    }
}
