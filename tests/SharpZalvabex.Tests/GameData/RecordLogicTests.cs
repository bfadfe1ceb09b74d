/*
 * Checks how game records behave, mostly by copying each record with Dup and comparing the copy
 * with the source. The records covered are cameras and their key frames, third-person settings,
 * enemy parties, battle AI conditions, cast AI sheets and status growth, effect parameters,
 * enhanced items and skill messages. Older saved layouts are rebuilt by hand with Stream and
 * BinaryWriter, then loaded, to show how each record migrates them. Tests that call NewCatalog
 * build on the shared catalog, so they depend on the ordering rule noted on the class.
 */
using System;
using System.IO;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Microsoft.Xna.Framework;
using Xunit;
using static SharpZalvabex.Tests.GameData.Roms;
using Cond = Mellero.Common.Rom.Event.Condition;

namespace SharpZalvabex.Tests.GameData
{
    // Catalog.sInstance is shared: tests that set it must not run at once.
    public class RecordLogicTests
    {
        /// <summary>
        /// Copies a chunk through RomItem.duplicate and casts it back to T. The tests treat the
        /// result as the record after it has been written and read again.
        /// </summary>
        static T Dup<T>(T chunk) where T : IChunk => (T)RomItem.duplicate(chunk);

        /// <summary>
        /// Keeps only pitch and yaw, rounded to two decimals, so that float noise from the
        /// quaternion round trip still compares equal to whole degrees such as -40. Roll is
        /// dropped.
        /// </summary>
        static float[] Angles(Camera.KeyFrame key)
        {
            Vector3 ang;
            Camera.convQuaternionToAngle(key.quat, out ang);
            return new[] { (float)Math.Round(ang.X, 2), (float)Math.Round(ang.Y, 2) };
        }

        [Fact]
        public void DefaultCameraMatchesTheThirdPersonPresetAndIsClonedOnceForAMap()
        {
            var catalog = NewCatalog();
            // The default camera must hold exactly one key, and that key must match the
            // CreateThirdPerson preset: angles -40 and 0, a position within 1e-4, and the same
            // others and offset.
            var cam = Camera.createDefaultCamera(catalog);
            var key = Assert.Single(cam.keyFrameList);
            var preset = Camera.KeyFrame.CreateThirdPerson();
            Assert.Equal(new[] { -40f, 0f }, Angles(key));
            Assert.True((key.position - preset.position).Length() < 1e-4f);
            Assert.Equal(new object[] { preset.others, preset.offset }, new object[] { key.others, key.offset });

            var map = Add(new Map { mapCamera = cam.guId });
            // Called twice on purpose: the Single assertion below shows that a second call does
            // not add another clone for the same map.
            Camera.createMapDefaultCamera(map, catalog);
            Camera.createMapDefaultCamera(map, catalog);

            var mapCam = Assert.Single(Camera.getMapDefaultCameras(catalog));
            // The clone records the map as its parent and the default camera as its clone source.
            // The map's mapCamera is moved from the default camera to the clone.
            Assert.Equal(new[] { map.guId, cam.guId, mapCam.guId }, new[] { mapCam.parentMapId, mapCam.cloneSource, map.mapCamera });
            Assert.Equal(Camera.NAME_MAP, mapCam.name);
            Assert.Equal(key.position, Assert.Single(mapCam.keyFrameList).position);
        }

