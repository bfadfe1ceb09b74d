using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Plugin;
using Mellero.Common.Resource;
using SharpZalvabex;
using SharpZalvabexAudio;
using SharpZalvabexBase;
using SharpZalvabexGfx;
using SharpZalvabexMath;

namespace Player
{
    /// <summary>
    /// The game's start: brings the engine up with a window, draws the main view once a frame
    /// until the window is closed, then shuts the engine down. The project folder given on the command
    /// line (else the current directory) is opened as its catalog, with its plugins.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Each frame's update runs the view's fixed update and draws it.
        /// </summary>
        class DrawTask : Task
        {
            public GameView view;
            public int frames;

            public override void update(float delta)
            {
                frames++;
                view.preDraw(1.0f, d => { }, d => { }, d => { });
                view.draw(true, 1.0f);
            }
        }

        /// <summary>
        /// Opens the project in the folder, which becomes the current directory (resource paths are
        /// relative to it): its catalog file when it has one, whose loading registers the textures with
        /// the engine, else an empty catalog with its GameSettings. The sounds are loaded into the engine
        /// and added to sounds. Then the plugins of the project and of the executable's folder, and the
        /// battle plugin. Prints what it loaded.
        /// </summary>
        public static PluginManager loadProject(string projDir, List<Sound> sounds)
        {
            projDir = Path.GetFullPath(projDir);
            Util.SetCurrentDirectory(projDir);
            Catalog catalog = Catalog.sInstance = new Catalog { ProjectDir = projDir };
            if (File.Exists(Path.Combine(projDir, "catalog.rbr")))
                catalog.load(Catalog.FileType.RBR);
            else
                catalog.getGameSettings(true);
            var items = catalog.getFullList();
            Console.WriteLine(projDir + ": " + items.Count + " items (" + string.Join(", ", items.GroupBy(x => x.GetType().Name).Select(g => g.Key + " " + g.Count())) + ")");
            foreach (var res in catalog.getFiltered<Mellero.Common.Resource.Texture>())
            {
                var tex = res.getTexture();
                Console.WriteLine("texture " + res.path + ": " + (tex == null ? "not registered" : tex.getWidth() + "x" + tex.getHeight() + ", registered with the engine"));
            }
            foreach (var res in catalog.getFiltered<SoundResource>())
            {
                var sound = Sound.load(res.path);
                if (sound != null)
                    sounds.Add(sound);
                Console.WriteLine("sound " + res.path + ": " + (sound == null ? "not registered" : sound.getChannelCount() + " channel(s), " + sound.getSamplingRate() + " Hz, registered with the engine"));
            }

            var plugins = new PluginManager();
            plugins.LoadPlugins(projDir, AppDomain.CurrentDomain.BaseDirectory);
            Console.WriteLine("plugins: " + plugins.GetAllEntries().Count);
            foreach (var group in plugins.GetAllEntries().GroupBy(x => x.GetPluginType()))
                Console.WriteLine("  " + group.Key + ": " + string.Join(", ", group.Select(x => "\"" + x.GetName() + "\" " + x.path)));
            foreach (var error in plugins.GetErrors())
                Console.WriteLine("plugin error " + error.path + ": " + error.exception.Message);
            Console.WriteLine("battle plugin: " + EnginePluginManager.LoadBattlePlugin());
            return plugins;
        }

        static int Main(string[] args)
        {
            Entry.platformInitialize();
            // The window comes first: initialize adds the message task only when one exists.
            Entry.createGameWindow(0, 0, 1280, 720, false);
            if (!Entry.initialize(Environment.CommandLine, AppDomain.CurrentDomain.BaseDirectory + "plugins"))
            {
                Console.WriteLine("engine initialize failed");
                return 1;
            }
            string locale = CultureInfo.CurrentCulture.Name;
            Locale.setLocale(locale);
            GfxDriver.initialize("OpenGL");
            var sounds = new List<Sound>();
            loadProject(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory(), sounds);

            GameView view = new GameView();
            view.setViewport(0, 0, (int)Entry.getMainWindowWidth(), (int)Entry.getMainWindowHeight());
            view.setBackGroundColor(new Color(0.2f, 0.3f, 0.4f, 1.0f));
            // lookat gives the camera's posture; the view matrix is its inverse.
            view.setCamera(Matrix4.perspectiveFOV(30.0f, Entry.getMainWindowAspect(), 0.1f, 1000.0f),
                Matrix4.inverse(Matrix4.lookat(new Vector3(0, 2, 10), new Vector3(0, 0, 0), new Vector3(0, 1, 0))));
            GameView.setMainGameView(view);

            DrawTask task = new DrawTask { view = view };
            Task.addTask(task);
            Entry.run(true);
            Task.removeTask(task);
            task.Dispose();
            task.Release();
            view.Dispose();
            sounds.ForEach(s => s.Release());
            Catalog.sInstance.getFullList().ForEach(x => x.onCatalogCleanup());

            Entry.finalize();
            Entry.platformFinalize();
            Console.WriteLine("frames run: " + task.frames + ", language: " + (locale == "" ? "(invariant)" : locale));
            return 0;
        }
    }
}
