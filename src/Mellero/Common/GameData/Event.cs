/*
 * Holds one placed event (graphic, motion, position, scale, rotation, script run states, sub-group
 * toggles and an optional Hero) and serializes it to and from a binary stream. save writes every
 * field in a fixed order, and load reads them back in that same order. load stops at several
 * end-of-stream checks, so a shorter stream still loads its leading fields. The first script state
 * is written twice: once in a compact inline block near the start and once, with all other states,
 * as chunks at the end, where load replaces the inline copy. Any change to field order must be
 * made in both methods.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Mellero.Common.GameData
{
    public class Event : IGameDataItem
    {
        public Guid guId = Guid.Empty;
        public Guid graphic = Guid.Empty;
        public string motion;
        public int dir = -1;

        public Vector3 pos;
        public List<ScriptState> scriptStates = new List<ScriptState>();
        public float flyHeight;
        public Vector3 scale = Vector3.One;
        public int walkableAttribute;

        public int hitPoint;

        public Vector3 rotate = Vector3.Zero;
        public List<bool> subGrpEnabled = new List<bool>();

        public uint hide;

        /// <summary>
        /// load replaces a stored value of zero or less with the settings' DefaultRotateSpeed, but
        /// this default stays in effect when the stream ends before the field.
        /// </summary>
        public float rotateSpeed = 18.0f;

        public Hero Hero
        {
            get; set;
        }

        public string name;

        public void save(BinaryWriter writer)
        {
            // A null motion is replaced with an empty string on the instance itself, because
            // BinaryWriter.Write(string) rejects null.
            if (this.motion == null)
            {
                this.motion = "";
            }
            writer.Write(this.guId.ToByteArray());
            writer.Write(graphic.ToByteArray());
            writer.Write(this.motion);
            writer.Write(this.dir);
            writer.Write(this.pos.X);
            writer.Write(this.pos.Y);
            writer.Write(this.pos.Z);
            // Only the first script state goes inline, and only when it is parallel; otherwise
            // just the false flag is written here.
            bool parallel = scriptStates.Count > 0 && scriptStates[0].isParallel;
            writer.Write(parallel);
            if (parallel)
            {
                ScriptState state = scriptStates[0];
                writer.Write(state.state);
                writer.Write(state.stack.Count);
                // Written from bottom to top, so load pushes them back into the same stack.
                foreach (int i in state.stack.Reverse())
                {
                    writer.Write(i);
                }
                writer.Write(state.cur);
            }
            writer.Write(flyHeight);
            writer.Write(walkableAttribute);
            // Only scale.X is written here; load copies it to all three axes, then overwrites Y
            // and Z from the later values if the stream has them.
            writer.Write(scale.X);

            writer.Write(hitPoint);
            // Written whether or not the inline block included the state, so load can always set
            // scriptStates[0].state after hitPoint.
            writer.Write(scriptStates.Count > 0 ? scriptStates[0].state : 0);

            writer.Write(this.rotate.Y);
            writer.Write(this.scale.Y);
            writer.Write(this.scale.Z);
            writer.Write(subGrpEnabled.Count);
            foreach (bool b in subGrpEnabled)
            {
                writer.Write(b);
            }

            writer.Write(this.hide);

            writer.Write(this.rotateSpeed);

            // A presence flag precedes the optional Hero chunk and the optional name, so load can
            // tell an absent value from a present one.
            writer.Write(Hero != null);
            if (Hero != null)
            {
                GameDataManager.saveChunk(Hero, writer);
            }

            writer.Write(this.name != null);
            if (this.name != null)
            {
                writer.Write(this.name);
            }

            writer.Write(this.rotate.X);
            writer.Write(this.rotate.Z);
            
            // All script states, including the first one already written inline, follow as chunks;
            // load rebuilds scriptStates from these, so the inline copy matters only for streams
            // that end earlier.
            writer.Write(this.scriptStates.Count);
            foreach (ScriptState state in scriptStates)
            {
                GameDataManager.saveChunk(state, writer);
            }
        }

        /// <summary>
        /// Any field not reached before the stream ends keeps the value the instance already had;
        /// scriptStates is the exception and is always rebuilt.
        /// </summary>
        public void load(Catalog catalog, BinaryReader reader)
        {
            this.guId = Util.readGuid(reader);
            graphic = Util.readGuid(reader);
            this.motion = reader.ReadString();
            this.dir = reader.ReadInt32();
            this.pos.X = reader.ReadSingle();
            this.pos.Y = reader.ReadSingle();
            this.pos.Z = reader.ReadSingle();
            // After this if/else scriptStates holds exactly one entry, which the later assignment
            // to scriptStates[0].state relies on.
            this.scriptStates.Clear();
            if (reader.ReadBoolean())
            {
                ScriptState state = new ScriptState();
                state.isParallel = true;
                state.state = reader.ReadInt32();
                int stackCount = reader.ReadInt32();
                for (int i = 0; i < stackCount; i++)
                {
                    state.stack.Push(reader.ReadInt32());
                }
                state.cur = reader.ReadInt32();
                scriptStates.Add(state);
            }
            else
            {
                ScriptState state = new ScriptState();
                scriptStates.Add(state);
            }

            // A stream ending here still yields a position and one script state, either parallel
            // or default.
            if (Util.isEndOfStream(reader))
            {
                return;
            }

            this.flyHeight =  reader.ReadSingle();
            this.walkableAttribute = reader.ReadInt32();
            // One value sets all three axes, so a stream without the separate Y and Z values loads
            // a uniform scale; a stored 2.0 gives (2, 2, 2).
            this.scale.X = this.scale.Y = this.scale.Z = reader.ReadSingle();

            this.hitPoint = reader.ReadInt32();

            {
                // No end-of-stream check separates hitPoint from this state, so a stream that
                // includes flyHeight must carry both.
                scriptStates[0].state = reader.ReadInt32();
            }


            if (Util.isEndOfStream(reader))
            {
                return;
            }
            this.rotate.Y = reader.ReadSingle();
            
            if (Util.isEndOfStream(reader))
            {
                return;
            }
            this.scale.Y = reader.ReadSingle();
            this.scale.Z = reader.ReadSingle();

            if (Util.isEndOfStream(reader))
            {
                return;
            }
            int subGrpCount = reader.ReadInt32();
            this.subGrpEnabled.Clear();
            for (int i = 0; i < subGrpCount; i++)
            {
                this.subGrpEnabled.Add(reader.ReadBoolean());
            }

            if (Util.isEndOfStream(reader))
            {
                return;
            }
            this.hide = reader.ReadUInt32();

            if (Util.isEndOfStream(reader))
            {
                return;
            }
            this.rotateSpeed = reader.ReadSingle();
            // A stored 0 or -1 becomes the settings' DefaultRotateSpeed, read from
            // Catalog.sInstance rather than the catalog parameter.
            if (this.rotateSpeed <= 0f)
            {
                this.rotateSpeed = Catalog.sInstance.getGameSettings(true).DefaultRotateSpeed;
            }

            if (Util.isEndOfStream(reader))
            {
                return;
            }
            // When the flag is false, Hero is left unchanged rather than set to null; the same
            // holds for name below.
            if (reader.ReadBoolean())
            {
                this.Hero = new Hero();
                GameDataManager.readChunk(catalog, this.Hero, reader);
            }

            if (Util.isEndOfStream(reader))
            {
                return;
            }
            if (reader.ReadBoolean())
            {
                this.name = reader.ReadString();
            }

            if (Util.isEndOfStream(reader))
            {
                return;
            }
            this.rotate.X = reader.ReadSingle();
            this.rotate.Z = reader.ReadSingle();

            // No end-of-stream check here, so a stream holding rotate.X and rotate.Z must also
            // hold the script count; the Clear discards the inline state built above in favor of
            // the full chunks.
            int scriptCount = reader.ReadInt32();
            this.scriptStates.Clear();
            for (int i = 0; i < scriptCount; i++)
            {
                ScriptState state = new ScriptState();
                GameDataManager.readChunk(catalog, state, reader);
                scriptStates.Add(state);
            }
        }

        /// <summary>
        /// Run state of one script on the event, stored as a single chunk: a Guid, a parallel flag,
        /// a state number, a stack of ints and a cur value.
        /// </summary>
        public class ScriptState : IGameDataItem
        {
            public Guid guid;
            public bool isParallel;
            public int state;
            public Stack<int> stack = new Stack<int>();
            public int cur;

            /// <summary>
            /// Fields are read in the same order save writes them, with the stack count preceding
            /// its values bottom to top.
            /// </summary>
            public void load(Catalog catalog, BinaryReader reader)
            {
                guid = Util.readGuid(reader);
                isParallel = reader.ReadBoolean();
                state = reader.ReadInt32();
                stack.Clear();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    stack.Push(reader.ReadInt32());
                }
                cur = reader.ReadInt32();
            }

            public void save(BinaryWriter writer)
            {
                writer.Write(guid.ToByteArray());
                writer.Write(isParallel);
                writer.Write(state);
                writer.Write(stack.Count);
                foreach (int i in stack.Reverse())
                {
                    writer.Write(i);
                }
                writer.Write(cur);
            }
        }

        public const int CURRENTPAGE_NOT_INITED = -2;

        }
}