        [Fact]
        public void OldCameraKeysHoldTheSettingsAnglesWhateverTheSpinAndTheMiddleKeyIsSlerpedHalfway()
        {
            // Spin values 0 and 2 must both leave the first key at the start yaw of 90 and the
            // last key at the end yaw of 30.
            foreach (var spin in new[] { 0, 2 })
            {
                var st = new ThirdPersonCameraSettings { angle = new Vector3(-40, 90, 0), distance = 10, offset = Vector3.Zero };
                var ed = new ThirdPersonCameraSettings { angle = new Vector3(-40, 30, 0), distance = 10, offset = Vector3.Zero };
                var cam = new Camera();
                cam.convertOldCameraToNewCamera(1f, 0, 0, Guid.Empty, Guid.Empty, Vector3.Zero, st, ed, 2, spin);

                Assert.Equal(new[] { -40f, 90f }, Angles(cam.keyFrameList[0]));
                Assert.Equal(new[] { -40f, 30f }, Angles(cam.keyFrameList[2]));
            }

            var from = new ThirdPersonCameraSettings { angle = new Vector3(0, 0, 0), distance = 10f, offset = new Vector3(1, 2, 3) };
            var to = new ThirdPersonCameraSettings { angle = new Vector3(0, 90, 0), distance = 10f, offset = new Vector3(1, 2, 3) };
            var slerped = new Camera();
            // With the same trailing count of 2 as above, the conversion yields three keys, and
            // key 1 lies between the start and end settings.
            slerped.convertOldCameraToNewCamera(1f, default(Camera.TargetType), default(Camera.TargetType), Guid.Empty, Guid.Empty, Vector3.Zero, from, to, 2);
            Assert.Equal(3, slerped.keyFrameList.Count);
            var p = slerped.keyFrameList[1].position;
            // Halfway between yaw 0 and yaw 90 is 45 degrees, so a distance of 10 splits into
            // equal X and Z parts of about 7.07. Each part is added to the offset (1, 2, 3),
            // giving roughly (8.07, 2, 10.07).
            float h = 10f * (float)Math.Sqrt(0.5);
            Assert.Equal(new[] { 1f + h, 2f, 3f + h }, new[] { p.X, p.Y, p.Z }, new Near());
        }

        [Fact]
        public void KeyFramesKeepDistinctRisingFramesAndTheirEasing()
        {
            var cam = new Camera();
            // Frames are added as 5, 0, 0. The repeated 0 is pushed to 1 and the list is kept
            // rising, so it reads 0, 1, 5.
            foreach (var frame in new[] { 5f, 0f, 0f })
                cam.createKeyFrame(frame, new Quaternion(0, 0, 0, 1), Vector3.Zero, Vector3.Zero, 0, Guid.Empty, Vector3.Zero);
            Assert.Equal(new[] { 0f, 1f, 5f }, cam.keyFrameList.Select(k => k.frame));

            // setTiming refuses to move a key onto a frame another key already holds: key 1 onto
            // 5, and key 2 onto 0.
            Assert.False(cam.setTiming(1, 5));
            Assert.False(cam.setTiming(2, 0));
            // Key 0 moved from 0 to 9 is accepted, and the list is re-sorted to 1, 5, 9.
            Assert.True(cam.setTiming(0, 9));
            Assert.Equal(new[] { 1f, 5f, 9f }, cam.keyFrameList.Select(k => k.frame));
            cam.removeKeyFrame(0);
            // After key 0 is removed, the remaining keys are renumbered from 0.
            Assert.Equal(new[] { 0, 1 }, cam.keyFrameList.Select(k => k.index));
            // An edited key is stored and the list kept in order.
            cam.setKeyFrame(0, new Camera.KeyFrame { frame = 12, position = Vector3.One });
            // Key 0 (frame 5) is replaced by frame 12. The list re-sorts to 9 then 12, and the
            // indexes are reassigned to match the new order.
            Assert.Equal(new[] { (9f, 0, 0f), (12f, 1, 1f) }, cam.keyFrameList.Select(k => (k.frame, k.index, k.position.X)));

            // A linear key with the old ease-out bit still eases out; the camera keeps both forms.
            var key = cam.keyFrameList[0];
            key.easeType = Mellero.Common.Resource.NSprite.InterpolateType.LINEAR;
            key.flags = Camera.KeyFrame.Flag.FLAG_INTERPOLATE | Camera.KeyFrame.Flag.FLAG_EASE_OUT;
            // The FLAG_EASE_OUT bit wins over a LINEAR easeType when the interpolation is read.
            Assert.Equal(Mellero.Common.Resource.NSprite.InterpolateType.EASE_OUT, key.GetInterpolateType());
            key.Easing = 4;
            // Setting Easing to 4 is stored as INTERPOLATE, EASE_IN and EASE_STRONG flags,
            // replacing the ease-out bit.
            Assert.Equal(Camera.KeyFrame.Flag.FLAG_INTERPOLATE | Camera.KeyFrame.Flag.FLAG_EASE_IN | Camera.KeyFrame.Flag.FLAG_EASE_STRONG, key.flags);
            cam.InterpolateType = 9;
            var back = Dup(cam);
            // After the copy, the camera-level InterpolateType of 9 reads back as ELASTIC, and the
            // key's Easing of 4 survives.
            Assert.Equal(new object[] { Mellero.Common.Resource.NSprite.InterpolateType.ELASTIC, 9, 4 }, new object[] { back.GetInterpolateType(), back.InterpolateType, back.keyFrameList[0].Easing });
        }

