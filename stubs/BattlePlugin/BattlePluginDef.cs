// Stand-in for the game's battle plugin DLL (outside this project) that PluginManager.cs names,
// which EnginePluginManager.LoadBattlePlugin loads from the executable's folder and whose SetFactory it
// calls, and calls again on RestoreEntry: written from that caller, it only says that it was called.
using System;

namespace Yukar.Battle
{
    public class BattlePluginDef
    {
        public static void SetFactory()
        {
            Console.WriteLine("Yukar.Battle.BattlePluginDef.SetFactory: battle factory set");
        }
    }
}
