using System;
using System.Globalization;
using SharpZalvabex;
using SharpZalvabexBase;
using SharpZalvabexGfx;
using SharpZalvabexMath;

namespace Player
{
    /// <summary>
    /// The game's start: brings the engine up with a window, draws the main view once a frame
    /// until the window is closed, then shuts the engine down.
    /// </summary>
    class Program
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

            Entry.finalize();
            Entry.platformFinalize();
            Console.WriteLine("frames run: " + task.frames + ", language: " + (locale == "" ? "(invariant)" : locale));
            return 0;
        }
    }
}