        [Fact]
        public void ThirdPersonSettingsLoadBackAndAnOlderStreamDerivesItsNearClip()
        {
            var settings = new ThirdPersonCameraSettings { angle = new Vector3(-30, 45, 5), distance = 14, fov = 20, offset = new Vector3(1, 2, 3), eyeHeight = 1.5f, nearClip = 0.5f };
            // All six fields must come back unchanged: angle, distance, fov, offset, eyeHeight and
            // nearClip.
            var back = Dup(settings);
            Assert.Equal(new object[] { settings.angle, 14f, 20f, settings.offset, 1.5f, 0.5f },
                new object[] { back.angle, back.distance, back.fov, back.offset, back.eyeHeight, back.nearClip });

            var old = new ThirdPersonCameraSettings();
            // The older stream holds only eight floats: the angle (-30, 45, 5), distance 14, fov
            // 20, then 1, 3, 2. Those last three load as offset (1, 2, 3), so this layout stores Z
            // before Y. eyeHeight and nearClip then take the values asserted below.
            old.load(Stream(w => { foreach (var f in new[] { -30f, 45f, 5f, 14f, 20f, 1f, 3f, 2f }) w.Write(f); }));
            Assert.Equal(new object[] { settings.offset, 0.6f, 8f }, new object[] { old.offset, old.eyeHeight, old.nearClip });
        }

        [Fact]
        public void EnemyPartyLoadsBackAndOverridesTheMapBackdropOnlyWhenAsked()
        {
            NewCatalog();
            var party = new EnemyParty { UseMapBattleBg = false, CameraSet = "wide", battleEventRootFolder = new Folder() };
            party.editParam.EnemyLayouts = new[] { new Vector3(1, 0, 2) };
            party.editParam.EnemyCasts.Add(Guid.NewGuid());
            party.editParam.EnemyLevels = new[] { 5 };
            party.editParam.BattleBg = new BattleBgSettings { bgGuid = Guid.NewGuid(), centerX = 3, centerZ = -4 };
            party.battleEvents.Add(Guid.NewGuid());
            var back = Dup(party);
            // A party with its layouts, casts, levels, backdrop and one battle event must compare
            // equal to its copy.
            Assert.True(RomItem.equalChunk(party, back));
            // Loaded again into the same party, its events are not doubled.
            back.copyFrom(party);
            Assert.True(RomItem.equalChunk(party, back));

            var map = new Map.BattleSetting { battleBg = Guid.NewGuid(), battleBgCenterX = 1, battleBgCenterZ = 1 };
            // With UseMapBattleBg false, the returned setting takes the party's backdrop id and
            // centre (3, -4). The map setting passed in keeps its own centre of 1.
            var fight = back.DoOverride(map);
            Assert.Equal(new object[] { party.editParam.BattleBgId, 3, -4 }, new object[] { fight.battleBg, fight.battleBgCenterX, fight.battleBgCenterZ });
            Assert.Equal(1, map.battleBgCenterX);
            back.UseMapBattleBg = true;
            // Once UseMapBattleBg is true, the map's own backdrop is kept.
            Assert.Equal(map.battleBg, back.DoOverride(map).battleBg);
        }

