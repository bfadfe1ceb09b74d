/*
 * Camera is a catalog item that holds a list of timed key frames (position, orientation, lens,
 * lighting and depth-of-field values per key) and camera-wide settings such as loop, orthogonal
 * and interpolation mode. It is read and written as a binary record whose optional trailing fields
 * come in a fixed order. Key frames are kept sorted with strictly increasing frames and renumbered
 * by sort, which every add, change or remove path calls. Easing is stored twice, as an
 * NSprite.InterpolateType and as legacy bit flags, and the Resolve, Index and Legacy helpers
 * convert between the two forms. Static helpers find, create, clone and prune cameras inside a
 * Catalog, and convert the ThirdPersonCameraSettings form into key frames by sampling between a
 * start setting and an end setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;

using Microsoft.Xna.Framework;
using SharpZalvabexMath;
using YamlDotNet.Serialization;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// Derives from RomItem; load and save call base.load and base.save first and append the camera
	/// data after them, so the base part must stay first in both.
	/// </summary>
	public class Camera : RomItem
    {
		#region Const

		public const int MinTiming = 0;
		public const int MaxTiming = 31535999;
		#endregion

		/// <summary>
		/// Where the camera sits in the resource tree; NODE_SYS_RES, together with the name and
		/// camType, decides IsGameDefaultCamera and IsBattleStartCamera.
		/// </summary>
		public NodeType nodeType;
        /// <summary>
        /// Chooses which finder createNewCamera uses, and whether load and save include the skit
        /// options block.
        /// </summary>
        public CameraType camType;
        /// <summary>
        /// findCamera, getMapCameras and removeOrphanedMapCameras match on this; cameras with
        /// Guid.Empty or EMPTY_MAP_GUID here are never treated as orphaned.
        /// </summary>
        public Guid parentMapId;
        /// <summary>
        /// GUID of the item that CopyFromSource copies from; removeOrphanedMapCameras counts it as
        /// a reference that keeps that item from being deleted.
        /// </summary>
        public Guid cloneSource;
        /// <summary>
        /// Bit set of Camera.Flag values, read and written through Loop, UnUseInBattle and
        /// Orthogonal.
        /// </summary>
        public uint flag;
        /// <summary>
        /// Exposed to callers as InterpolateTime.
        /// </summary>
        public float wait;
		/// <summary>
		/// Created only for SKIT cameras; while it is null, ActorDistance and ActorAngle read 0 and
		/// ignore writes.
		/// </summary>
		public SkitOptions skitOptions = null;
        /// <summary>
        /// Loaded and saved only for the battle start camera.
        /// </summary>
        private EnemyParty.EditParam battlePreviewOption;
        /// <summary>
        /// Legacy easing flags for the camera as a whole; the InterpolateType setter keeps them in
        /// step with easeType, and ResolveInterpolateType falls back to them when easeType is EMPTY
        /// or LINEAR.
        /// </summary>
        public KeyFrame.Flag easing;

		/// <summary>
		/// Clamps into 0..Count-1: with 5 keys, 7 gives 4 and -3 gives 0. On an empty list Min
		/// yields -1 and Max lifts it to 0, so the result is 0 even though no key exists.
		/// </summary>
		public int validateIndex(int index)
        {
            return Math.Max(0, Math.Min(keyFrameList.Count - 1, index));
        }

        /// <summary>
        /// Falls back in order: this camera's own value, then the value of the battle camera named
        /// NAME_BATTLE_START in Catalog.sInstance, then a new EditParam. Fallback objects are
        /// returned without being stored in this camera.
        /// </summary>
        public EnemyParty.EditParam BattlePreviewOption
		{
			get
			{
				var param = this.battlePreviewOption;

				if (param == null)
				{
					param = Camera.findBattleCamera(Catalog.sInstance, NAME_BATTLE_START)?.battlePreviewOption;
				}
				if (param == null)
				{
					param = new EnemyParty.EditParam();
				}

				return param;
			}
		}

		/// <summary>
		/// Ordered by frame with strictly increasing frames, and each key's index equals its
		/// position after every sort call.
		/// </summary>
		public List<KeyFrame> keyFrameList = new List<KeyFrame>();
		/// <summary>
		/// Stored in frames. Values at or below 0 pass through LoopStart unchanged, so the default
		/// -1 reads as -1 in both units.
		/// </summary>
		public float loopStart = -1f;
		/// <summary>
		/// Written as an Int32 right after loopStart.
		/// </summary>
		public LpfTypes lpfType = LpfTypes.HEIGHT;
		/// <summary>
		/// Camera-wide easing; EMPTY or LINEAR leaves the choice to the easing flags.
		/// </summary>
		public NSprite.InterpolateType easeType = NSprite.InterpolateType.EMPTY;

        public static readonly Guid METAITEM_DEFAULT_CAMERA = new Guid("04345883-B081-435F-B7A6-10C28A1D1CCD");
        /// <summary>
        /// removeOrphanedMapCameras treats this parentMapId like Guid.Empty, so cameras holding it
        /// are never deleted as orphans.
        /// </summary>
        public static readonly Guid EMPTY_MAP_GUID = new Guid("69B54607-4654-4F97-9D50-515D2C762E7E");
        /// <summary>
        /// These names are compared with item names by IsGameDefaultCamera, IsBattleStartCamera,
        /// getNameWithParentMap and the finders.
        /// </summary>
        public static String NAME_DEFAULT = "cam_default";
        public static String NAME_MAP = "cam_map";
        public static String NAME_BATTLE_START = "cam_battle_start";
        public static String NAME_BATTLE_WAIT = "cam_battle_wait";
        public static String NAME_BATTLE_ATTACK = "cam_battle_attack";
        public static String NAME_BATTLE_USE_SKILL = "cam_battle_use_skill";
        public static String NAME_BATTLE_USE_ITEM = "cam_battle_use_item";
        public static String NAME_BATTLE_WIPE = "cam_battle_wipe";
        public static String NAME_BATTLE_CHANGE = "cam_battle_change";
        public static String NAME_BATTLE_ENTER = "cam_battle_enter";
        public static String NAME_BATTLE_LEAVE = "cam_battle_leave";
        public static String NAME_BATTLE_USE_CAPTURE_ITEM = "cam_battle_use_capture_item";
        public static String NAME_BATTLE_CAPTURE = "cam_battle_capture";
        public static String NAME_BATTLE_CHECK_CAPTURE = "cam_battle_check_capture";
        public static String NAME_BATTLE_CAPTURE_SUCCESS = "cam_battle_capture_success";
        public static String NAME_BATTLE_CAPTURE_FAILED = "cam_battle_capture_failed";
        public static String NAME_BATTLE_RESULT = "cam_battle_result";

        /// <summary>
        /// Battle camera names, starting with the wait camera.
        /// </summary>
        public static string[] BATTLECAMERANAMES = new string[]
        {
            Camera.NAME_BATTLE_WAIT,
            Camera.NAME_BATTLE_START,
            Camera.NAME_BATTLE_ATTACK,
            Camera.NAME_BATTLE_USE_SKILL,
            Camera.NAME_BATTLE_USE_ITEM,
            Camera.NAME_BATTLE_CHANGE,
            Camera.NAME_BATTLE_ENTER,
            Camera.NAME_BATTLE_LEAVE,
            Camera.NAME_BATTLE_USE_CAPTURE_ITEM,
            Camera.NAME_BATTLE_CAPTURE,
            Camera.NAME_BATTLE_CHECK_CAPTURE,
            Camera.NAME_BATTLE_CAPTURE_SUCCESS,
            Camera.NAME_BATTLE_CAPTURE_FAILED,
            Camera.NAME_BATTLE_RESULT,
        };

        /// <summary>
        /// findUserBattleCamera treats this GUID like Guid.Empty, as no camera.
        /// </summary>
        public static readonly Guid NONE_CAMERA_GUID = new Guid("00000000-0000-0000-0000-0000ca5ea6ff");

        /// <summary>
        /// Bit flags, with BOTH equal to HEIGHT | XZ, so each axis can be tested on its own.
        /// </summary>
        [Flags]
		public enum LpfTypes
		{
			NONE = 0,
			HEIGHT = 1,
			XZ = 2,
			BOTH = 3,
		}

		/// <summary>
		/// One key of the animation; the values are public fields, and the properties expose single
		/// vector components under editor-facing names.
		/// </summary>
		public class KeyFrame : RomItem
		{
            /// <summary>
            /// Bits of KeyFrame.flags. FLAG_INTERPOLATE is independent of the three easing bits,
            /// which hold the legacy easing form read by LegacyFlagsToInterpolateType.
            /// </summary>
            [Flags]
            public enum Flag
            {
                NONE = 0,
                FLAG_INTERPOLATE = 0x001,
                FLAG_EASE_OUT = 0x004,
                FLAG_EASE_IN = 0x008,
                FLAG_EASE_STRONG = 0x010,
            };
            
			/// <summary>
			/// Position in the owning list, rewritten by Camera.sort and written first by save.
			/// </summary>
			public int index;
			/// <summary>
			/// Time of the key in frames; Seconds divides it by 60.
			/// </summary>
			public float frame;
			public Microsoft.Xna.Framework.Quaternion quat
			{
				get;
				set;
			}
			public Microsoft.Xna.Framework.Vector3 position = new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 0.0f);
			/// <summary>
			/// Packs FovY in X and NearClip in Y; Z is saved and loaded, but no property here uses
			/// it.
			/// </summary>
			public Microsoft.Xna.Framework.Vector3 others = new Microsoft.Xna.Framework.Vector3(3.5f, 0.1f, 0.0f);
			public TargetType targetType;
			public Guid targetId = Guid.Empty;
			public Microsoft.Xna.Framework.Vector3 offset = new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 0.0f);
			public Flag flags;
			/// <summary>
			/// Packs Bloom (X), Light (Y) and ChromAb (Z).
			/// </summary>
			public Microsoft.Xna.Framework.Vector3 light = new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 0.0f);
			/// <summary>
			/// Packs DofStart (X), DofRange (Y) and DofRadius (Z).
			/// </summary>
			public Microsoft.Xna.Framework.Vector3 dof = new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 0.0f);
			public NSprite.InterpolateType easeType = NSprite.InterpolateType.EMPTY;
			/// <summary>
			/// lpfPassed and targetPos are not part of the record that save writes.
			/// </summary>
			public bool lpfPassed;
			public Microsoft.Xna.Framework.Vector3 targetPos = new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 0.0f);
			/// <summary>
			/// Euler angles, shown rounded by RotX, RotY and RotZ; only rot.Z is saved or copied by
			/// set.
			/// </summary>
			public Microsoft.Xna.Framework.Vector3 rot = new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 0.0f);
			/// <summary>
			/// Backs Frames; it is not saved.
			/// </summary>
			private int _frames = 0;

			public KeyFrame()
			{
			}

			/// <summary>
			/// Goes through set, so only the fields that set copies are taken from inDst.
			/// </summary>
			public KeyFrame(KeyFrame inDst)
			{
				set(inDst);
			}

			public KeyFrame(float inFr, Microsoft.Xna.Framework.Quaternion inQt, Microsoft.Xna.Framework.Vector3 inPs, Microsoft.Xna.Framework.Vector3 inOt, TargetType inTp, Guid inId, Microsoft.Xna.Framework.Vector3 inOf, Microsoft.Xna.Framework.Vector3 inLight, Microsoft.Xna.Framework.Vector3 inDof)
			{
				this.frame = inFr;
				this.quat = inQt;
				this.position = inPs;
				this.others = inOt;
				this.targetType = inTp;
				this.targetId = inId;
				this.offset = inOf;
				this.light = inLight;
				this.dof = inDof;
			}

			/// <summary>
			/// Copies frame, quaternion, position, others, target, offset, light, dof and rot.Z;
			/// index, flags, easeType, rot.X and rot.Y keep their current values.
			/// </summary>
			public void set(KeyFrame inDst)
			{
				this.frame = inDst.frame;
				this.quat = inDst.quat;
				this.position = inDst.position;
				this.others = inDst.others;
				this.targetType = inDst.targetType;
				this.targetId = inDst.targetId;
				this.offset = inDst.offset;
				this.light = inDst.light;
				this.dof = inDst.dof;

				rot.Z = inDst.rot.Z;
			}

			/// <summary>
			/// Record order, little-endian through BinaryWriter: index, frame, quaternion X Y Z W,
			/// position, others, targetType, targetId as 16 bytes, offset, flags, light, dof,
			/// rot.Z, easeType. load reads the same order, so the two must change together.
			/// </summary>
			public override void save(BinaryWriter writer)
			{
				writer.Write((Int32)this.index);
				writer.Write((Single)this.frame);
				writer.Write((Single)this.quat.X);
				writer.Write((Single)this.quat.Y);
				writer.Write((Single)this.quat.Z);
				writer.Write((Single)this.quat.W);
				writer.Write((Single)this.position.X);
				writer.Write((Single)this.position.Y);
				writer.Write((Single)this.position.Z);
				writer.Write((Single)this.others.X);
				writer.Write((Single)this.others.Y);
				writer.Write((Single)this.others.Z);
				writer.Write((Int32)this.targetType);
				writer.Write((Byte[])this.targetId.ToByteArray());
				writer.Write((Single)this.offset.X);
				writer.Write((Single)this.offset.Y);
				writer.Write((Single)this.offset.Z);
				writer.Write((Int32)this.flags);
				writer.Write((Single)this.light.X);
				writer.Write((Single)this.light.Y);
				writer.Write((Single)this.light.Z);
				writer.Write((Single)this.dof.X);
				writer.Write((Single)this.dof.Y);
				writer.Write((Single)this.dof.Z);
				writer.Write((Single)this.rot.Z);
				writer.Write((Int32)this.easeType);
			}

			/// <summary>
			/// Reads the layout that save writes. Records whose format number is below 49 end after
			/// offset; newer records may end after any later group, and the fields not reached keep
			/// their initializer values.
			/// </summary>
			public override void load(BinaryReader reader)
			{
				index = reader.ReadInt32();
				this.frame = reader.ReadSingle();

				Microsoft.Xna.Framework.Quaternion tmpQuat = new Microsoft.Xna.Framework.Quaternion();
				tmpQuat.X = reader.ReadSingle();
				tmpQuat.Y = reader.ReadSingle();
				tmpQuat.Z = reader.ReadSingle();
				tmpQuat.W = reader.ReadSingle();
				this.quat = tmpQuat;

				position.X = reader.ReadSingle();
				position.Y = reader.ReadSingle();
				position.Z = reader.ReadSingle();
				others.X = reader.ReadSingle();
				others.Y = reader.ReadSingle();
				others.Z = reader.ReadSingle();
				targetType = (TargetType)reader.ReadInt32();
				targetId = Util.readGuid(reader);
				offset.X = reader.ReadSingle();
				offset.Y = reader.ReadSingle();
				offset.Z = reader.ReadSingle();

				// Catalog.sRomVersion is static, so the format of the catalog being loaded decides
				// the layout for every key.
				if (Catalog.sRomVersion < 49) return;

				flags = (Flag)reader.ReadInt32();

				// light.X and light.Y are read as a pair; the end-of-stream checks sit only
				// between groups.
				if (Util.isEndOfStream(reader)) return;

				light.X = reader.ReadSingle();
				light.Y = reader.ReadSingle();

				if (Util.isEndOfStream(reader)) return;

				light.Z = reader.ReadSingle();

				if (Util.isEndOfStream(reader)) return;

				dof.X = reader.ReadSingle();
				dof.Y = reader.ReadSingle();
				dof.Z = reader.ReadSingle();

				if (Util.isEndOfStream(reader)) return;

				rot.Z = reader.ReadSingle();

				if (Util.isEndOfStream(reader)) return;

				easeType = (NSprite.InterpolateType)reader.ReadInt32();
			}

			/// <summary>
			/// Distance between the eye and the offset point: position (0,3,4) with offset (0,0,0)
			/// gives 5.
			/// </summary>
			public float getDistance()
			{
				return (position - offset).Length();
			}

			public float FovY
			{
				get { return this.others.X; }
				set { this.others.X = value; }
			}
			public float NearClip
			{
				get { return this.others.Y; }
				set { this.others.Y = value; }
			}
			public float PosX
			{
				get { return this.position.X; }
				set { this.position.X = value; }
			}
			public float PosY
			{
				get { return this.position.Y; }
				set { this.position.Y = value; }
			}
			public float PosZ
			{
				get { return this.position.Z; }
				set { this.position.Z = value; }
			}
			/// <summary>
			/// Rounding applies only on read; the stored value keeps full precision.
			/// </summary>
			public float RotX
			{
				get { return (float) Math.Round(rot.X, 3); }
				set { this.rot.X = value; }
			}
			public float RotY
			{
				get { return (float) Math.Round(rot.Y, 3); }
				set { this.rot.Y = value; }
			}
			public float RotZ
			{
				get { return (float) Math.Round(rot.Z, 3); }
				set { this.rot.Z = value; }
			}
			public Guid Target
			{
				get { return this.targetId; }
				set { this.targetId = value; }
			}
			public float OffsetX
			{
				get { return this.offset.X; }
				set { this.offset.X = value; }
			}
			public float OffsetY
			{
				get { return this.offset.Y; }
				set { this.offset.Y = value; }
			}
			public float OffsetZ
			{
				get { return this.offset.Z; }
				set { this.offset.Z = value; }
			}
			public bool Interpolate
			{
				get { return this.flags.HasFlag(KeyFrame.Flag.FLAG_INTERPOLATE); }
				set
				{
					if (value)
						flags |= KeyFrame.Flag.FLAG_INTERPOLATE;
					else
						flags &= ~KeyFrame.Flag.FLAG_INTERPOLATE;
				}
			}
			/// <summary>
			/// Truncates toward zero on read, so frame 29.9 reads as 29; setting always stores a
			/// whole number.
			/// </summary>
			public int Timing
			{
				get { return (int)frame; }
				set { frame = (float)value; }
			}
			/// <summary>
			/// Frame 90 gives 1.5 and frame 100 gives 1.667.
			/// </summary>
			public float Seconds
			{
				get { return (float) Math.Round(frame / 60.0f, 3); }
			}
			public float Bloom
			{
				get { return this.light.X; }
				set { this.light.X = value; }
			}
			public float Light
			{
				get { return this.light.Y; }
				set { this.light.Y = value; }
			}
			public float ChromAb
			{
				get { return this.light.Z; }
				set { this.light.Z = value; }
			}
			public float DofStart
			{
				get { return this.dof.X; }
				set { this.dof.X = value; }
			}
			public float DofRange
			{
				get { return this.dof.Y; }
				set { this.dof.Y = value; }
			}
			public float DofRadius
			{
				get { return this.dof.Z; }
				set { this.dof.Z = value; }
			}
			/// <summary>
			/// An index from 0 to 11 as used by IndexToInterpolateType; setting it updates both
			/// easeType and the easing bits of flags.
			/// </summary>
			public int Easing
			{
				get
				{
					return GetEasingMethodIndex(this);
				}
				set
				{
					SetEasingMethodByIndex(this, value);
				}
			}
			/// <summary>
			/// Returns easeType unless it is EMPTY or LINEAR; in those cases the easing bits
			/// decide.
			/// </summary>
			public NSprite.InterpolateType GetInterpolateType()
			{
				return ResolveInterpolateType(easeType, flags);
			}
			public int Frames
			{
				get { return _frames; }
				set { _frames = value; }
			}

			/// <summary>
			/// Writes both forms, so code reading either the flags or easeType sees matching
			/// values.
			/// </summary>
			public static void SetEasingMethodByIndex(KeyFrame key, int value)
			{
				SetEasingMethodByIndex(ref key.flags, value);
				key.easeType = IndexToInterpolateType(value);
			}
			/// <summary>
			/// Clears only the three easing bits, so FLAG_INTERPOLATE survives, then ORs in the
			/// legacy bits for the index: index 4 (EASE_IN_3X) sets FLAG_EASE_IN |
			/// FLAG_EASE_STRONG.
			/// </summary>
			public static void SetEasingMethodByIndex(ref Flag flags, int value)
			{
				flags &= ~(Flag.FLAG_EASE_OUT | Flag.FLAG_EASE_IN | Flag.FLAG_EASE_STRONG);
				flags |= InterpolateTypeToLegacyFlags(IndexToInterpolateType(value));
			}

			/// <summary>
			/// Goes through ResolveInterpolateType, so a key with easeType EMPTY and FLAG_EASE_OUT
			/// set returns 1.
			/// </summary>
			public static int GetEasingMethodIndex(KeyFrame key)
			{
				return InterpolateTypeToIndex(ResolveInterpolateType(key.easeType, key.flags));
			}
			/// <summary>
			/// Uses the flags only, so types with no exact legacy form read back as a legacy index:
			/// index 5 (EASE_IN_OUT) stored as flags becomes FLAG_EASE_OUT and reads back as 1.
			/// </summary>
			public static int GetEasingMethodIndex(Flag flags)
			{
				return InterpolateTypeToIndex(LegacyFlagsToInterpolateType(flags));
			}

			/// <summary>
			/// EASE_OUT wins when both the OUT and IN bits are set. STRONG only picks the 3X
			/// variant, and STRONG alone gives LINEAR.
			/// </summary>
			public static NSprite.InterpolateType LegacyFlagsToInterpolateType(Flag flags)
			{
				bool strong = flags.HasFlag(Flag.FLAG_EASE_STRONG);

				if (flags.HasFlag(Flag.FLAG_EASE_OUT))
				{
					return strong ? NSprite.InterpolateType.EASE_OUT_3X : NSprite.InterpolateType.EASE_OUT;
				}
				else if (flags.HasFlag(Flag.FLAG_EASE_IN))
				{
					return strong ? NSprite.InterpolateType.EASE_IN_3X : NSprite.InterpolateType.EASE_IN;
				}
				else
				{
					return NSprite.InterpolateType.LINEAR;
				}
			}
			/// <summary>
			/// Many-to-one: elastic, bounce and in-out types collapse to an ease-out or ease-in bit
			/// pattern, while LINEAR, EMPTY and any other value give NONE.
			/// </summary>
			public static Flag InterpolateTypeToLegacyFlags(NSprite.InterpolateType type)
			{
				switch (type)
				{
					case NSprite.InterpolateType.EASE_OUT:
						return Flag.FLAG_EASE_OUT;
					case NSprite.InterpolateType.EASE_IN:
						return Flag.FLAG_EASE_IN;
					case NSprite.InterpolateType.EASE_OUT_3X:
					case NSprite.InterpolateType.ELASTIC:
					case NSprite.InterpolateType.BOUNCE:
						return Flag.FLAG_EASE_OUT | Flag.FLAG_EASE_STRONG;
					case NSprite.InterpolateType.EASE_IN_3X:
					case NSprite.InterpolateType.EASE_IN_ELASTIC:
						return Flag.FLAG_EASE_IN | Flag.FLAG_EASE_STRONG;
					case NSprite.InterpolateType.EASE_IN_OUT:
					case NSprite.InterpolateType.EASE_OUT_IN:
						return Flag.FLAG_EASE_OUT;
					case NSprite.InterpolateType.EASE_IN_OUT_3X:
					case NSprite.InterpolateType.EASE_OUT_IN_3X:
						return Flag.FLAG_EASE_OUT | Flag.FLAG_EASE_STRONG;
					case NSprite.InterpolateType.LINEAR:
					case NSprite.InterpolateType.EMPTY:
					default:
						return Flag.NONE;
				}
			}

			/// <summary>
			/// The index order used by Easing and InterpolateType; out-of-range values, including
			/// negatives, become LINEAR.
			/// </summary>
			public static NSprite.InterpolateType IndexToInterpolateType(int value)
			{
				switch (value)
				{
					case  0: return NSprite.InterpolateType.LINEAR;
					case  1: return NSprite.InterpolateType.EASE_OUT;
					case  2: return NSprite.InterpolateType.EASE_IN;
					case  3: return NSprite.InterpolateType.EASE_OUT_3X;
					case  4: return NSprite.InterpolateType.EASE_IN_3X;
					case  5: return NSprite.InterpolateType.EASE_IN_OUT;
					case  6: return NSprite.InterpolateType.EASE_IN_OUT_3X;
					case  7: return NSprite.InterpolateType.EASE_OUT_IN;
					case  8: return NSprite.InterpolateType.EASE_OUT_IN_3X;
					case  9: return NSprite.InterpolateType.ELASTIC;
					case 10: return NSprite.InterpolateType.EASE_IN_ELASTIC;
					case 11: return NSprite.InterpolateType.BOUNCE;
					default: return NSprite.InterpolateType.LINEAR;
				}
			}
			/// <summary>
			/// Inverse of IndexToInterpolateType for 0..11; EMPTY and any other type map to 0.
			/// </summary>
			public static int InterpolateTypeToIndex(NSprite.InterpolateType type)
			{
				switch (type)
				{
					case NSprite.InterpolateType.LINEAR: return  0;
					case NSprite.InterpolateType.EASE_OUT: return  1;
					case NSprite.InterpolateType.EASE_IN: return  2;
					case NSprite.InterpolateType.EASE_OUT_3X: return  3;
					case NSprite.InterpolateType.EASE_IN_3X: return  4;
					case NSprite.InterpolateType.EASE_IN_OUT: return  5;
					case NSprite.InterpolateType.EASE_IN_OUT_3X: return  6;
					case NSprite.InterpolateType.EASE_OUT_IN: return  7;
					case NSprite.InterpolateType.EASE_OUT_IN_3X: return  8;
					case NSprite.InterpolateType.ELASTIC: return  9;
					case NSprite.InterpolateType.EASE_IN_ELASTIC: return 10;
					case NSprite.InterpolateType.BOUNCE: return 11;
					default: return 0;
				}
			}

			/// <summary>
			/// LINEAR is handled like EMPTY. easeType LINEAR with FLAG_EASE_IN gives EASE_IN, while
			/// easeType BOUNCE is returned as is.
			/// </summary>
			internal static NSprite.InterpolateType ResolveInterpolateType(NSprite.InterpolateType easeType, Flag flags)
			{
				if (easeType == NSprite.InterpolateType.EMPTY || easeType == NSprite.InterpolateType.LINEAR)
				{
					return LegacyFlagsToInterpolateType(flags);
				}
				else
				{
					return easeType;
				}
			}

			/// <summary>
			/// Object initializer assignments run in the listed order, so the later field
			/// assignments (others, position, quat, rot and so on) replace what the earlier
			/// properties set. Easing = 0 leaves easeType LINEAR, because nothing later resets it.
			/// </summary>
			public static KeyFrame CreateFirstPerson()
			{
				return new KeyFrame
				{
					Bloom = 1.0f,
					ChromAb = 0.0f,
					Easing = 0,
					FovY = 30.0f,
					Interpolate = false,
					Light = 1.0f,
					Name = null,
					NearClip = 0.1f,
					OffsetX = 0.0f,
					OffsetY = 0.9f,
					OffsetZ = 0.0f,
					Parent = null,
					PosX = 0.031401575f,
					PosY = 0.0f,
					PosZ = 0.5991777f,
					RotX = 0.0f,
					RotY = 0.0f,
					RotZ = 0.0f,
					Target = Guid.Empty,
					ThumbnailStatus = ThumbnailStatusType.Empty,
					Timing = 0,
					category = "",
					flags = KeyFrame.Flag.NONE,
					frame = 0.0f,
					index = 0,
					light = new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 0.0f),
					dof = new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 0.0f),
					name = null,
					offset = new Microsoft.Xna.Framework.Vector3(0.0f, 0.9f, 0.0f),
					others = new Microsoft.Xna.Framework.Vector3(30.0f, 0.1f, 0.0f),
					position = new Microsoft.Xna.Framework.Vector3(0.03140157f, 0.0f, 0.5991777f),
					quat = new Microsoft.Xna.Framework.Quaternion(0.0f, 0.02617793f, 0.0f, 0.9996573f),
					rot = new Microsoft.Xna.Framework.Vector3(0.0f, 3.000094f, 0.0f),
					tags = "",
					targetId = Guid.Empty,
					targetPos = new Microsoft.Xna.Framework.Vector3(64.5f, 1.0f, 64.5f),
					targetType = TargetType.TARGET_PLAYER,
				};
			}
			/// <summary>
			/// Position (0, 14.14, 16.85) is 22 units from the origin tilted by the -40 degree
			/// pitch, the same eye point that createDefaultCamera derives with a yaw of 0.
			/// </summary>
			public static KeyFrame CreateThirdPerson()
			{
				return new KeyFrame
				{
					Bloom = 1.0f,
					ChromAb = 0.0f,
					Easing = 0,
					FovY = 10.0f,
					Interpolate = false,
					Light = 1.0f,
					Name = null,
					NearClip = 0.1f,
					OffsetX = 0.0f,
					OffsetY = 0.6f,
					OffsetZ = 0.0f,
					Parent = null,
					PosX = 0.0f,
					PosY = 14.141329f,
					PosZ = 16.852978f,
					RotX = -40.0f,
					RotY = 0.0f,
					RotZ = 0.0f,
					Target = Guid.Empty,
					ThumbnailStatus = ThumbnailStatusType.Empty,
					Timing = 0,
					category = "",
					flags = KeyFrame.Flag.NONE,
					frame = 0.0f,
					index = 0,
					light = new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 0.0f),
					dof = new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 0.0f),
					name = null,
					offset = new Microsoft.Xna.Framework.Vector3(0.0f, 0.6f, 0.0f),
					others = new Microsoft.Xna.Framework.Vector3(10.0f, 1.0f, 0.0f),
					position = new Microsoft.Xna.Framework.Vector3(0.0f, 14.14133f, 16.85298f),
					quat = new Microsoft.Xna.Framework.Quaternion(-0.3420202f, 0.0f, 0.0f, 0.9396926f),
					rot = new Microsoft.Xna.Framework.Vector3(-40.0f, 0.0f, 0.0f),
					tags = "",
					targetId = Guid.Empty,
					targetPos = new Microsoft.Xna.Framework.Vector3(64.5f, 1.0f, 64.5f),
					targetType = TargetType.TARGET_PLAYER,
				};
			}
			/// <summary>
			/// The later position (0, 0.2, 14) and rot (-0.0357, -87.265, 0) overwrite the
			/// PosX..PosZ and RotX..RotZ values set above, so those earlier values do not survive.
			/// </summary>
			public static KeyFrame CreateSideView()
			{
				return new KeyFrame
				{
					Bloom = 1.0f,
					ChromAb = 0.0f,
					Easing = 0,
					FovY = 10.0f,
					Interpolate = false,
					Light = 1.0f,
					Name = null,
					NearClip = 1.0f,
					OffsetX = 0.0f,
					OffsetY = 0.6f,
					OffsetZ = 0.0f,
					Parent = null,
					PosX = -12.3808f,
					PosY = 0.1471757f,
					PosZ = 0.1509641f,
					RotX = -0.681f,
					RotY = -89.301f,
					RotZ = 0.0f,
					Target = Guid.Empty,
					ThumbnailStatus = ThumbnailStatusType.Empty,
					Timing = 0,
					category = "",
					flags = KeyFrame.Flag.NONE,
					frame = 0.0f,
					index = 0,
					light = new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 0.0f),
					dof = new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 0.0f),
					name = null,
					offset = new Microsoft.Xna.Framework.Vector3(0.0f, 0.6f, 0.0f),
					others = new Microsoft.Xna.Framework.Vector3(10.0f, 1.0f, 0.0f),
					position = new Microsoft.Xna.Framework.Vector3(0.0f, 0.2f, 14.0f),
					quat = new Microsoft.Xna.Framework.Quaternion(-0.0002256026f, -0.6900323f, -0.0002150839f, 0.7237785f),
					rot = new Microsoft.Xna.Framework.Vector3(-0.03571833f, -87.26534f, 0.0f),
					tags = "",
					targetId = Guid.Empty,
					targetPos = new Microsoft.Xna.Framework.Vector3(12.5f, 1.006f, 12.5f),
					targetType = TargetType.TARGET_PLAYER,
				};
			}
		}

		/// <summary>
		/// Extra settings for SKIT cameras, stored as a chunk inside the camera record.
		/// </summary>
		public class SkitOptions : IChunk
		{
			public float actorDistance = 3;
			public float actorAngle = 45;
			public bool renderSettingsInitialized = false;
			public RenderSettings renderSettings = new RenderSettings();

			#region IChunk

			/// <summary>
			/// renderSettingsInitialized becomes true only through load, so a newly constructed
			/// SkitOptions reports false.
			/// </summary>
			public void load(BinaryReader reader)
			{
				actorDistance = reader.ReadSingle();
				actorAngle = reader.ReadSingle();

				readChunk(reader, this.renderSettings);
				this.renderSettingsInitialized = true;
			}

			public void save(BinaryWriter writer)
			{
				writer.Write(actorDistance);
				writer.Write(actorAngle);

				// Writes distance, angle, then the render settings chunk, the same order that load
				// reads.
				writeChunk(writer, this.renderSettings);
			}
			#endregion
		}

		/// <summary>
		/// Written as Int32 by KeyFrame.save, so renumbering members changes how stored keys read
		/// back.
		/// </summary>
		public enum TargetType : int
		{
			TARGET_PLAYER = 0,
			TARGET_MAP,
			TARGET_EVENT,
			TARGET_SPOT, 
			TARGET_CENTER_OF_MAP, 
			TARGET_ACTION_TARGET, 
			TARGET_EVENT_SELECTED_CHR,
		}

        /// <summary>
        /// Stored as Int32 in the camera record.
        /// </summary>
        public enum CameraType : int
        {
            NORMAL = 0,
            BATTLE,
            SKIT,
            USER_BATTLE,
        }

        /// <summary>
        /// Stored as Int32; NODE_NONE follows the three resource values.
        /// </summary>
        public enum NodeType : int
        {
            NODE_USER_RES = 0,
            NODE_SYS_RES,
            NODE_DLC_RES,

            NODE_NONE,
            NODE_FOLDER,
            NODE_SYS_FOLDER,
            NODE_DLC_FOLDER,
        }

        /// <summary>
        /// Bits of Camera.flag; ANIM_LOOP, UNUSE_IN_BATTLE and ORTHOGONAL have properties in this
        /// class.
        /// </summary>
        [Flags]
        public enum Flag : int
        {
            FLAG_ANIM_LOOP = 0x0001,
            FLAG_SPEED_BASE = 0x0002,
            FLAG_INTERPOLATION_LAST = 0x0004,
            FLAG_UNUSE_IN_BATTLE = 0x0008,
            FLAG_ORTHOGONAL = 0x0010,
        };

		public Camera()
		{
		}

        /// <summary>
        /// flag and wait start at 0; skit options and battle preview data are created up front when
        /// the type or the battle start test calls for them.
        /// </summary>
        public Camera(NodeType inNodeTp, CameraType inCamTp, Guid inMapId)
		{
            nodeType = inNodeTp;
            camType = inCamTp;
            parentMapId = inMapId;
            flag = 0;
            wait = 0;
			if (inCamTp == CameraType.SKIT)
			{
				skitOptions = new SkitOptions();
			}
			if (this.IsBattleStartCamera)
			{
				this.battlePreviewOption = new Mellero.Common.Rom.EnemyParty.EditParam();
			}
		}

		/// <summary>
		/// After the base part the record holds: a string (save writes an empty one), nodeType,
		/// camType, parentMapId, key count, keys, flag, wait, then the optional tail of cloneSource
		/// with loopStart, lpfType, skit options, easing, battle preview and easeType. Each tail
		/// group is skipped once the stream has ended.
		/// </summary>
		public override void load(BinaryReader reader)
		{
			base.load(reader);
			var prop = reader.ReadString();

			nodeType = (NodeType) reader.ReadInt32();
			camType = (CameraType)reader.ReadInt32();
			parentMapId = Util.readGuid(reader);

			Int32 keyFrameListCount = reader.ReadInt32();
			keyFrameList.Clear();

			// Older records store keys in the bare KeyFrame layout, which stops before flags, so
			// the key flags follow as a separate Int32 array after flag and wait.
			if (Catalog.sRomVersion < 49)
			{
				for (int i = 0; i < keyFrameListCount; i++)
				{
					KeyFrame cameraKey = new KeyFrame();
					cameraKey.load(reader);
					keyFrameList.Add(cameraKey);
				}

				this.flag = reader.ReadUInt32();
				this.wait = reader.ReadSingle();

				if (Util.isEndOfStream(reader)) return;

				for (int i = 0; i < keyFrameListCount; i++)
				{
					keyFrameList[i].flags = (KeyFrame.Flag)reader.ReadInt32();
				}
			}
			else
			{
				// Newer records wrap each key as a chunk through readChunk, matching writeChunk in
				// save.
				for (int i = 0; i < keyFrameListCount; i++)
				{
					KeyFrame cameraKey = new KeyFrame();
					readChunk(reader, cameraKey);
					keyFrameList.Add(cameraKey);
				}

				this.flag = reader.ReadUInt32();
				this.wait = reader.ReadSingle();
			}

			if (Util.isEndOfStream(reader)) return;

			this.cloneSource = Util.readGuid(reader);
			this.loopStart = reader.ReadSingle();

			if (Util.isEndOfStream(reader)) return;

			this.lpfType = (LpfTypes)reader.ReadInt32();

			if (Util.isEndOfStream(reader)) return;

			// The skit block exists only for SKIT cameras, so camType read above must already be
			// set for this test.
			if (camType == CameraType.SKIT)
			{
				skitOptions = new SkitOptions();
				readChunk(reader, skitOptions);
			}

			if (Util.isEndOfStream(reader)) return;

			this.easing = (Camera.KeyFrame.Flag)reader.ReadInt32();

			if (Util.isEndOfStream(reader)) return;

			// IsBattleStartCamera depends on name, nodeType and camType, so all three must be
			// loaded by this point; save uses the same test to decide whether it wrote the block.
			if (this.IsBattleStartCamera)
			{
				this.battlePreviewOption = new Mellero.Common.Rom.EnemyParty.EditParam();
				readChunk(reader, this.battlePreviewOption);
			}

			if (Util.isEndOfStream(reader)) return;

			this.easeType = (NSprite.InterpolateType)reader.ReadInt32();
		}

		/// <summary>
		/// Always writes the newest layout with keys as chunks, so reloading takes the chunk branch
		/// of load; the tail order here must match load.
		/// </summary>
		public override void save(BinaryWriter writer)
		{
			base.save(writer);

			writer.Write("");
			writer.Write((Int32) this.nodeType);
			writer.Write((Int32)this.camType);
			writer.Write((Byte[])this.parentMapId.ToByteArray());
			writer.Write((Int32)this.keyFrameList.Count);
			foreach (KeyFrame cameraKey in this.keyFrameList)
			{
				writeChunk(writer, cameraKey);
			}
			writer.Write((UInt32)this.flag);
			writer.Write((Single)this.wait);
			writer.Write((Byte[])this.cloneSource.ToByteArray());
			writer.Write((Single)this.loopStart);
			writer.Write((Int32)this.lpfType);

			// Missing skit options are created here, so a SKIT record always contains the block
			// that load expects.
			if (camType == CameraType.SKIT)
			{
				if (skitOptions == null)
					skitOptions = new SkitOptions();

				writeChunk(writer, skitOptions);
			}

			writer.Write((Int32)easing);

			// The same holds for the battle preview block of the battle start camera.
			if (this.IsBattleStartCamera)
			{
				if (this.battlePreviewOption == null)
				{
					this.battlePreviewOption = new Mellero.Common.Rom.EnemyParty.EditParam();
				}
				writeChunk(writer, this.battlePreviewOption);
			}

			writer.Write((Int32)this.easeType);
		}

		/// <summary>
		/// Writes Euler angles in degrees to ang. unit is the squared length, so quaternions that
		/// are not normalized still give the right ratio; identity (0,0,0,1) gives unit 1,
		/// singularity 0 and all three angles 0.
		/// </summary>
		public static void convQuaternionToAngle(Microsoft.Xna.Framework.Quaternion quat, out Microsoft.Xna.Framework.Vector3 ang)
		{

			double ww = quat.W * quat.W;
			double xx = quat.X * quat.X;
			double yy = quat.Y * quat.Y;
			double zz = quat.Z * quat.Z;
			
			double unit = xx + yy + zz + ww;
			float singularity = quat.X * quat.Y + quat.Z * quat.W;
			// Near the poles (|singularity| above 0.499 of unit) the general formula is unstable. Z is
			// fixed at +90 or -90 degrees, X is set to 0 and Y absorbs the whole rotation.
			if (singularity > 0.499f * unit)
			{
				ang.Z = MathHelper.ToDegrees((float)Math.PI * 0.5f);
				ang.Y = MathHelper.ToDegrees(2.0f * (float)Math.Atan2(quat.X, quat.W));
				ang.X = 0.0f;
				return;
			}
			if (singularity < -0.499f * unit)
			{
				ang.Z = MathHelper.ToDegrees((float)-Math.PI * 0.5f);
				ang.Y = MathHelper.ToDegrees(-2.0f * (float)Math.Atan2(quat.X, quat.W));
				ang.X = 0.0f;
				return;
			}
			// General case: Y and X come from atan2 of the rotation terms, and Z from asin of
			// twice the singularity over unit.
			ang.Y = MathHelper.ToDegrees((float)Math.Atan2(2.0f * quat.Y * quat.W - 2.0f * quat.X * quat.Z, xx - yy - zz + ww));
			ang.X = MathHelper.ToDegrees((float)Math.Atan2(2.0f * quat.X * quat.W - 2.0f * quat.Y * quat.Z, -xx + yy - zz + ww));
			ang.Z = MathHelper.ToDegrees((float)Math.Asin((2.0f * singularity) / unit));
		}

		/// <summary>
		/// Returns null when index is at or past Count.
		/// </summary>
		public KeyFrame getKeyFrame(int index)
		{
			return (this.keyFrameList.Count > index) ? this.keyFrameList[index] : null;
		}

		/// <summary>
		/// Returns null on an empty list.
		/// </summary>
		public KeyFrame getLastKeyFrame()
		{
			return (this.keyFrameList.Count > 0) ? this.keyFrameList[this.keyFrameList.Count - 1] : null;
		}

		/// <summary>
		/// light and dof default to (1,1,0), the same values the KeyFrame fields start with.
		/// </summary>
		public KeyFrame createKeyFrame(float inFr, Microsoft.Xna.Framework.Quaternion inQt, Microsoft.Xna.Framework.Vector3 inPs, Microsoft.Xna.Framework.Vector3 inOt, TargetType inTp, Guid inId, Microsoft.Xna.Framework.Vector3 inOf)
		{
			Microsoft.Xna.Framework.Vector3 in3 = new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 0.0f);
			return createKeyFrame(inFr, inQt, inPs, inOt, inTp, inId, inOf, in3, in3);
		}

		/// <summary>
		/// Adds the key, then sorts, so the returned key can end with a bumped frame and a new
		/// index if its frame collided with an existing one.
		/// </summary>
		public KeyFrame createKeyFrame(float inFr, Microsoft.Xna.Framework.Quaternion inQt, Microsoft.Xna.Framework.Vector3 inPs, Microsoft.Xna.Framework.Vector3 inOt, TargetType inTp, Guid inId, Microsoft.Xna.Framework.Vector3 inOf, Microsoft.Xna.Framework.Vector3 inLight, Microsoft.Xna.Framework.Vector3 inDof)
		{
			KeyFrame key = new KeyFrame(inFr, inQt, inPs, inOt, inTp, inId, inOf, inLight, inDof);
			this.keyFrameList.Add(key);
			this.sort();

			return key;
		}

		/// <summary>
		/// Copies the source key to one frame before (insert) or after it. With keys A at 29 and B
		/// at 30, inserting before B creates 29; sort turns one of the two 29s into 30 and moves B
		/// to 31.
		/// </summary>
		public KeyFrame addKeyFrame(KeyFrame inSrc, bool isInsert)
		{
			float fr = inSrc.frame + (isInsert ? -1 : 1);
			return this.createKeyFrame(fr, inSrc.quat, inSrc.position, inSrc.others, inSrc.targetType, inSrc.targetId, inSrc.offset, inSrc.light, inSrc.dof);
		}

		/// <summary>
		/// Equal frames compare as equal, and List.Sort is not stable, so keys sharing a frame may
		/// come out in either order.
		/// </summary>
		public void sort()
		{
			this.keyFrameList.Sort(delegate(KeyFrame a, KeyFrame b)
			{
				return (a.frame != b.frame) ? ((a.frame > b.frame) ? 1 : -1) : 0;
			});

			// Makes frames strictly increasing by pushing each key to one past its predecessor, so
			// 0, 10, 10, 10 becomes 0, 10, 11, 12, and rewrites index to match the position.
			for (int i = 0; i < this.keyFrameList.Count; ++i)
			{
				if (i > 0 && keyFrameList[i].frame <= keyFrameList[i - 1].frame)
				{
					keyFrameList[i].frame = keyFrameList[i - 1].frame + 1;
				}

				this.keyFrameList[i].index = i;
			}
		}

		/// <summary>
		/// An out-of-range index does nothing; otherwise the key takes dst's values through
		/// KeyFrame.set and the list is resorted, so the key may move.
		/// </summary>
		public void setKeyFrame(int index, KeyFrame dst)
		{
			if (this.keyFrameList.Count > index)
			{
				this.keyFrameList[index].set(dst);
				this.sort();
			}
		}

		/// <summary>
		/// Resorting renumbers index for the remaining keys.
		/// </summary>
		public void removeKeyFrame(int index)
		{
			if (this.keyFrameList.Count > index)
			{
				this.keyFrameList.RemoveAt(index);
				sort();
			}
		}

		/// <summary>
		/// Shifts every key by the same vector; position is a struct field, so += updates the key
		/// in place.
		/// </summary>
		public void addPosition(Microsoft.Xna.Framework.Vector3 pos)
		{
			foreach (KeyFrame key in this.keyFrameList)
			{
				key.position += pos;
			}
		}

		/// <summary>
		/// The same shift applied to the look-at offset.
		/// </summary>
		public void addOffset(Microsoft.Xna.Framework.Vector3 offset)
		{
			foreach (KeyFrame key in this.keyFrameList)
			{
				key.offset += offset;
			}
		}

		/// <summary>
		/// Another name for wait.
		/// </summary>
		public float InterpolateTime
		{
			get { return this.wait; }
			set { this.wait = value; }
		}

		/// <summary>
		/// The getter resolves easeType against the camera's easing flags. The setter stores both
		/// forms: 9 sets easeType ELASTIC and easing FLAG_EASE_OUT | FLAG_EASE_STRONG.
		/// </summary>
		public int InterpolateType
		{
			get
			{
				return Camera.KeyFrame.InterpolateTypeToIndex(
					Camera.KeyFrame.ResolveInterpolateType(easeType, easing)
				);
			}
			set
			{
				easeType = KeyFrame.IndexToInterpolateType(value);
				easing = KeyFrame.InterpolateTypeToLegacyFlags(easeType);
			}
		}

		/// <summary>
		/// Same result as InterpolateType, but as the enum value.
		/// </summary>
		public NSprite.InterpolateType GetInterpolateType()
		{
			return KeyFrame.ResolveInterpolateType(easeType, easing);
		}

		/// <summary>
		/// Sets or clears one bit of flag and leaves the other bits as they are.
		/// </summary>
		public bool UnUseInBattle
		{
			get { return (((Flag)flag) & Flag.FLAG_UNUSE_IN_BATTLE) != 0; }
			set
			{
				if (value)
					flag |= (uint)Flag.FLAG_UNUSE_IN_BATTLE;
				else
					flag &= ~(uint)Flag.FLAG_UNUSE_IN_BATTLE;
			}
		}

		public bool Orthogonal
		{
			get { return (((Flag)flag) & Flag.FLAG_ORTHOGONAL) != 0; }
			set
			{
				if (value)
					flag |= (uint)Flag.FLAG_ORTHOGONAL;
				else
					flag &= ~(uint)Flag.FLAG_ORTHOGONAL;
			}
		}

		public float ActorDistance
		{
			get { return this.skitOptions != null ? this.skitOptions.actorDistance : 0.0f; }
			set { if (this.skitOptions != null) this.skitOptions.actorDistance = value; }
		}

		public float ActorAngle
		{
			get { return this.skitOptions != null ? this.skitOptions.actorAngle : 0.0f; }
			set { if (this.skitOptions != null) this.skitOptions.actorAngle = value; }
		}

		public Guid CloneSource
		{
			get { return this.cloneSource; }
			set { this.cloneSource = value; }
		}

		public bool Loop
		{
			get { return (((Flag)flag) & Flag.FLAG_ANIM_LOOP) != 0; }
			set
			{
				if (value)
					flag |= (uint)Flag.FLAG_ANIM_LOOP;
				else
					flag &= ~(uint)Flag.FLAG_ANIM_LOOP;
			}
		}

		/// <summary>
		/// All three conditions must hold; a cam_default with another node type or camType does not
		/// count.
		/// </summary>
		public bool IsGameDefaultCamera
		{
			get { return this.nodeType == NodeType.NODE_SYS_RES && this.name == Camera.NAME_DEFAULT && this.camType == CameraType.NORMAL; }
		}

		public bool IsBattleStartCamera
		{
			get { return this.nodeType == NodeType.NODE_SYS_RES && this.name == Camera.NAME_BATTLE_START && this.camType == CameraType.BATTLE; }
		}

		/// <summary>
		/// Converts between stored frames and seconds at 60 per second, for positive values only:
		/// setting 2.5 stores 150, while 0 and negatives are stored as given.
		/// </summary>
		public float LoopStart
		{
			get { return (this.loopStart > 0f) ? this.loopStart / 60f : this.loopStart; }
			set { this.loopStart = (value > 0f) ? value * 60f : value; }
		}

		public int LpfType
		{
			get { return (int)this.lpfType; }
			set { this.lpfType = (LpfTypes)value; }
		}

		/// <summary>
		/// Returns true when a matching camera already exists and hands it back unchanged in cam.
		/// Otherwise it creates a camera with the name and tag, adds it to the catalog and returns
		/// false. USER_BATTLE and other types have no lookup, so they always get a new camera.
		/// </summary>
		public static bool createNewCamera(Catalog catalog, string inName, string inTag, NodeType inNodeTp, CameraType inCamTp, Guid inMapId, out Camera cam)
		{
			switch (inCamTp)
			{
				case CameraType.NORMAL:
					// The default fallback in findCamera is on only for the system cam_default, so
					// other names never get the game default camera back in place of their own.
					cam = Camera.findCamera(catalog, inMapId, inName, inNodeTp == NodeType.NODE_SYS_RES && inName == "cam_default");
					break;
				case CameraType.SKIT:
					cam = Camera.findSkitCamera(catalog, inName, inNodeTp);
					break;
				case CameraType.BATTLE:
					// Only cameras whose category is empty or null match here.
					cam = Camera.findBattleCamera(catalog, inName, "");
					break;
				default:
					cam = null;
					break;
			}

			bool isFound = (cam != null);

			if (!isFound)
			{
				cam = new Camera(inNodeTp, inCamTp, inMapId);
				cam.name = inName;
				cam.tags = inTag;

				catalog.addItem(cam, Catalog.OVERWRITE_RULES.ALWAYS);
			}

			return isFound;
		}

        /// <summary>
        /// デフォルトカメラの値を直接 Camera オブジェクトに書き出す
        /// Catalog に入っていなかった場合は Catalog に追加する
        /// </summary>
        public static Camera createDefaultCamera(Catalog catalog)
		{
            Camera retCam = null;

			// デフォルトカメラが無ければ作成する
			if (!createNewCamera(catalog,
					Camera.NAME_DEFAULT,
					"#" + Camera.NAME_DEFAULT,
					NodeType.NODE_SYS_RES,
					CameraType.NORMAL,
					Guid.Empty,
					out retCam))
			{
				// Runs only for a newly created camera. Start and end are the same object, so
				// convertOldCameraToNewCamera collapses to one key at frame 0; with a yaw of 0,
				// distance 22 under a -40 degree pitch puts the eye at about (0, 14.14, 16.85),
				// with fov 10, the player as target and offset (0, 0.6, 0).
				Microsoft.Xna.Framework.Vector3 in0 = new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 0.0f);

				ThirdPersonCameraSettings inCam = new ThirdPersonCameraSettings();
				inCam.distance = 22.0f;
				inCam.eyeHeight = 0.6f;
				inCam.fov = 10.0f;
				inCam.angle.X = -40.0f;
				in0.Y = inCam.eyeHeight;
				inCam.offset.X = (inCam.offset.Y = (inCam.offset.Z = 0.0f));

				retCam.convertOldCameraToNewCamera(1.0f, TargetType.TARGET_PLAYER, TargetType.TARGET_PLAYER, Guid.Empty, Guid.Empty, in0, inCam, inCam);
			}

            return retCam;
		}

		/// <summary>
		/// Returns the first camera on the map with the given Name. If none exists and useDefault
		/// is true, it returns the first game default camera; otherwise it returns null.
		/// </summary>
		public static Camera findCamera(Catalog catalog, Guid inMapId, String name, bool useDefault = true)
		{
			Camera ret = null;

			var camList = catalog.getFilteredItemList(typeof(Camera), true);

			foreach (Camera cam in camList)
			{
				if (!(cam.parentMapId == inMapId && cam.Name == name)) continue;

				ret = cam;
				break;
			}

			if (ret == null && useDefault)
			{
				foreach (Camera cam in camList)
				{
					if (!cam.IsGameDefaultCamera) continue;

					ret = cam;
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Tries the exact category first, then a camera of the same name with an empty or null
		/// category, so a category-specific camera wins over the shared one.
		/// </summary>
		public static Camera findBattleCamera(Catalog catalog, string name, string category = "")
		{
			var cam = catalog.getFullList().FirstOrDefault(x => x is Camera c && c.camType == CameraType.BATTLE && x.name == name && x.category == category) as Camera;
			if (cam == null)
			{
				cam = catalog.getFullList().FirstOrDefault(x => x is Camera c && c.camType == CameraType.BATTLE && x.name == name && String.IsNullOrEmpty(x.category)) as Camera;
			}

			return cam;
		}

		/// <summary>
		/// Guid.Empty and NONE_CAMERA_GUID both mean no camera; an item of another type or camType
		/// also yields null.
		/// </summary>
		public static Camera findUserBattleCamera(Catalog catalog, Guid guid)
		{
			if (guid == Guid.Empty || guid == NONE_CAMERA_GUID) return null;

			var cam = catalog.getItemFromGuid(guid, false) as Camera;
			if (cam == null || cam.camType != CameraType.USER_BATTLE) return null;

			return cam;
		}

		public static List<Camera> getUserBattleCameras(Catalog catalog)
		{
			return catalog.getFullList().Where(x => x is Camera c && c.camType == CameraType.USER_BATTLE).Cast<Camera>().ToList();
		}

		[YamlIgnore]
		public bool IsUserBattleCamera
		{
			get { return this.camType == CameraType.USER_BATTLE; }
		}

		/// <summary>
		/// The name alone is not enough; the node type must match too, so a user skit camera and a
		/// system skit camera can share a name.
		/// </summary>
		public static Camera findSkitCamera(Catalog catalog, string name, NodeType nodeType)
		{
			return catalog.getFullList().FirstOrDefault(x => x is Camera c && c.camType == CameraType.SKIT && x.name == name && c.nodeType == nodeType) as Camera;
		}

		/// <summary>
		/// Rejects 0 for any key but the first, and any value another key already has. With keys at
		/// 0, 30 and 60, setTiming(1, 60) and setTiming(2, 0) return false, while setTiming(1, 45)
		/// sets the value and resorts.
		/// </summary>
		public bool setTiming(int index, int value)
        {
            if (index != 0 && value == 0)
            {
                return false;
            }

            for (int i = 0; i < this.keyFrameList.Count; i++)
            {
                if (i == index) continue;

                if (this.keyFrameList[i].Timing == value)
                {
                    return false;
                }
            }

            for (int i = 0; i < this.keyFrameList.Count; i++)
            {
                if (i == index)
                {
                    this.keyFrameList[i].Timing = value;
                    break;
                }
            }
            this.sort();

            return true;
        }

        /// <summary>
        /// Remaps each key's target through the dictionary to the new item's guId; empty targets,
        /// missing entries and null items stay unchanged.
        /// </summary>
        public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
        {
			base.ChangeId(inChangeIdDic);

			if (inChangeIdDic == null) return;

            foreach (KeyFrame key in keyFrameList)
            {
                RomItem item;
                if (key.targetId != Guid.Empty && inChangeIdDic.TryGetValue(key.targetId, out item) && item != null)
                {
                    key.targetId = item.guId;
                }
            }
        }

		/// <summary>
		/// Copies every saved field of the item at cloneSource into rom by writing it with save and
		/// reading it back with load. It then restores rom's own name, guId, node type, camera type
		/// and map, and sets cloneSource to the source's guId. If no item has that GUID, rom is
		/// left as it was.
		/// </summary>
		public static void CopyFromSource(Mellero.Common.Catalog catalog, Camera rom)
		{
			String name_save = rom.name;
			Guid guId_save = rom.guId;
			UInt32 nodeType_save = (UInt32)rom.nodeType;
			UInt32 camType_save = (UInt32)rom.camType;
			Guid parentMapId = rom.parentMapId;

			RomItem item = catalog.getItemFromGuid(rom.cloneSource, false);

			if (item == null) return;

			using (MemoryStream memoryStream = new MemoryStream())
			using (BinaryWriter bw = new BinaryWriter(memoryStream))
			{
				item.save(bw);

				// Rewinds so that load reads the bytes just written.
				memoryStream.Seek(0, System.IO.SeekOrigin.Begin);

				using (BinaryReader br = new BinaryReader(memoryStream))
				{
					rom.load(br);
				}
			}

			// load overwrote these identity fields with the source's values, so they are put back
			// here.
			rom.name = name_save;
			rom.guId = guId_save;
			rom.cloneSource = item.guId;
			rom.nodeType = (NodeType)nodeType_save;
			rom.camType = (CameraType)camType_save;
			rom.parentMapId = parentMapId;
		}

		/// <summary>
		/// Values 0 and 1 each add one key at frame 0 viewing from z = 30, the second raised 5
		/// units; any other value adds nothing.
		/// </summary>
		public void createSkitDefaultKeyFrame(int v)
		{
			switch (v)
			{
				case 0:
					this.createKeyFrame(0.0f, inQt: new Microsoft.Xna.Framework.Quaternion(0.0f, 0.0f, 0.0f, 1f),
						inPs: new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 30.0f),
						inOt: new Microsoft.Xna.Framework.Vector3(2f, 1f, 0.0f),
						inTp: TargetType.TARGET_PLAYER, inId: Guid.Empty,
						inOf: new Microsoft.Xna.Framework.Vector3(0f, 1f, 0f));
					break;
				case 1:
					this.createKeyFrame(0.0f, inQt: new Microsoft.Xna.Framework.Quaternion(0.0f, 0.0f, 0.0f, 1f),
						inPs: new Microsoft.Xna.Framework.Vector3(0.0f, 5.0f, 30.0f),
						inOt: new Microsoft.Xna.Framework.Vector3(2f, 1f, 0.0f),
						inTp: TargetType.TARGET_PLAYER, inId: Guid.Empty,
						inOf: new Microsoft.Xna.Framework.Vector3(0f, 1f, 0f));
					break;
			}
		}

		/// <summary>
		/// Samples the camera between c1 and c2 at ratio (0 at the start, 1 at the end). It returns
		/// the eye position, the lens values and an orientation looking from the eye to the
		/// interpolated offset.
		/// </summary>
		private void calcCameraParam(out Microsoft.Xna.Framework.Vector3 pos, out Microsoft.Xna.Framework.Vector3 others,
			out Microsoft.Xna.Framework.Quaternion quat, ThirdPersonCameraSettings c1, ThirdPersonCameraSettings c2, float ratio, int spinTp)
		{
			Microsoft.Xna.Framework.Vector3 eyeOffset;
			Microsoft.Xna.Framework.Matrix matrix;
			// spinTp 2 and 3 interpolate pitch and yaw linearly, so the camera can turn a full
			// circle; other values slerp between the start and end rotations.
			if (spinTp == 2 || spinTp == 3)
			{
				// Fixed(true), Fixed(false)
				if (spinTp == 2)
				{
					// Equal yaws would give no turn, so a full turn is added: with both yaws at 0
					// and spinTp 2, the end yaw becomes -360 and ratio 0.5 gives -180.
					if (c2.angle.Y - c1.angle.Y == 0.0f)
					{
						c2.angle.Y -= 360.0f;
					}
				}
				else
				{
					// The same as above, turning the other way with +360.
					if (c2.angle.Y - c1.angle.Y == 0.0f)
					{
						c2.angle.Y += 360.0f;
					}
				}
				
				float pitch = (c2.angle.X - c1.angle.X) * ratio + c1.angle.X;
				float yaw = (c2.angle.Y - c1.angle.Y) * ratio + c1.angle.Y;
				matrix = (Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(
					new Microsoft.Xna.Framework.Vector3(1.0f, 0.0f, 0.0f),
					MathHelper.ToRadians(pitch)) * Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(0.0f, 1f, 0.0f), MathHelper.ToRadians(yaw)));
			}
			else
			{
				Microsoft.Xna.Framework.Matrix startRotation = Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(1.0f, 0.0f, 0.0f), MathHelper.ToRadians(c1.angle.X)) * Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(0.0f, 1.0f, 0.0f), MathHelper.ToRadians(c1.angle.Y));
				Microsoft.Xna.Framework.Matrix endRotation = Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(1.0f, 0.0f, 0.0f), MathHelper.ToRadians(c2.angle.X)) * Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(new Microsoft.Xna.Framework.Vector3(0.0f, 1.0f, 0.0f), MathHelper.ToRadians(c2.angle.Y));
				Microsoft.Xna.Framework.Quaternion tmpQuat = Microsoft.Xna.Framework.Quaternion.Slerp(startRotation.Rotation, endRotation.Rotation, ratio);
				tmpQuat.Normalize();
				matrix = Microsoft.Xna.Framework.Matrix.CreateFromQuaternion(tmpQuat);
			}
			Microsoft.Xna.Framework.Vector3 offset = Microsoft.Xna.Framework.Vector3.Lerp(c1.offset, c2.offset, ratio);
			float distance = (c2.distance - c1.distance) * ratio + c1.distance;
			// Each end's near clip is its distance minus 50 when that is positive, else 1, capped
			// at that end's nearClip: distance 80 with nearClip 0.1 gives min(30, 0.1) = 0.1.
			float startNearClip = (c1.distance - 50.0f > 0.0f) ? (c1.distance - 50.0f) : 1.0f;
			if (startNearClip > c1.nearClip)
			{
				startNearClip = c1.nearClip;
			}
			float endNearClip = (c2.distance - 50.0f > 0.0f) ? (c2.distance - 50.0f) : 1.0f;
			if (endNearClip > c2.nearClip)
			{
				endNearClip = c2.nearClip;
			}
			others.X = (c2.fov - c1.fov) * ratio + c1.fov;
			others.Y = (endNearClip - startNearClip) * ratio + startNearClip;
			others.Z = 0f;
			// The eye sits distance units along the rotated +Z axis from the offset point.
			eyeOffset = Microsoft.Xna.Framework.Vector3.Transform(new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, distance), matrix);
			pos = offset + eyeOffset;
			SharpZalvabexMath.Vector3 eye = new SharpZalvabexMath.Vector3(pos.X, pos.Y, pos.Z);
			SharpZalvabexMath.Vector3 target = new SharpZalvabexMath.Vector3(offset.X, offset.Y, offset.Z);
			// lookat builds the view orientation; its elements are copied one by one into an XNA
			// matrix so that Rotation can extract a quaternion from it.
			SharpZalvabexMath.Matrix4 lookAt = SharpZalvabexMath.Matrix4.lookat(eye, target, new SharpZalvabexMath.Vector3(0f, 1f, 0f));
			Microsoft.Xna.Framework.Matrix lookAtXna;
			lookAtXna.M11 = lookAt.m00;
			lookAtXna.M12 = lookAt.m01;
			lookAtXna.M13 = lookAt.m02;
			lookAtXna.M14 = lookAt.m03;
			lookAtXna.M21 = lookAt.m10;
			lookAtXna.M22 = lookAt.m11;
			lookAtXna.M23 = lookAt.m12;
			lookAtXna.M24 = lookAt.m13;
			lookAtXna.M31 = lookAt.m20;
			lookAtXna.M32 = lookAt.m21;
			lookAtXna.M33 = lookAt.m22;
			lookAtXna.M34 = lookAt.m23;
			lookAtXna.M41 = lookAt.m30;
			lookAtXna.M42 = lookAt.m31;
			lookAtXna.M43 = lookAt.m32;
			lookAtXna.M44 = lookAt.m33;
			quat = lookAtXna.Rotation;
		}

		/// <summary>
		/// Builds key frames from start and end settings. Identical settings with no spin collapse
		/// to one key at frame 0; otherwise division + 1 keys are created at wait * i / division,
		/// so wait 60 and division 8 give keys every 7.5 frames up to 60. Keys are appended to the
		/// existing list.
		/// </summary>
		public void convertOldCameraToNewCamera(float wait, TargetType ttpSt, TargetType ttpEd, Guid gidSt, Guid gidEd, Microsoft.Xna.Framework.Vector3 ofs, ThirdPersonCameraSettings camSt, ThirdPersonCameraSettings camEd, int division = 8, int spinTp = 0)
		{
			Microsoft.Xna.Framework.Vector3 vector = new Microsoft.Xna.Framework.Vector3(camSt.fov, camSt.nearClip, 0.0f);
			Microsoft.Xna.Framework.Vector3 pos;
			Microsoft.Xna.Framework.Quaternion quat;
			if (division >= 2 && spinTp != 2 && spinTp != 3 && camSt.angle == camEd.angle && camSt.distance == camEd.distance && camSt.fov == camEd.fov && camSt.offset == camEd.offset && camSt.eyeHeight == camEd.eyeHeight && camSt.nearClip == camEd.nearClip)
			{
				division = 1;
			}
			if (division == 1)
			{
				// others from calcCameraParam replaces the starting value of vector.
				this.calcCameraParam(out pos, out vector, out quat, camSt, camEd, 0f, spinTp);
				this.createKeyFrame(0f, quat, pos, vector, ttpSt, gidSt, ofs);
			}
			else
			{
				for (int i = 0; i <= division; i++)
				{
					float num = (float)i / (float)division;
					this.calcCameraParam(out pos, out vector, out quat, camSt, camEd, num, spinTp);
					if (i == 0)
					{
						// Only the first key uses the start target; every later key uses the end
						// target, and all keys use ofs as their offset.
						this.createKeyFrame(wait * num, quat, pos, vector, ttpSt, gidSt, ofs);
					}
					else
					{
						this.createKeyFrame(wait * num, quat, pos, vector, ttpEd, gidEd, ofs);
					}
				}
			}
			using (MemoryStream memoryStream = new System.IO.MemoryStream())
			using (BinaryWriter writer = new System.IO.BinaryWriter(memoryStream))
			{
				this.save(writer);
			}
		}

		/// <summary>
		/// Does nothing unless the catalog has a game default camera; otherwise passes that
		/// camera's GUID and the existing cam_map cameras to the overload.
		/// </summary>
		public static void createMapDefaultCamera(Mellero.Common.Rom.Map map, Catalog catalog)
		{
			// defaultmap_camera が無い場合は map_camera も生成しない
			Camera defaultCamera = catalog.getFilteredItemList(typeof(Camera), true).OfType<Camera>().FirstOrDefault(x => x.IsGameDefaultCamera);
			if (defaultCamera == null) return;

			List<Camera> mapCameras = getMapDefaultCameras(catalog);

			Guid defaultGuid = defaultCamera.guId;
			createMapDefaultCamera(map, catalog, defaultGuid, mapCameras);
		}

		/// <summary>
		/// Skips maps that already own a camera in userCams. Otherwise it creates or finds a
		/// cam_map camera for the map, clones the default camera into it, and points map.mapCamera
		/// at it only if it pointed at the default.
		/// </summary>
		public static void createMapDefaultCamera(Map map, Catalog catalog, Guid defaultGuid, List<Camera> userCams)
		{
			var exist = userCams.Exists(x => x.parentMapId == map.guId);

			if (!exist)
			{
				Camera cam;
				// For cam_map, findCamera runs without the default fallback, so an existing
				// cam_map on this map is reused and the cloning below overwrites its data.
				Camera.createNewCamera(catalog, Camera.NAME_MAP, "#cam_map", Camera.NodeType.NODE_SYS_RES, Camera.CameraType.NORMAL, map.guId, out cam
									   );
				cam.cloneSource = defaultGuid;
				Camera.CopyFromSource(catalog, cam);

				if (map.mapCamera == defaultGuid)
				{
					map.mapCamera = cam.guId;
				}
			}
		}

		public static List<Camera> getMapDefaultCameras(Catalog catalog)
		{
			return catalog.getFilteredItemList(typeof(Camera), true).OfType<Camera>().Where(x => x.nodeType == NodeType.NODE_SYS_RES && x.name == Camera.NAME_MAP).ToList()
				;
		}

		/// <summary>
		/// Returns the first system cam_default of any camType, whereas IsGameDefaultCamera also
		/// requires NORMAL.
		/// </summary>
		public static Camera getDefaultCamera(Catalog catalog)
		{
			return catalog.getFilteredItemList(typeof(Camera), true).OfType<Camera>().FirstOrDefault(x => x.nodeType == Camera.NodeType.NODE_SYS_RES && x.name == Camera.NAME_DEFAULT);
		}

		/// <summary>
		/// Returns NORMAL cameras on the map other than the game default; with includeDefault
		/// false, every NODE_SYS_RES camera, such as the map's cam_map, is dropped as well.
		/// </summary>
		public static List<Camera> getMapCameras(Map map, Catalog catalog, bool includeDefault)
		{
            if (map == null)
                return new List<Camera>();

			return catalog.getFilteredItemList(typeof(Camera), true).OfType<Camera>().Where(cam =>
			{
				if (!includeDefault)
				{
					if (cam.nodeType == NodeType.NODE_SYS_RES)
						return false;
				}
				return (cam.camType == Camera.CameraType.NORMAL && cam.parentMapId == map.guId && !cam.IsGameDefaultCamera);
			}).ToList();
		}

        /// <summary>
        /// 紐づくマップが存在しない NORMAL タイプのカメラデータを削除する
        ///
        /// マップ削除の履歴や、同じマップの取り消し＋やり直しの結果、
        /// 対応するマップが存在しないカメラデータが存在する場合が確認されているため、
        /// 自動的に削除を行う
        ///
        /// @return 削除を試みたカメラ一覧
        ///  ※ cloneSource に参照されているデータや Script 内に参照されているカメラを除く
        /// </summary>
        public static List<Camera> removeOrphanedMapCameras(Catalog catalog)
        {
            // マップ ID 一覧を作る
            var mapIdHashSet = new HashSet<Guid>(catalog.getFilteredItemList(typeof(Map), false).Select(x => x.guId));

            // 使用されている ID 一覧を作る
            var usedCameraIdHashSet = new HashSet<Guid>();

            // スクリプト内で使用されているファイルを知るため全スクリプトにあるすべての Attr をチェック
            foreach (Script script in catalog.getFilteredItemList(typeof(Script), true))
            {
                // Every GUID attribute counts, whatever it refers to, so the set may hold IDs of
                // other item types; later code only tests membership.
                foreach (Script.Command command in script.commands)
                {
                    foreach (Script.Attr attr in command.attrList)
                    {
                        if (attr is Script.GuidAttr)
                        {
                            usedCameraIdHashSet.Add(((Script.GuidAttr)attr).GetGuid());
                        }
                    }
                }
            }

            // cloneSource に登録されている GUID 一覧
            foreach (Camera cam in catalog.getFilteredItemList(typeof(Camera), true))
            {
                if (cam.cloneSource != System.Guid.Empty)
                {
                    usedCameraIdHashSet.Add(cam.cloneSource);
                }
            }

            // map に登録されている GUID 一覧
            foreach (Map map in catalog.getFilteredItemList(typeof(Map), false))
            {
                if (map.mapCamera != System.Guid.Empty)
                {
                    usedCameraIdHashSet.Add(map.mapCamera);
                }
            }

            // 非参照カメラ検出
            var deleteCameraList = new List<Camera>();

            foreach (Camera cam in catalog.getFilteredItemList(typeof(Camera), true))
            {
                // カメラが紐づけられているマップが削除されていることのカメラを削除する予定
                if (cam.camType == Camera.CameraType.NORMAL)
                {
                    // カメラの紐づけらているマップが存在しないと以下に該当
                    if (cam.parentMapId != System.Guid.Empty
                        && cam.parentMapId != Camera.EMPTY_MAP_GUID
                        && !mapIdHashSet.Contains(cam.parentMapId))
                    {
                        // スクリプト、他カメラ、マップから参照されていなかったら削除する
                        if (!usedCameraIdHashSet.Contains(cam.guId))
                        {
                            deleteCameraList.Add(cam);
                        }
                    }
                }
            }

            // Deletion runs after the scan has finished, so the catalog is not changed while its
            // camera list is being walked.
            foreach (Camera cam in deleteCameraList)
            {
                catalog.deleteItem(cam);
            }

            return deleteCameraList;
        }
        
        /// <summary>
        /// Builds a display label. The system default camera returns defaultCameraName as is; a
        /// cam_map gets its map name before defaultCameraName; battle cameras get "Battle - name";
        /// all others get the map name and camera name, with "?" when the map is not found, as in
        /// "? - cam_1".
        /// </summary>
        public string getNameWithParentMap(Catalog catalog, string defaultCameraName)
		{
			if (nodeType == Camera.NodeType.NODE_SYS_RES && name == Camera.NAME_DEFAULT)
			{
				return defaultCameraName;
			}

			if (nodeType == Camera.NodeType.NODE_SYS_RES && name == Camera.NAME_MAP)
			{
				RomItem map = catalog.getItemFromGuid(parentMapId, false);

				return (map?.name ?? "?") + " - " + defaultCameraName;
			}

			if (camType == Camera.CameraType.BATTLE)
			{
				return "Battle" + " - " + name;
			}

			RomItem targetMap = catalog.getItemFromGuid(parentMapId, false);

			return (targetMap?.name ?? "?") + " - " + name;
		}
	}
}
