/*
 * Describes an equipment slot: its kind, how a multi-weapon attack is adjusted (target and
 * factor), a joint bone name and an icon, all stored after the base RomItem data. Load handles two
 * layouts. If the stream ends right after the bone name, the icon is filled in from the game
 * settings' equipment icon sprite, with an x value chosen by slot type. Otherwise the icon and the
 * adjust target are read in the same order save wrote them.
 */
using System.IO;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    public class EquipParamInfo : RomItem
    {
        public enum EquipType
        {
            None = -1,
            Weapon,
            Shield,
            Arms,
            Head,
            Body,
            Legs,
            Accessory,
        }
        public enum AdjustTarget
        {
            WeaponAttack,
            TotalAttack,
            TotalDamage,
            Formula,

        }

        public EquipType Type { get; set; }
        public AdjustTarget MultiWeaponAdjustTarget { get; set; }
        /// <summary>
        /// Defaults to 0.7 when nothing sets it; load always overwrites it from the stream.
        /// </summary>
        public float MultiWeaponAdjustValue { get; set; } = 0.7f;
        public string JointBoneName { get; set; } = "";
        public Resource.Icon.Ref Icon { get; set; } = new Resource.Icon.Ref();

        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writer.Write((int)Type);
            writer.Write(MultiWeaponAdjustValue);
            writer.Write(JointBoneName);
            Icon.save(writer);
            // Written after the icon, so readers of the shorter layout never reach it.
            writer.Write((int)MultiWeaponAdjustTarget);
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);
            this.Type = (EquipType)reader.ReadInt32();
            this.MultiWeaponAdjustValue = reader.ReadSingle();
            this.JointBoneName = reader.ReadString();

            //アイコンの保存されたバージョンか
            if (Util.isEndOfStream(reader))
            {
                // For the shorter layout, only Icon.guId and Icon.x are set here, and
                // MultiWeaponAdjustTarget keeps its current value (WeaponAttack on a fresh
                // instance).
                Icon.guId = Catalog.sInstance.getGameSettings(true).GraphicEquipIconsSprite;
                switch (Type)
                {
                    case EquipType.Weapon:
                        Icon.x = 4;
                        break;
                    case EquipType.Shield:
                        Icon.x = 3;
                        break;
                    case EquipType.Head:
                        Icon.x = 2;
                        break;
                    case EquipType.Body:
                        Icon.x = 5;
                        break;
                    // Arms, Legs, Accessory and None all take 0.
                    default:
                        Icon.x = 0;
                        break;
                }
            }else
            {
                // Replaces the Icon instance instead of updating it, so any earlier reference to
                // the old Ref is not affected.
                Icon = new Resource.Icon.Ref(reader);
                this.MultiWeaponAdjustTarget = (AdjustTarget)reader.ReadInt32();
            }
        }
    }
}
