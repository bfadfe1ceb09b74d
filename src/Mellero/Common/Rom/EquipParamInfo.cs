/*
 * Holds the settings of one equipment category: its type, a multi-weapon adjustment value and
 * target, a joint bone name and an icon reference. save writes these after the base fields, and
 * load reads them back in the same order. When the stream ends before the icon data, load builds
 * the icon from the game settings instead and leaves the adjustment target at its default.
 */
using System;
using System.IO;
using Mellero.Common.GameData;

namespace Mellero.Common.Rom
{
    #pragma warning disable 0612, 0618
    public class EquipParamInfo : RomItem
    {
        public EquipType Type
        {
            get;
            set;
        }

        public float MultiWeaponAdjustValue
        {
            get;
            set;
        }
        = 0.7f;

        public String JointBoneName
        {
            get;
            set;
        } = "";
        public Resource.Icon.Ref Icon
        {
            get;
            set;
        } = new Resource.Icon.Ref();

        public enum EquipType
        {
            None = -1,
            Weapon = 0,
            Shield = 1,
            Arms = 2,
            Head = 3,
            Body = 4,
            Legs = 5,
            Accessory = 6
        }

        public enum AdjustTarget
        {
            WeaponAttack,
            TotalAttack,
            TotalDamage,
            Formula
        }

        public AdjustTarget MultiWeaponAdjustTarget
        {
            get;
            set;
        }

        public EquipParamInfo()
        {
        }


        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            // Type and MultiWeaponAdjustTarget are stored as 32-bit ints.
            writer.Write((int)Type);
            writer.Write(MultiWeaponAdjustValue);
            writer.Write(JointBoneName);
            Icon.save(writer);
            writer.Write((int)MultiWeaponAdjustTarget);
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);

            Type = (EquipType)reader.ReadInt32();
            MultiWeaponAdjustValue = reader.ReadSingle();
            JointBoneName = reader.ReadString();

            // IconRef が新規に保存されるものとして判定
            if (Util.isEndOfStream(reader)) {
                // The icon guid comes from the game settings sprite, and Icon.x is picked by Type:
                // Weapon 4, Shield 3, Head 2, Body 5; Arms, Legs, Accessory and None get 0.
                Icon.guId = Catalog.sInstance.getGameSettings(true).GraphicEquipIconsSprite;
                switch (Type) {
                case EquipType.Weapon: Icon.x = 4; break;
                case EquipType.Shield: Icon.x = 3; break;
                case EquipType.Head: Icon.x = 2; break;
                case EquipType.Body: Icon.x = 5; break;
                default: Icon.x = 0; break;
                }
            } else {
                // Data with an icon also carries the adjustment target, so both are read together.
                Icon = new Resource.Icon.Ref(reader);
                MultiWeaponAdjustTarget = (AdjustTarget)reader.ReadInt32();
            }
        }

    }
    #pragma warning restore 0612, 0618
}
