/*
 * Loads plugin assemblies by reflection and hands out the plugin instances by kind.
 * EnginePluginManager loads one battle DLL from the application folder and calls its static
 * factory setup. It keeps that method so RestoreEntry can call it again. PluginManager scans a
 * plugins folder under the project directory and then under the executable directory, and creates
 * an instance of each PluginDef subclass it finds. It records per-file failures instead of
 * stopping. Its queries filter that one list by plugin type and related type, so they see only
 * what the latest LoadPlugins or Rescan found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;
using SBControl;

namespace Mellero.Common.Plugin
{
    public class EnginePluginManager
    {
        /// <summary>
        /// 戦闘プラグインを読み込む
        /// </summary>
        /// <returns>読み込み結果。成否どちらの場合も表示用文字列が返る。</returns>
        public static String LoadBattlePlugin()
        {
            // The DLL is first looked for directly in the startup folder. Only if it is absent
            // does the name become a path under the lib subfolder, which is not checked here, so a
            // missing file shows up as the load error below.
            string pluginName = "bakinbattle.dll";

            var appDir = Application.StartupPath;

            // 開発用の環境だと直下になっていたり lib 配下になっていたりするので
            if (!File.Exists(appDir + Path.DirectorySeparatorChar + pluginName))
            {
                pluginName = "lib" + Path.DirectorySeparatorChar + pluginName;
            }

            Assembly assem = null;
            try
            {
                assem = Assembly.LoadFrom(Application.StartupPath + Path.DirectorySeparatorChar + pluginName);
            }
            catch (Exception e)
            {
                // Load failures become a message rather than an exception, so the caller can show
                // the returned string either way.
                return "Plugin Load Error : " + e.Message;
            }

            if (assem == null)
            {
                return "Missing Assembly : " + Application.StartupPath + Path.DirectorySeparatorChar + pluginName;
            }

            Type t = assem.GetType("Yukar.Battle.BattlePluginDef");
            if (t == null)
            {
                return "Missing Yukar.Battle.BattlePluginDef : " + Application.StartupPath + Path.DirectorySeparatorChar + pluginName;
            }

            // The public static factory setter is stored before it is invoked, so RestoreEntry can
            // repeat the same call without reloading the assembly.
            cachedEntry = t.GetMethod("SetFactory", BindingFlags.Static | BindingFlags.Public);
            cachedEntry.Invoke(null, null);

            return "Battle Plugin Load Successfully.";
        }

        /// <summary>
        /// 戦闘プレビューからTestPlayへ復帰したとき、PluginDefのエントリポイントを再度設定する
        /// </summary>
        public static void RestoreEntry()
        {
            // Needs an earlier successful LoadBattlePlugin, the only place cachedEntry is
            // assigned.
            cachedEntry.Invoke(null, null);
        }

        static MethodInfo cachedEntry = null;
    }

    public class PluginManager
    {
        /// <summary>
        /// One failed plugin file: the full path being loaded and the exception it raised.
        /// </summary>
        public class ErrorInfo
        {
            public string      path;
            public Exception   exception;
        }

        private List<PluginDef> plugins = new List<PluginDef>();

        public List<ErrorInfo> loadErrors = new List<ErrorInfo>();

        string execDir;
        /// <summary>
        /// Once set to a non-null array, later SetNameFilter calls leave it unchanged; while null,
        /// every candidate file is loaded.
        /// </summary>
        private string[] nameFilter;

        /// <summary>
        /// 読み込むプラグインのファイル名フィルタを設定する。設定済みの場合は変更しない
        /// </summary>
        /// <param name="filter">ファイル名の末尾に一致させる名前の配列</param>
        public void SetNameFilter(string[] filter)
        {
            if (nameFilter == null)
            {
                nameFilter = filter;
            }
        }

        /// <summary>
        /// プラグインを読みこむ
        /// </summary>
        /// <param name="projDir">プロジェクトディレクトリ</param>
        /// <param name="execDir">実行ファイルディレクトリ</param>
        public void LoadPlugins(string projDir, string execDir)
        {
            // Kept so Rescan can repeat this call with the same executable directory.
            this.execDir = execDir;
            
            plugins.Clear();
            loadErrors.Clear();

            // Project plugins load first, so first-match lookups such as GetRelated prefer them.
            // Only the project path gets a separator appended, so execDir must already end with
            // one: "C:\app\" yields "C:\app\plugins", but "C:\app" yields "C:\appplugins".
            LoadPluginsImpl(projDir + Path.DirectorySeparatorChar);
            LoadPluginsImpl(execDir);
        }

        /// <summary>
        /// 検出エラー詳細
        /// </summary>
        /// <returns>LoadPluginsによるエラー一覧</returns>
        public ErrorInfo[] GetErrors()
        {
            // Returns the collected errors and empties the list, so each error is reported once.
            var ret = loadErrors.ToArray();
            loadErrors.Clear();
            return ret;
        }

        /// <summary>
        /// プラグインを読みこむ
        /// </summary>
        /// <param name="searchDir">探索対象ディレクトリ</param>
        private void LoadPluginsImpl(string searchDir)
        {
            string pluginDir = searchDir + "plugins";

            // plugins内のすべてのdllを列挙
            if (!Directory.Exists(pluginDir))
            {
                return;
            }

            // Only DLLs whose file name contains "plugin" are considered, in all subfolders.
            var files = Directory.GetFiles(pluginDir, "*plugin*.dll", SearchOption.AllDirectories);

            if (nameFilter != null)
            {
                // Each filter entry is compared with the end of the full path, so "xplugin.dll"
                // also matches "...\myxplugin.dll".
                files = files.Where(x =>
                {
                    return nameFilter.Any(y =>
                    {
                        return x.EndsWith(y);
                    });
                }).ToArray();
            }

            foreach (string fileName in files)
            {
                try
                {
                    // アセンブリとして読み込む
                    Assembly asm = Assembly.LoadFrom(fileName);

                    if (asm == null)
                    {
                        continue;
                    }

                    var shortFileName = Path.GetFileNameWithoutExtension(fileName);

                    // アセンブリ内から、型を順次読み出しを行う
                    Type[] types = asm.GetTypes();
                    // GetTypes runs before any instance is made, so if it throws, nothing from
                    // this file is added. An exception while creating a later type skips the
                    // file's remaining types but keeps instances already added.
                    foreach (Type type in types)
                    {
                        // あらかじめ用意した、プラグインlib内にある「PluginDef」型のオブジェクトを探し出す。
                        if (type.IsSubclassOf(typeof(PluginDef)))
                        {
                            //PluginDef定義型のサブクラスが見つかったので（PluginDefを継承している型が見つかったので）インスタンス化する
                            var obj = Activator.CreateInstance(type) as PluginDef;

                            //エントリポイントになるクラスが見つかった場合のみ、リストに登録する
                            if (obj != null)
                            {
                                // Assembly and path are attached after construction, so a plugin
                                // constructor cannot see them yet.
                                obj.asm = asm;
                                obj.path = fileName;
                                plugins.Add(obj);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    // dllがプラグインではない場合や、
                    // アセンブリの不具合で例外が発生しているので、エラーの収集に回して可能な限り続行する
                    loadErrors.Add(new ErrorInfo() { path = fileName, exception = e });
                    System.Console.WriteLine("Plugin Load Error : " + e.Message);
                }
            }
        }

        /// <summary>
        /// メインメニューにぶら下がるプラグインを取得する
        /// </summary>
        public IEnumerable<PluginDef> GetMenuEntries()
        {
            // A deferred query over the live list, so enumerating it again after a reload reflects
            // the new plugins.
            return plugins.Where((x) => { return x.GetPluginType() == PluginDef.PluginType.MINITOOL; });
        }

        /// <summary>
        /// ツールウインドウとして展開するプラグインを取得する
        /// </summary>
        public IEnumerable<PluginDef> GetToolEntries()
        {
            return plugins.Where((x) => { return x.GetPluginType() == PluginDef.PluginType.TOOL; });
        }

        /// <summary>
        /// DB編集タブに展開するプラグインを取得する
        /// </summary>
        public IEnumerable<PluginDef> GetTabEntries(Type type)
        {
            // Matches only DB_EXPAND plugins whose related type equals the given type exactly;
            // subclasses do not match.
            return plugins.Where((x) => { return x.GetPluginType() == PluginDef.PluginType.DB_EXPAND && x.GetRelativeType() == type; });
        }

        /// <summary>
        /// DB編集に追加する型を取得する
        /// </summary>
        public IEnumerable<PluginDef> GetExtraTypeEntries()
        {
            return plugins.Where((x) => { return x.GetPluginType() == PluginDef.PluginType.DB_TYPE; });
        }

        /// <summary>
        /// プラグインのロードパスの一覧を取得する
        /// </summary>
        /// <returns>プラグインのロードパス一覧</returns>
        public string GetPathList()
        {
            string ret = "";
            foreach (var p in plugins)
            {
                // One line per plugin: the quoted name, a colon, the load path and a newline. The
                // result is empty when nothing is loaded.
                ret += "\"" + p.GetName() + "\" : " + p.path + "\n";
            }

            return ret;
        }

        /// <summary>
        /// 関係する型指定で関連プラグインを取得する
        /// </summary>
        /// <param name="type">関係する型</param>
        /// <returns>あればプラグイン、無ければnull</returns>
        public PluginDef GetRelated(Type type)
        {
            // Ignores plugin type and returns the first match in load order. A null argument
            // matches plugins whose GetRelativeType returns null.
            return plugins.FirstOrDefault((x) =>
            {
                return x.GetRelativeType() == type;
            });
        }

        /// <summary>
        /// プラグイン情報を更新する
        /// </summary>
        public void Rescan()
        {
            // Needs an earlier LoadPlugins so execDir is set. The project directory is read again
            // from the catalog instance on each call.
            LoadPlugins(Catalog.sInstance.ProjectDir, execDir);
        }

        /// <summary>
        /// エクスポータープラグインを返す
        /// </summary>
        public IEnumerable<PluginDef> GetExporterEntries(Type type)
        {
            return plugins.Where((x) => { return x.GetPluginType() == PluginDef.PluginType.EXPORTER && x.GetRelativeType() == type; });
        }

        /// <summary>
        /// インポータープラグインを返す
        /// </summary>
        public IEnumerable<PluginDef> GetImporterEntries(Type type)
        {
            return plugins.Where((x) => { return x.GetPluginType() == PluginDef.PluginType.IMPORTER && x.GetRelativeType() == type; });
        }

        /// <summary>
        /// 見つかっているすべてのプラグインを返す
        /// </summary>
        public List<PluginDef> GetAllEntries()
        {
            // Returns the internal list itself, so caller changes affect every query, and the next
            // load clears it.
            return plugins;
        }

        /// <summary>
        /// リソースエディタプラグインを取得する
        /// </summary>
        /// <param name="relativeType">関連型</param>
        /// <returns>リソースエディタプラグイン。見つからなければnull</returns>
        public PluginDef GetResourceEditEntry(Type relativeType)
        {
            // Without this guard, a null type would match RES_EDIT plugins that report no related
            // type.
            if (relativeType == null)
            {
                return null;
            }

            return plugins.FirstOrDefault((x) =>
            {
                return x.GetPluginType() == PluginDef.PluginType.RES_EDIT && x.GetRelativeType() == relativeType;
            });
        }
    }
}