        [Fact]
        public void AiConditionsKeepTheirNewFormAndOlderStreamsAreMigrated()
        {
            // The cond field carries the HP target, cast across from ActionConditionTarget. index
            // and option hold the HP range 10 to 40, matching the legacy entry built below.
            var hp = new Cond { type = Cond.Type.COND_TYPE_BATTLEAI_HP, index = 10, option = 40, cond = (Script.Command.ConditionType)ActionConditionTarget.ENEMY_MAX };
            var notPoisoned = new Cond { type = Cond.Type.COND_TYPE_BATTLEAI_STATE, refGuid = Guid.NewGuid(), option = 1 };
            var action = new ActionInfo { counter = true, conditionList = { hp, notPoisoned } };
            // Serialises an action with save into a byte array, so the legacy block can be read at
            // a fixed offset.
            Func<ActionInfo, byte[]> bytes = a => { var s = new MemoryStream(); a.save(new BinaryWriter(s)); return s.ToArray(); };
            // Older readers see the legacy block after turn, HP range, type, id and option: empty
            // when a condition has no old form, else complete with the counter.
            Assert.Equal(0, BitConverter.ToInt32(bytes(action), 36));
            var back = Dup(action);
            Assert.Equal(new[] { hp.type, notPoisoned.type }.ToList(), back.conditionList.Select(c => c.type));
            // The legacy view lists HP followed by COUNTER, which comes from the counter flag
            // rather than from a condition.
            Assert.Equal(new[] { ActionConditionType.HP, ActionConditionType.COUNTER }.ToList(), back.conditions.Select(c => c.type));
            action.conditionList.Remove(notPoisoned);
            // With only the HP condition left, the legacy block is complete: the HP entry plus the
            // counter, so 2.
            Assert.Equal(2, BitConverter.ToInt32(bytes(action), 36));

            var legacy = new[]
            {
                new ActionInfo.ActionCondition { type = ActionConditionType.HP, min = 10, max = 40, conditionTarget = ActionConditionTarget.ENEMY_MAX },
                new ActionInfo.ActionCondition { type = ActionConditionType.COUNTER },
            };
            var old = new ActionInfo();
            old.load(Stream(w =>
            {
                // Writes turn 1, HP range 0 to 100 and the GUARD type, then the id, option 50, the
                // legacy count, each legacy chunk and a trailing bool.
                foreach (var i in new[] { 1, 0, 100, (int)ActionType.GUARD }) w.Write(i);
                w.Write(Guid.Empty.ToByteArray());
                w.Write(50);
                w.Write(legacy.Length);
                foreach (var c in legacy) RomItem.writeChunk(w, c);
                w.Write(false);
            }));
            Assert.True(old.counter);
            // The legacy COUNTER entry sets counter, and the legacy HP entry becomes a single new
            // condition equal to hp.
            Assert.True(RomItem.equalChunk(hp, Assert.Single(old.conditionList)));

            // The oldest stream ends after the option; its HP range becomes a condition.
            var oldest = new ActionInfo();
            // Writes turn 1, HP range 20 to 60 and type 0, then the id and option, with no legacy
            // block. The 20 to 60 range is the part that becomes the condition.
            oldest.load(Stream(w => { foreach (var i in new[] { 1, 20, 60, 0 }) w.Write(i); w.Write(Guid.Empty.ToByteArray()); w.Write(50); }));
            var range = Assert.Single(oldest.conditionList);
            Assert.Equal(new object[] { Cond.Type.COND_TYPE_BATTLEAI_HP, 20, 60 }, new object[] { range.type, range.index, range.option });
        }

