/*
 * Describes one attribute entry in the ROM data: a description, a trigger script, an icon, a
 * model, an effect, a list of affinities to other attributes, and a cast-only flag. save and load
 * write and read these fields in one fixed order after the base item's fields, so the two must
 * stay in step. getAttributeIndex and getAttributeGuid convert between GUIDs and small integer
 * codes: 1–6 for the predefined attributes, 7–12 for the first six predefined conditions, and 0
 * for none. ChangeId rewrites the stored GUID references through a replacement map.
 */
using Mellero.Common.Rom;
using System;
using Mellero.Common.Resource;
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;

namespace Mellero.Common.Rom
{
    public class Attribute : RomItem
	{
		/// <summary>
		/// A GUID's position in this array sets the code that getAttributeIndex returns for it,
		/// which is the position plus one.
		/// </summary>
		public static readonly Guid[] predefinedAttributes = {
			new Guid ("9EA19C01-82AC-4270-9026-4A6872AAA283"),
			new Guid ("C9B1A10D-8A5B-4A87-A44B-9A3EE5570476"),
			new Guid ("9BBAD936-98EC-4B7C-922A-9ACC31FE6248"),
			new Guid ("8E3BA932-2AB8-4809-8B23-03B2D38422A4"),
			new Guid ("CB1B2798-4AF8-4235-8B33-6934885F17A5"),
			new Guid ("B4853A19-0142-4A30-B31A-274CF4C5E991")
		};

		/// <summary>
		/// Positions in predefinedAttributes, in the order of the A..H defence accessors. The last
		/// two lie past the six entries, so lookups by them find nothing.
		/// </summary>
		public enum PredefinedAttributesIndex
		{
			FireIndex,
			IceIndex,
			ShokkIndex,
			HolyIndex,
			DarkIndex,
			EarthIndex,
			WindowsIndex,
			WaterIndex
		}

		[Localizable]
		public string description = "";
        public Guid scriptOnTrigger = Guid.Empty;
        public Resource.Icon.Ref icon = new Resource.Icon.Ref ();
        public Guid model = Guid.Empty;
        public Guid effect = Guid.Empty;
		public List<Affinity> affinityList = new List<Affinity> ();

		public bool castOnly = false;

		/// <summary>
		/// Pairs an attribute GUID with an integer value. save writes the GUID's bytes and then the
		/// int, and load reads them back in that same order.
		/// </summary>
		public class Affinity : IChunk
		{
			public Guid attribute = Guid.Empty;
			public int value = 0;

			public void save( System.IO.BinaryWriter writer )
			{
				writer.Write( attribute.ToByteArray () );
				writer.Write( value );
			}

			public void load( System.IO.BinaryReader reader )
			{
				attribute = Util.readGuid(reader);
				value = reader.ReadInt32 ();
			}
		}

		/// <summary>
		/// The third GUID in predefinedAttributes (i = 2) returns 3, and the first GUID in
		/// predefinedConditions returns 7. Guid.Empty, unknown GUIDs, and conditions past the sixth
		/// all return 0, so the codes never go above 12.
		/// </summary>
		internal static int getAttributeIndex( Guid guid )
		{
			if (guid != Guid.Empty)
			{
				for (int i = 0; i < Attribute.predefinedAttributes.Length; ++i)
				{
					if (guid == Attribute.predefinedAttributes [i])
					{
						if (i < 6)
						{
							return i + 1;
						}
						return 0;
					}
				}

				for (int i = 0; i < Condition.predefinedConditions.Length; ++i)
				{
					if (guid == Condition.predefinedConditions [i])
					{
						if (i < 6)
						{
							return i + 7;
						}
						return 0;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// This is the inverse of getAttributeIndex. For example, 8 gives predefinedConditions[1].
		/// A value of zero or less, or 13 and above, gives Guid.Empty.
		/// </summary>
		internal static Guid getAttributeGuid( int value )
		{
			Guid guid = Guid.Empty;

			if (value > 0)
			{
				if (value < 7)
				{
					guid = Attribute.predefinedAttributes [value-1];
				}
				else
					if (value < 13)
				{
					guid = Condition.predefinedConditions [value-7];
				}
			}
			return guid;
		}

		[YamlIgnore]
		public string Description { get => description; set => description = value; }

		[YamlIgnore]
		public Icon.Ref Icon { get => icon; set => icon = value; }

		[YamlIgnore]
		public Guid Effect { get => effect; set => effect = value; }

		[YamlIgnore]
		public Guid Model { get => model; set => model = value; }

		[YamlIgnore]
		public bool CastOnly { get => castOnly; set => castOnly = value; }

		public override void save (BinaryWriter writer)
		{
			base.save (writer);

			// The fields after the base data are written in the exact order that load reads them.
			writer.Write (description);
            writer.Write(scriptOnTrigger.ToByteArray());
            icon.save(writer);
			writer.Write (model.ToByteArray ());
			writer.Write (effect.ToByteArray ());
			// The count prefix tells load how many Affinity records follow.
			int cnt = affinityList.Count;
			writer.Write (cnt);
			foreach (var e in affinityList)
			{
				e.save (writer);
			}
			// castOnly is written last because load reads it only while data remains.
			writer.Write (castOnly);
		}

		public override void load (BinaryReader reader)
		{
			base.load (reader);

			description = reader.ReadString();
            scriptOnTrigger = Util.readGuid(reader);
            icon = new Icon.Ref(reader);
            model = Util.readGuid(reader);
			effect = Util.readGuid (reader);
			int cnt = reader.ReadInt32 ();
			for (int i = 0; i < cnt; ++i)
			{
				// Each record is appended to the existing affinityList; the list is not cleared
				// first.
				Affinity affinity = new Affinity ();
				affinity.load (reader);
				affinityList.Add (affinity);
			}

            // RomVersionが25未満は、古いIconReplaceDicを使用する
            if (Catalog.sRomVersion < 25)
            {
                if (Resource.Icon.SystemIconReplaceDic.ContainsKey(icon.guId))
                {
                    icon.guId = Resource.Icon.SystemIconReplaceDic[icon.guId];
                }
            }

			// When the stream has already ended here, castOnly keeps its current value, which is
			// false by default.
			if (!Util.isEndOfStream (reader))
			{
				castOnly = reader.ReadBoolean ();
			}
		}

		/// <summary>
		/// Each reference whose GUID is a key in the map is replaced by the guId of the mapped
		/// item. GUIDs that are not in the map stay as they are. This includes each affinity's
		/// target attribute.
		/// </summary>
		public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
		{
			base.ChangeId(inChangeIdDic);

			//--スクリプト
			if (inChangeIdDic.ContainsKey(scriptOnTrigger))
			{
				scriptOnTrigger = inChangeIdDic[scriptOnTrigger].guId;
			}
			//--アイコン
			if (inChangeIdDic.ContainsKey(icon.guId))
			{
				icon.guId = inChangeIdDic[icon.guId].guId;
			}
			//--モデル
			if (inChangeIdDic.ContainsKey(model))
			{
				model = inChangeIdDic[model].guId;
			}
			//--エフェクト
			if (inChangeIdDic.ContainsKey(effect))
			{
				effect = inChangeIdDic[effect].guId;
			}
			//--カテゴリ
			foreach (var attribute in affinityList)
			{
				if (inChangeIdDic.ContainsKey(attribute.attribute))
				{
					attribute.attribute = inChangeIdDic[attribute.attribute].guId;
				}
			}
		}

	}
}
