/*
 * Builds a throwaway project whose plugins folder holds one compiled assembly, one text file named
 * like a plugin and one not, then runs the project start through StartTests.Start and reads back
 * what it found and printed. The compiled assembly has two PluginDef subclasses of different types
 * and one plain class, so the expected count is 2. The test checks the tool entries, one menu
 * entry for the DLL, the summary grouped by type, exactly one load error, and that the start has
 * already taken the errors.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mellero.Common;
using Mellero.Common.Plugin;
using Mellero.Common.Rom;
using Microsoft.CSharp;
using SharpZalvabexAudio;
using Xunit;

namespace SharpZalvabex.Tests.GameData
{
    public class PluginTests
    {
        [Fact]
        public void StartFindsTheProjectsPluginsGroupedByTypeAndListsANonPluginDllOnce()
        {
            // A fresh GUID in "N" form (32 hex digits, no hyphens) keeps each run's folder apart
            // from earlier ones.
            string dir = Path.Combine(Path.GetTempPath(), "plugintests-" + Guid.NewGuid().ToString("N"));
            string plugins = Path.Combine(dir, "plugins");
            // CreateDirectory makes plugins and plugins/tools in one call; putting the DLL one
            // level down means the start is expected to search subfolders.
            Directory.CreateDirectory(Path.Combine(plugins, "tools"));
            string dll = Path.Combine(plugins, "tools", "sample_plugin.dll");
            // The assembly references the one that defines PluginDef plus WinForms and Drawing;
            // Mini does not override GetName, which is why its name prints as "" below.
            var built = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters(new[] { typeof(PluginDef).Assembly.Location, "System.Windows.Forms.dll", "System.Drawing.dll" }, dll), @"
                public class Tool : Mellero.Common.Plugin.PluginDef { public override PluginType GetPluginType() { return PluginType.TOOL; } public override string GetName() { return ""Tool""; } }
                public class Mini : Mellero.Common.Plugin.PluginDef { public override PluginType GetPluginType() { return PluginType.MINITOOL; } }
                public class NoPlugin { }");
            // The build must succeed, or the DLL would not exist and every later assertion would
            // fail for an unrelated reason.
            Assert.Empty(built.Errors);
            string broken = Path.Combine(plugins, "broken_plugin.dll");
            // "plugin" in the name makes this file a candidate, and its text content makes the
            // load fail.
            File.WriteAllText(broken, "not an assembly");
            // Without "plugin" in its name a DLL is not looked at.
            File.WriteAllText(Path.Combine(plugins, "other.dll"), "not an assembly");

            string output;
            var manager = StartTests.Start(dir, new List<Sound>(), out output);

            // A folder without a catalog file starts with an empty catalog and its GameSettings.
            Assert.IsType<GameSettings>(Assert.Single(Catalog.sInstance.getFullList()));
            // Only the TOOL plugin is listed; MINITOOL is excluded from tool entries.
            Assert.Equal(new[] { "Tool" }, manager.GetToolEntries().Select(x => x.GetName()));
            // Two plugin classes share one DLL yet give a single menu entry.
            Assert.Equal(dll, manager.GetMenuEntries().Single().path);
            Assert.Contains("plugins: 2\n  TOOL: \"Tool\" " + dll + "\n  MINITOOL: \"\" " + dll + "\n", output);
            Assert.Contains("plugin error " + broken + ": ", output);
            // One error line overall: other.dll is never opened and NoPlugin is not counted as an
            // error.
            Assert.Single(Regex.Matches(output, "plugin error ").Cast<Match>());
            // The start took the errors: they are handed out once.
            Assert.Empty(manager.GetErrors());
        }
    }
}