        [Fact]
        public void AiConditionDigestNamesEachConditionThenTheCounter()
        {
            NewCatalog();
            var poison = Add(new Condition { name = "Poison" });
            var names = new[] { "Always", "HP", "MP", "Level", "Turn", "State", "Switch", "Variable", "Counter" };
            // names is indexed by condition kind, and the three functions supply the text for
            // targets and other parts of each entry.
            Func<ActionInfo, string> digest = a => a.CreateConditionDigest(names, t => t.ToString(), t => "lv", t => t.ToString());
            var action = new ActionInfo { counter = true };
            action.conditionList.Add(new Cond { type = Cond.Type.COND_TYPE_BATTLEAI_HP, index = 0, option = 50, cond = (Script.Command.ConditionType)ActionConditionTarget.ENEMY_MAX });
            action.conditionList.Add(new Cond { type = Cond.Type.COND_TYPE_BATTLEAI_STATE, refGuid = poison.guId, option = 1 });
            action.conditionList.Add(new Cond { type = Cond.Type.COND_TYPE_SWITCH, name = "door" });

            // HP shows its target in brackets and its range as a percentage. The state condition
            // has no target set and shows SELF. Entries are joined with " / " and the counter
            // comes last.
            Assert.Equal("(ENEMY_MAX)HP 0～50% / (SELF)State Poisonでない / Switch door / Counter", digest(action));
            // With no conditions and no counter, the digest is the first name alone.
            Assert.Equal("Always", digest(new ActionInfo()));
        }

        [Fact]
        public void CastActionsWithoutSheetsBecomeItsFirstAiSheet()
        {
            NewCatalog();
            var cast = new Cast();
            cast.battleActions.Add(new ActionInfo { turn = 3 });
            var back = Dup(cast);
            var sheet = Assert.Single(back.aiSheets);
            // Battle actions with no sheets are wrapped in one sheet on load, and that sheet
            // shares the same list instance as battleActions. MaxTurn 3 follows from the action's
            // turn.
            Assert.Same(sheet.actions, back.battleActions);
            Assert.Equal(3, sheet.MaxTurn);

            cast.EnsureAISheets();
            cast.aiSheets.Add(new AISheet { name = "rage" });
            back = Dup(cast);
            // The first sheet keeps an empty name. The added sheet survives, the first sheet still
            // shares battleActions, and the one action is not duplicated.
            Assert.Equal(new[] { "", "rage" }, back.aiSheets.Select(s => s.name));
            Assert.Same(back.aiSheets[0].actions, back.battleActions);
            Assert.Single(back.battleActions);
        }

        [Fact]
        public void CastStatusAndConditionsFollowItsGrowthAndLevel()
        {
            var catalog = NewCatalog();
            var gs = catalog.getGameSettings();
            var cast = new Cast();
            // Max HP starts at 50 and grows 10 per level. Dexterity also grows 10 per level.
            cast.hpParam.start = 50; cast.hpParam.growth = 10; cast.hpParam.growthRate = 1;
            cast.dexterityParam.growth = 10; cast.dexterityParam.growthRate = 1;
            cast.InitializeStatusParam(gs);
            var status = new StatusValue(true);
            Func<int, int[]> at = level =>
            {
                status.InitializeStatus(gs, cast.StatusParam, level);
                return new[] { status.GetStatus(gs, "mhp"), status.GetStatus(gs, "dex") };
            };
            // Dexterity (95 at level 1) is capped at its limit, 100; levels clamp to the table.
            Assert.Equal(new[] { 70, 100 }, at(3));
            // Level 0 gives the level-1 values.
            Assert.Equal(new[] { 50, 95 }, at(0));
            // Level 500 is clamped to 99, so max HP is 50 + 10 × 98 = 1030.
            Assert.Equal(new[] { 50 + 10 * 98, 100 }, at(500));
            // An unknown stat is 0.
            Assert.Equal(0, cast.StatusParam.GetParam(catalog, "no such stat", 3));

            var poison = Add(new Condition());
            var sleep = Add(new Condition());
            cast.AvailableConditionList.Add(new AvailableConditionInfo { condition = poison.guId, level = 1 });
            cast.AvailableConditionList.Add(new AvailableConditionInfo { condition = sleep.guId, level = 3 });
            cast.AvailableConditionList.Add(new AvailableConditionInfo { condition = sleep.guId, level = 2, Enabled = false });
            // With true, every enabled entry up to level 3 is listed, and sleep appears once
            // because its level-2 entry is disabled. With false, only the entry learnt at level 3
            // itself is listed.
            Assert.Equal(new[] { poison, sleep }, cast.GetAvailableConditionList(catalog, 3, true));
            Assert.Equal(new[] { sleep }, cast.GetAvailableConditionList(catalog, 3, false));
        }

