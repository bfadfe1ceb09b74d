/*
 * Writes Event, CastJob and StatusValue with their save methods into memory and reads them back,
 * checking every field survives. Two tests feed shorter streams, written by hand or truncated, and
 * expect the fields past the end to keep their defaults or preset values. Each test sets
 * Catalog.sInstance first since the loads receive a catalog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mellero.Common;
using Mellero.Common.GameData;
using Microsoft.Xna.Framework;
using Xunit;
using static SharpZalvabex.Tests.GameData.Roms;

namespace SharpZalvabex.Tests.GameData
{
    public class SaveDataTests
    {
        /// <summary>
        /// save writes into a memory stream that Roms.Stream rewinds before load reads it.
        /// </summary>
        static T RoundTrip<T>(Action<BinaryWriter> save, Func<BinaryReader, T> load) => load(Stream(save));

        [Fact]
        public void EventStateSavedAndLoadedBackIsEqual()
        {
            var catalog = Catalog.sInstance = new Catalog();
            var ev = new Event
            {
                guId = Guid.NewGuid(), graphic = Guid.NewGuid(), motion = "walk", dir = 2,
                pos = new Vector3(1, 2, 3), flyHeight = 0.5f, scale = new Vector3(2, 3, 4), walkableAttribute = 1,
                hitPoint = 9, rotate = new Vector3(10, 20, 30), hide = 5, rotateSpeed = 7, name = "guard",
                Hero = new Hero { level = 4, exp = 120 },
            };
            ev.subGrpEnabled.AddRange(new[] { true, false });
            // Pushing 5 then 6 leaves 6 on top; a Stack enumerates top first, so the expected
            // order is 6, 5.
            var state = new Event.ScriptState { guid = Guid.NewGuid(), isParallel = true, state = 3, cur = 11 };
            state.stack.Push(5);
            state.stack.Push(6);
            ev.scriptStates.Add(state);
            ev.scriptStates.Add(new Event.ScriptState { guid = Guid.NewGuid(), state = 1 });
            ev.scriptStates[1].stack.Push(7);
            ev.scriptStates[1].stack.Push(8);

            var back = RoundTrip(ev.save, r => { var e = new Event(); e.load(catalog, r); return e; });

            // 5u and 7f match the field types, since boxed values of different types are never
            // equal.
            Assert.Equal(new object[] { ev.guId, ev.graphic, "walk", 2, ev.pos, 0.5f, ev.scale, 1, 9, ev.rotate, 5u, 7f, "guard" },
                new object[] { back.guId, back.graphic, back.motion, back.dir, back.pos, back.flyHeight, back.scale, back.walkableAttribute, back.hitPoint, back.rotate, back.hide, back.rotateSpeed, back.name });
            Assert.Equal(ev.subGrpEnabled, back.subGrpEnabled);
            Assert.Equal(4, back.Hero.level);
            Assert.Equal(120, back.Hero.exp);
            Assert.Equal(2, back.scriptStates.Count);
            Assert.Equal(new object[] { state.guid, true, 3, 11 },
                new object[] { back.scriptStates[0].guid, back.scriptStates[0].isParallel, back.scriptStates[0].state, back.scriptStates[0].cur });
            // The restored stack enumerates 6, 5, so its top element is still 6.
            Assert.Equal(new[] { 6, 5 }, back.scriptStates[0].stack);
            Assert.Equal(ev.scriptStates[1].guid, back.scriptStates[1].guid);
            Assert.Equal(new[] { 8, 7 }, back.scriptStates[1].stack);
        }

        [Fact]
        public void OlderShorterEventStreamLoadsWithDefaults()
        {
            var catalog = Catalog.sInstance = new Catalog();
            // The oldest layout: ids, motion, direction, position and the parallel flag only.
            var back = RoundTrip(w =>
            {
                w.Write(Guid.NewGuid().ToByteArray());
                w.Write(Guid.Empty.ToByteArray());
                w.Write("idle");
                w.Write(1);
                w.Write(1f); w.Write(0f); w.Write(2f);
                w.Write(false);
            }, r => { var e = new Event(); e.load(catalog, r); return e; });

            Assert.Equal("idle", back.motion);
            Assert.Equal(new Vector3(1, 0, 2), back.pos);
            // Fields past the stream's end keep their defaults: scale One, rotateSpeed 18, Hero
            // and name null.
            Assert.Equal(Vector3.One, back.scale);
            Assert.Equal(18f, back.rotateSpeed);
            Assert.Null(back.Hero);
            Assert.Null(back.name);
            Assert.False(Assert.Single(back.scriptStates).isParallel);
        }

        [Fact]
        public void CastJobAndStatusValueSavedAndLoadedBackAreEqual()
        {
            var catalog = Catalog.sInstance = new Catalog();
            var job = new CastJob { level = 3, maxHitpoint = 40, maxMagicpoint = 20, hitpoint = 33, magicpoint = 8, power = 7, vitality = 6, magic = 5, speed = 4, exp = 90, recovery = 3, dexterity = 2, poisonDamageReductionPercent = 1 };
            var back = RoundTrip(job.Save, r => { var j = new CastJob(); j.Load(catalog, r); return j; });
            // Save and load bring back no rom for the job.
            Assert.Null(back.rom);
            Assert.Equal(new[] { 3, 40, 20, 33, 8, 7, 6, 5, 4, 90, 3, 2, 1 },
                new[] { back.level, back.maxHitpoint, back.maxMagicpoint, back.hitpoint, back.magicpoint, back.power, back.vitality, back.magic, back.speed, back.exp, back.recovery, back.dexterity, back.poisonDamageReductionPercent });

            var status = new StatusValue();
            status.SetStatus(Guid.NewGuid(), 12);
            status.SetStatus(Guid.NewGuid(), -4);
            // The target is prefilled with an extra entry; equality afterwards shows Load replaces
            // the dictionary's contents rather than adding to them.
            var loaded = RoundTrip(status.Save, r => { var s = new StatusValue(); s.SetStatus(Guid.NewGuid(), 1); s.Load(r); return s; });
            Assert.Equal(status.statusDic, loaded.statusDic);
        }

        [Fact]
        public void OlderCastJobStreamEndingAfterExpKeepsTheLaterStats()
        {
            var catalog = Catalog.sInstance = new Catalog();
            var stream = new MemoryStream();
            // Three 4-byte ints are cut from the end below, removing recovery, dexterity and
            // poison reduction.
            new CastJob { level = 2, exp = 15, recovery = 9 }.Save(new BinaryWriter(stream));
            // Cut the three stats that came later: recovery, dexterity and poison reduction.
            var older = new MemoryStream(stream.ToArray(), 0, (int)stream.Length - 12);

            // recovery is preset to 70; Load reaches the end of the stream before recovery and
            // leaves it alone.
            var back = new CastJob { recovery = 70 };
            back.Load(catalog, new BinaryReader(older));

            Assert.Equal(2, back.level);
            Assert.Equal(15, back.exp);
            Assert.Equal(70, back.recovery);
        }
    }
}
