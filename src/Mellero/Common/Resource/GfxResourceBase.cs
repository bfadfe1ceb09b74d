using System;
using System.IO;
using Mellero.Common.Rom;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// A 3D resource as it is placed (a stamp): the graphic it shows (a model, particle, slice
    /// animation or decal), its motions, its physics, its own materials and LOD, and an internal
    /// collision shape.
    /// </summary>
    public class GfxResourceBase : ResourceItem
    {
        public ResourceHolder gfxResourceId = new ResourceHolder();
        public ResourceHolder motionResourceId = new ResourceHolder();
        public ResourceHolder physicsId = new ResourceHolder();
        public MaterialSet materialSet = new MaterialSet();
        public LODSet LODSet = new LODSet();
        public bool useInternalCollision = false;
        public CollisionInfo internalCollision = new CollisionInfo();

        /// <summary>
        /// Fits the internal collision around the model: centred on it, a box of its half extents,
        /// or a sphere or capsule as wide as its footprint (and a capsule as high as the model).
        /// </summary>
        public void fitCollision(Model inModel)
        {
            if (inModel.m_mdl == null)
            {
                return;
            }
            var size = inModel.m_mdl.getSize();
            var center = inModel.m_mdl.getCenter();
            internalCollision.position = new Vector3(center.x, center.y, center.z);
            internalCollision.size = internalCollision.shape == CollisionInfo.Shape.Box
                ? new Vector3(size.x / 2, size.y / 2, size.z / 2)
                : new Vector3(Math.Max(size.x, size.z) / 2, size.y, 0f);
        }

        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writer.Write(gfxResourceId.getGuid().ToByteArray());
            writer.Write(motionResourceId.getGuid().ToByteArray());
            writer.Write(physicsId.getGuid().ToByteArray());
            RomItem.writeChunk(writer, materialSet);
            RomItem.writeChunk(writer, LODSet);
            writer.Write(useInternalCollision);
            RomItem.writeChunk(writer, internalCollision);
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);
            gfxResourceId.setGuid(Util.readGuid(reader));
            motionResourceId.setGuid(Util.readGuid(reader));
            physicsId.setGuid(Util.readGuid(reader));
            RomItem.readChunk(reader, materialSet);
            RomItem.readChunk(reader, LODSet);
            useInternalCollision = reader.ReadBoolean();
            RomItem.readChunk(reader, internalCollision);
        }
    }
}