        [Fact]
        public void StatusInfoLoadFillsAMissingConsumptionKey()
        {
            var hp = new StatusParamInfo(Guid.NewGuid(), "Max HP", "mhp", 0, true, Guid.Empty, Guid.Empty, "HP", "", 0);
            var back = Dup(hp);
            // After loading, ConsumptionKey is "hp", the consumption id is unchanged, and
            // GetMin(true) is 1.
            Assert.Equal(new object[] { "hp", hp.ConsumptionId, 1 }, new object[] { back.ConsumptionKey, back.ConsumptionId, back.GetMin(true) });
        }

        [Fact]
        public void AttachTermsOtherThanTheDefaultSurviveSaveAndLoad()
        {
            // Both non-default change types are tried, for the tag-based and the id-based attach
            // parameter.
            foreach (var terms in new[] { Condition.AttachConditionTermsType.AddCondition, Condition.AttachConditionTermsType.Step })
            {
                Assert.Equal(terms, Dup(new UseTagAttachConditionEffectParam { TargetTags = "#poison", ChangeType = terms }).ChangeType);
                Assert.Equal(terms, Dup(new AttachConditionEffectParam(Guid.NewGuid()) { ChangeType = terms }).ChangeType);
            }
        }

        [Fact]
        public void EffectSlotsKeepTheirTypesAndEquipSlotsComeFromTheirIds()
        {
            var status = Guid.NewGuid();
            var slip = Dup(new SlipDamageEffectParam(SlipDamageEffectParam.SituationType.Map, status));
            // A new slip-damage parameter defaults to cycle 1, amount 10 and enabled.
            Assert.Equal(new object[] { SlipDamageEffectParam.SituationType.Map, status, 1, 10, true },
                new object[] { slip.Situation, slip.StatusId, slip.SlipDamageCycle, slip.SlipDamageParam, slip.Enabled });
            // Only the id slot follows a remap.
            var renamed = new Condition();
            // The remap maps the old status id to the renamed condition. Only StatusId changes;
            // the amount of 10 stays.
            slip.ChangeId(new System.Collections.Generic.Dictionary<Guid, RomItem> { { status, renamed } });
            Assert.Equal(new object[] { renamed.guId, 10 }, new object[] { slip.StatusId, slip.SlipDamageParam });

            // The slot is saved as its id; an older record without the slot number takes it from the id.
            var body = Dup(new EquipTypeEffectParam { EquipPos = NItem.EquipPos.ARMOR });
            // Only the slot is set, yet the copy also carries EquipBodyID for ARMOR, showing that
            // the slot is written as its id.
            Assert.Equal(new object[] { NItem.EquipPos.ARMOR, NItem.EquipBodyID }, new object[] { body.EquipPos, body.EquipTypeId });
            var head = new EquipTypeEffectParam();
            // The older record holds the type id, the head id and a bool, with no slot number.
            // EquipPos is recovered as HEAD from the id.
            head.load(Stream(w => { w.Write(NItem.EquipTypeID.ToByteArray()); w.Write(NItem.EquipHeadID.ToByteArray()); w.Write(true); }));
            Assert.Equal(NItem.EquipPos.HEAD, head.EquipPos);

            // Loaded, an effect takes the class its kind and id name; one whose id names none is dropped.
            var state = new Condition();
            state.EffectParamSettings.EffectParamList.AddRange(new EffectParamBase[] { new CriticalEffectParam { Id = Guid.NewGuid() }, BattleImpactEffectParamBase.CreateEffectParam(BattleImpactEffectParamBase.CriticalHitId) });
            // The CriticalEffectParam with a random id is dropped. The one made from CriticalHitId
            // loads as BattleImpactIntTagsParamEffectParam.
            Assert.IsType<BattleImpactIntTagsParamEffectParam>(Assert.Single(Dup(state).EffectParamSettings.EffectParamList));
        }

