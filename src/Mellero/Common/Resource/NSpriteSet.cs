/*
 * Holds a 2D sprite set as a list of named motions, each pointing to a sprite resource by GUID
 * through a ResourceHolder, plus the name of the shader to draw with. The record holds the motion
 * count, one chunk per motion through RomItem's chunk helpers, then the shader name. Shader name
 * is read only when data remains, so older records keep the "2dsprite" default. The motions'
 * holders are exposed for GUID saving and for resource-holder listing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    public class NSpriteSet : ResourceItem
    {
        /// <summary>
        /// Built on the first getShaderList call and shared by every instance; it holds the two
        /// shader names defined below.
        /// </summary>
        public static List<string> shaderList;

        public static List<string> getShaderList()
        {
            if (shaderList == null)
            {
                shaderList = new List<string>();
                shaderList.Add(spriteShaderName);
                shaderList.Add(patternAnimeShaderName);
            }
            return shaderList;
        }

        public string shaderName = spriteShaderName;
        [YamlDotNet.Serialization.YamlIgnore]
        public string ShaderName
        {
            get { return shaderName; }
            set { shaderName = value; }
        }

        public const string spriteShaderName = "2dsprite";
        public const string patternAnimeShaderName = "2dchar_lit";

        /// <summary>
        /// IsError is true when the holder resolves to no resource or to a resource that is itself
        /// in error.
        /// </summary>
        public new class Motion : IChunk
        {
            public string name = "";
            public ResourceHolder sprite = new ResourceHolder();

            public bool IsError(bool inCheckDispOnly = true)
            {
                ResourceItem res = sprite.getResource();
                if (res == null || res.IsError(inCheckDispOnly))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Name first, then the GUID as the 16 bytes from Guid.ToByteArray; save writes the
            /// same order.
            /// </summary>
            public void load(BinaryReader reader)
            {
                name = reader.ReadString();
                sprite.setGuid(Util.readGuid(reader));
            }
            public void save(BinaryWriter writer)
            {
                writer.Write(name);
                writer.Write(sprite.getGuid().ToByteArray());
            }
        }
        public List<Motion> motions = new List<Motion>();

        public NSpriteSet() { }

        public override void load(BinaryReader reader)
        {
            base.load(reader);

            // Clearing first means loading into a used instance replaces its motions instead of
            // appending to them.
            motions.Clear();
            int motionCount = reader.ReadInt32();
            for (int i = 0; i < motionCount; i++)
            {
                Motion tempMotion = new Motion();
                RomItem.readChunk(reader, tempMotion);
                motions.Add(tempMotion);
            }

            if (Util.isEndOfStream(reader)) return;
            shaderName = reader.ReadString();
        }

        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writer.Write(motions.Count);
            foreach (Motion motion in motions)
            {
                RomItem.writeChunk(writer, motion);
            }

            writer.Write(shaderName);
        }

        /// <summary>
        /// Base GUIDs come first, then each motion's sprite GUID in list order;
        /// inIncludeChildUseRomGUID is passed only to the base.
        /// </summary>
        public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUseRomGUID)
        {
            base.saveUsedGUID(writer, inIncludeChildUseRomGUID);

            foreach (var motion in motions) {
                motion.sprite.saveUsedGUID(writer);
            }
        }

        public override List<ResourceHolder> GetResourceHolderList()
        {
            // One holder per motion in list order, with the capacity preset to the motion count;
            // repeated sprites appear once for each motion.
            var list = new List<ResourceHolder>(motions.Count);
            foreach (var motion in motions)
            {
                list.Add(motion.sprite);
            }

            return list;
        }
    }
}
