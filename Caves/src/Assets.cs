/*
 * Shows a loading screen while the editor and its two dialogs are built on a background thread.
 * The constructor loads the screen's three textures, then starts the loader thread, which advances
 * a shared progress tracker once per GUI object built. Each draw eases the shown progress toward
 * the tracker's value and draws a background and a two-part bar. Once the loader has cleared its
 * thread field and the bar reaches 1, the app is told to start the editor. Exit requests are
 * refused during loading.
 */
namespace Caves {
    using System;
    using System.Drawing;
    using System.Threading;

    using Ixmeno;
    using Ixmeno.Application;
    using Ixmeno.Geometry.Dim2;
    using Ixmeno.Graphics;
    using Ixmeno.Serialization;
    using Ixmeno.TreeData;
    using Ixmeno.Interpolation;

    using Caves.Editor;
    using Caves.Gui;

    using Graphics = Ixmeno.Graphics;
    

    internal class Assets : State {
        public Editor.Editor Editor;
        public TextureDialog PjDialog;
        public OptionsDialog OptionsDialog;
        App app;

        const int NumGuis = 3;

        /// <summary>
        /// The loader thread writes this and draw reads it; progress is the eased copy that is
        /// actually drawn.
        /// </summary>
        ProgressTracker pt = new ProgressTracker();
        TerpDouble progress = new TerpDouble(0);

        Thread loaderThread, mainThread;

        Graphics.Texture background;
        Graphics.Texture progressEmpty;
        Graphics.Texture progressFull;
        

        public Assets(App app) {
            this.app = app;
            mainThread = Thread.CurrentThread;
            background = app.Display.CreateTexture(@"Data\Gui\background.png");
            progressEmpty = app.Display.CreateTexture(@"Data\progress empty.png");
            progressFull = app.Display.CreateTexture(@"Data\progress full.png");
            loaderThread = new Thread(() => { try {
                // NumGuis must match the three Increment calls below, one per object built.
                pt.PushRatio(NumGuis);
                TreeFile guiSettingsFile = app.GuiSettingsFile;
                Editor = new Editor.Editor(app, guiSettingsFile.FindAtPath("EditorSettings"));
                pt.Increment();
                
                PjDialog = new TextureDialog(app, guiSettingsFile.FindAtPath("EditorSettings"), Editor);
                pt.Increment();
                OptionsDialog = new OptionsDialog(app, guiSettingsFile.FindAtPath("EditorSettings"));
                pt.Increment();
                pt.PopRatio();
                // Clearing this field is how draw learns that loading has finished.
                loaderThread = null;
            } catch (Exception e) { app.Controller.Exit(); app.HandleException(e); } });
            loaderThread.Start();
            
        }

        protected override void draw(Controller con, StateMethodInvoker drawParent) {
            app.Display.Clear();
            // The animation is only retargeted when the tracker's value changes, so an unchanged
            // value does not restart it every frame.
            if (progress.EndValue != pt.Progress) {
                progress.SetValue(app.Clock.Time, pt.Progress, app.Clock.Time);
            }

            double prog = progress.Interpolate(app.Clock.Time);
            drawBackground(prog);
            drawBar(progressFull, 0, prog);
            drawBar(progressEmpty, prog, 1.0);
            if (!app.Display.Windowed) {
                app.DefaultFont.DrawString(app.Display, app.Window.Caption, Vector.Empty, 1, 1, 0, Color.White, Color.Transparent, false, false, true);
            }
            // Both conditions are needed: the loader must be done and the eased bar must have
            // reached the end. Otherwise the thread sleeps 30 ms to slow the frame loop.
            if (loaderThread == null && prog == 1) {
                app.StartEditor();
            } else Thread.Sleep(30);
        }

        void drawBackground(double prog) {
            app.Display.PushState();
            app.Display.State.ProjectionTransform = app.Display.DefaultOrthogonalProjection;
            Rect r = new Rect(Vector.Empty, app.Display.ScreenSize);
            
            app.Display.State.SetToPicture(background);
            app.Display.Draw(new Ixmeno.Graphics.Quad(r, Color.White, background.SourceRect));
            app.Display.PopState();
        }

        /// <summary>
        /// Draws the part of the texture between fractions min and max, centred horizontally and
        /// two texture heights above the bottom. For example, an 800-wide screen, a 200-wide
        /// texture, min 0.25 and max 1 give dest x 350 and width 150, and source x 50 and width
        /// 150.
        /// </summary>
        void drawBar(Graphics.Texture tex, double min, double max) {
            Size screenSize = app.Display.ScreenSize;
            Rect destRect = new Rect(screenSize.Width / 2 - tex.Size.Width / 2 + tex.Size.Width * min, app.Display.ScreenSize.Height - tex.Size.Height*2,
                                     tex.Size.Width * (max - min), tex.Size.Height);
            Rect sourceRect = new Rect(tex.Size.Width * min, 0, tex.Size.Width * (max - min), tex.Size.Height);
            app.Display.PushState();
            app.Display.State.ProjectionTransform = app.Display.DefaultOrthogonalProjection;
            app.Display.State.SetToPicture(tex);

            app.Display.Draw(new Ixmeno.Graphics.Quad(destRect, Color.White, sourceRect));
            

            app.Display.PopState();
        }
        protected override void requestExit(Controller con, ref bool cancel, RequestExitInvoker requestParentExit) {
            // Exit requests are always cancelled, so the loader is never left half done.
            cancel = true;
        }
    }


}