        [Fact]
        public void EnhancedItemCopyDropsDisabledEffectsAndClampsItsValues()
        {
            var catalog = NewCatalog();
            var sword = Add(new NItem { name = "Sword" });
            // Disables the first of the sword's default effects, so that the copy can show it
            // being dropped.
            sword.EffectParamSettings.EffectParamList[0].Enabled = false;

            var copy = sword.CreateEnhancedItem();
            copy.useEnhance = true;
            copy.ChangeName("Great ", "+1", true);
            Assert.Equal("Great Sword+1", copy.name);
            Assert.NotEqual(sword.guId, copy.guId);
            // The copy gets a new id and holds one effect fewer than the sword.
            Assert.Equal(sword.EffectParamSettings.EffectParamList.Count - 1, copy.EffectParamSettings.EffectParamList.Count);

            copy.AdvancedEnhance((int)NItem.BasicParamType.WeaponCritical, 500, false, (int)EnhancedSameParamOperation.overwrite);
            copy.AdvancedEnhance((int)NItem.BasicParamType.Level, -5, false, (int)EnhancedSameParamOperation.add);
            // An overwrite of 500 on critical is clamped to 100. Adding -5 to the level is clamped
            // to NItem.MIN_LEVEL.
            Assert.Equal(new[] { 100, NItem.MIN_LEVEL }, new[] { copy.Critical, copy.level });

            // Recovery in percent of HP is a consumption effect on the HP value.
            copy.Enhance((int)EnhancedCategoryType.expendable, (int)EnhancedExpendableParamType.hitpointPercent, true, 30);
            // hitpointPercent sits at position 1 of the expendable list and now holds 30.
            Assert.Equal(new[] { 0, 30, 0, 0 }, copy.GetCanEnhancedExpendableParamList());
            var hp = catalog.getGameSettings().GetCastStatusParamInfo("mhp");
            // The 30 is stored as a percent change on the consumption id of the "mhp" status.
            Assert.Equal(30, copy.EffectParamSettings.GetConsumptionStatusChangeEffectParam(hp.ConsumptionId, Util.StatusChangeType.Percent).ChangeParam);
        }

        [Fact]
        public void SkillMessagesLiveOnTheEnemySideAndItsCostIsFoundByNumber()
        {
            var catalog = NewCatalog();
            var skill = new NSkill();
            // Turns off the old effect parameters, so that messages are kept as MessageParam
            // entries in the enemy effect.
            skill.EnemyEffect.EffectParamSettings.UseOldEffectParam = false;
            skill.MessageUseDamageSkill = "Fire!";
            Assert.Equal("Fire!", skill.GetMessage(MessageParam.UseDamageSkillId));
            skill.MessageUseDamageSkill = "";
            // Setting the message to an empty string removes its MessageParam entry instead of
            // storing an empty one.
            Assert.Empty(skill.EnemyEffect.EffectParamSettings.EffectParamList.OfType<MessageParam>());

            var mp = catalog.getGameSettings().GetCastStatusParamInfo("mmp");
            skill.consumptionSPDic[mp.ConsumptionId] = 6;
            // The cost is looked up by the status's ConsumptionIndex. Index 5 has no cost and
            // gives an empty string.
            Assert.Equal(new[] { "6", "" }, new[] { skill.GetConsumptionSPText(mp.ConsumptionIndex), skill.GetConsumptionSPText(5) });
        }
    }
}
