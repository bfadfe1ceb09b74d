using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mellero.Common;
using Mellero.Common.Rom;
using Xunit;
using Xunit.Abstractions;

namespace SharpZalvabex.Tests.GameData
{
    public class RecordLogicTests
    {
        readonly ITestOutputHelper o;
        public RecordLogicTests(ITestOutputHelper o) { this.o = o; }
        static Random rnd = new Random(5);
        static object Val(Type t)
        {
            if (t == typeof(int)) return rnd.Next(2, 90);
            if (t == typeof(float)) return (float)rnd.Next(2, 90) + 0.5f;
            if (t == typeof(double)) return (double)rnd.Next(2, 90) + 0.5;
            if (t == typeof(bool)) return true;
            if (t == typeof(string)) return "s" + rnd.Next(100);
            if (t == typeof(Guid)) return Guid.NewGuid();
            if (t == typeof(short)) return (short)rnd.Next(2, 90);
            if (t == typeof(byte)) return (byte)rnd.Next(2, 90);
            if (t == typeof(uint)) return (uint)rnd.Next(2, 90);
            if (t.IsEnum) { var v = Enum.GetValues(t); return v.Length > 1 ? v.GetValue(1) : (v.Length > 0 ? v.GetValue(0) : Activator.CreateInstance(t)); }
            if (t == typeof(Microsoft.Xna.Framework.Vector3)) return new Microsoft.Xna.Framework.Vector3(rnd.Next(9), rnd.Next(9), rnd.Next(9));
            if (t == typeof(Microsoft.Xna.Framework.Vector2)) return new Microsoft.Xna.Framework.Vector2(rnd.Next(9), rnd.Next(9));
            if (t == typeof(Microsoft.Xna.Framework.Quaternion)) return new Microsoft.Xna.Framework.Quaternion(rnd.Next(9), rnd.Next(9), rnd.Next(9), 1);
            if (t == typeof(Microsoft.Xna.Framework.Color)) return new Microsoft.Xna.Framework.Color(rnd.Next(255), rnd.Next(255), rnd.Next(255), 255);
            return null;
        }
        void Fill(object x)
        {
            foreach (var f in x.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var v = Val(f.FieldType);
                if (v != null && !f.IsInitOnly) try { f.SetValue(x, v); } catch { }
            }
            foreach (var p in x.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanWrite || p.GetIndexParameters().Length > 0) continue;
                var v = Val(p.PropertyType);
                if (v != null) try { p.SetValue(x, v); } catch { }
            }
        }
        void Diff(object a, object b, string path, int depth = 0)
        {
            if (depth > 3) return;
            foreach (var f in a.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var va = f.GetValue(a); var vb = f.GetValue(b);
                if (Val(f.FieldType) != null) { if (!Equals(va, vb)) o.WriteLine($"{path}.{f.Name}: {va} -> {vb}"); }
                else if (va != null && vb != null && !(va is System.Collections.IEnumerable) && f.FieldType.IsClass) Diff(va, vb, path + "." + f.Name, depth + 1);
            }
        }
        static byte[] Bytes(IChunk c) { var m = new MemoryStream(); c.save(new BinaryWriter(m)); return m.ToArray(); }
        [Theory]
        [InlineData(typeof(Cast))]
        [InlineData(typeof(NItem))]
        [InlineData(typeof(NSkill))]
        [InlineData(typeof(Camera))]
        [InlineData(typeof(Camera.KeyFrame))]
        [InlineData(typeof(EnemyParty))]
        [InlineData(typeof(ThirdPersonCameraSettings))]
        [InlineData(typeof(Mellero.Common.Rom.Attribute))]
        [InlineData(typeof(StatusParamInfo))]
        [InlineData(typeof(LayoutProperties.LayoutNode))]
        [InlineData(typeof(ActionInfo))]
        [InlineData(typeof(ActionInfo.ActionCondition))]
        [InlineData(typeof(AISheet))]
        [InlineData(typeof(BattleBgSettings))]
        public void Probe(Type t)
        {
            Catalog.sInstance = new Catalog();
            Catalog.sInstance.getGameSettings(true);
            var x = (IChunk)Activator.CreateInstance(t);
            Fill(x);
            IChunk y = null;
            try { y = RomItem.duplicate(x); } catch (Exception e) { o.WriteLine("dup threw " + e); return; }
            Diff(x, y, t.Name);
            var a = Bytes(x); var b = Bytes(y);
            int i = 0; while (i < Math.Min(a.Length, b.Length) && a[i] == b[i]) i++;
            o.WriteLine($"len {a.Length} {b.Length} firstdiff {i}");
            if (i < a.Length) o.WriteLine(BitConverter.ToString(a, Math.Max(0, i - 8), Math.Min(40, a.Length - Math.Max(0, i - 8))));
            if (i < b.Length) o.WriteLine(BitConverter.ToString(b, Math.Max(0, i - 8), Math.Min(40, b.Length - Math.Max(0, i - 8))));
            var z = RomItem.duplicate(y);
            o.WriteLine("second equal " + RomItem.equalChunk(y, z));
        }
    }
}
