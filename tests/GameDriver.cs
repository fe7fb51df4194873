using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jigsaw.Tests
{
    /// <summary>
    /// Runs the real game, as Program starts it, one frame at a time: each frame calls the game's
    /// own Update and Draw with a fixed elapsed time, and the keys given are held in MonoGame's
    /// keyboard state for that frame, where a key press puts them. Saves go to a fresh folder.
    /// </summary>
    internal sealed class GameDriver : IDisposable
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Type Threading = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading");

        public readonly Jigsaw Game;
        public readonly string DataFolder;
        private TimeSpan total;

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// Mesa's software GL can hang joining its drawing threads when a test closes its game;
        /// with none, it draws on the game's thread.
        /// </summary>
        static GameDriver()
        {
            setenv("LP_NUM_THREADS", "0", 1);
        }

        public GameDriver(bool paid = false, string dataFolder = null)
        {
            DataFolder = UseDataFolder(dataFolder);
            // Only the tests may turn the trial off.
            typeof(Guide).GetField("trialmode", Members).SetValue(null, !paid);
            // MonoGame takes the first thread that used it for its UI thread, and a test may run
            // on another: the game runs on the test's thread, as a program runs on its own.
            Threading.GetField("_mainThreadId", Members).SetValue(null, Environment.CurrentManagedThreadId);
            Game = new Jigsaw();
            Game.RunOneFrame();
        }

        /// <summary>
        /// The storage stand-in keeps its containers under the local application-data folder,
        /// which the XDG data folder names; a new one is made when none is given.
        /// </summary>
        public static string UseDataFolder(string dataFolder = null)
        {
            dataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "jigsaw-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            return dataFolder;
        }

        /// <summary>
        /// The game's container, opened the way the start menu opens it.
        /// </summary>
        public static StorageContainer OpenContainer()
        {
            StorageDevice device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(PlayerIndex.One, null, null));
            return device.EndOpenContainer(device.BeginOpenContainer("JigsawJumbleXmas", null, null));
        }

        public string ContainerFolder
        {
            get { return Path.Combine(DataFolder, "SavedGames", "JigsawJumbleXmas"); }
        }

        public int Screen
        {
            get { return Get<int>(Game, "currentscreen"); }
        }

        public float SizeMod
        {
            get { return Get<SettingsFile>(Game, "settingsfile").SizeMod; }
        }

        public JigsawGame Puzzle
        {
            get { return Get<JigsawGame>(Game, "jigsaw"); }
        }

        public AudioManager Audio
        {
            get { return Get<AudioManager>(Game, "audiocontroller"); }
        }

        /// <summary>
        /// One frame of the given length (under a second, as the game reads Milliseconds) with
        /// these keys held.
        /// </summary>
        public void Frame(int ms, params Keys[] held)
        {
            Hold(held);
            total += TimeSpan.FromMilliseconds(ms);
            GameTime time = new GameTime(total, TimeSpan.FromMilliseconds(ms));
            typeof(Jigsaw).GetMethod("Update", Members).Invoke(Game, new object[] { time });
            typeof(Jigsaw).GetMethod("Draw", Members).Invoke(Game, new object[] { time });
            // The platform's loop runs the work other threads leave for the UI thread, such as
            // disposing the render targets of collected pieces.
            Threading.GetMethod("Run", Members).Invoke(null, null);
        }

        public static void Hold(params Keys[] held)
        {
            typeof(Keyboard).GetMethod("SetKeys", Members).Invoke(null, new object[] { new List<Keys>(held) });
        }

        /// <summary>
        /// How many pixels of the last frame on screen inside the area match.
        /// </summary>
        public int CountPixels(Rectangle area, Func<Color, bool> match)
        {
            Color[] pixels = new Color[area.Width * area.Height];
            Game.GraphicsDevice.GetBackBufferData(area, pixels, 0, pixels.Length);
            return Array.FindAll(pixels, pixel => match(pixel)).Length;
        }

        /// <summary>
        /// Whether the top-left corner of the screen shows the clear colour, as it does where the
        /// picture is drawn smaller than the window.
        /// </summary>
        public bool ShowsMargin()
        {
            return CountPixels(new Rectangle(0, 0, 60, 30), pixel => pixel == new Color(179, 0, 0)) == 60 * 30;
        }

        /// <summary>
        /// Waits out the screens' input delays with no key held.
        /// </summary>
        public void Idle(int ms = 600)
        {
            for (; ms > 0; ms -= 999)
            {
                Frame(Math.Min(ms, 999));
            }
        }

        /// <summary>
        /// A short press, then a pause long enough for any screen's input delay to run out.
        /// </summary>
        public void Press(Keys key, int times = 1)
        {
            for (int n = 0; n < times; n++)
            {
                Frame(20, key);
                Idle();
            }
        }

        /// <summary>
        /// From the logo through the start menu (Enter: pad one) to the screen that follows it.
        /// </summary>
        public void Start(Keys pad = Keys.Enter)
        {
            Idle(2100);
            Press(pad);
        }

        /// <summary>
        /// A first start: the forced screen-size screen is left at once for the main menu.
        /// </summary>
        public void StartToMainMenu(Keys pad = Keys.Enter)
        {
            Start(pad);
            Assert.Equal(5, Screen);
            Press(Keys.Enter);
            Assert.Equal(1, Screen);
        }

        /// <summary>
        /// From the main menu: a new puzzle of the given picture and difficulty (Easy 0, Medium 1,
        /// Hard 2), built piece by piece and begun.
        /// </summary>
        public void StartPuzzle(int picture = 0, int difficulty = 0)
        {
            Press(Keys.Enter);
            Press(Keys.Right, picture);
            Press(Keys.E, difficulty);
            Press(Keys.Enter);
            Assert.Equal(11, Screen);
            BuildAndBegin();
        }

        public void BuildAndBegin()
        {
            // While loading, the puzzle takes one 5 ms step a frame, so its input delay runs out
            // only after a hundred frames.
            for (int guard = 0; guard < 1000 && Get<int>(Puzzle, "playstate") != 0; guard++)
            {
                Frame(20, Get<bool>(Puzzle, "loading") ? new Keys[0] : new[] { Keys.Enter });
            }
            Assert.Equal(0, Get<int>(Puzzle, "playstate"));
            Idle();
        }

        public JigsawPiece[] Pieces
        {
            get { return Get<JigsawPiece[]>(Puzzle, "pieces"); }
        }

        /// <summary>
        /// The piece in player one's middle slot, the one that Enter places.
        /// </summary>
        public JigsawPiece SelectedPiece
        {
            get { return Pieces[Get<int[]>(Puzzle, "PlayerOneDisplayGrid")[2]]; }
        }

        /// <summary>
        /// Turns the selected piece upright with E and steers the cursor with the arrow keys to
        /// the middle of the tile at the given puzzle position.
        /// </summary>
        public void AimAt(Vector2 position)
        {
            for (int turns = 0; turns < 4 && SelectedPiece.GetRotationDegreesOne != 0; turns++)
            {
                Frame(20, Keys.E);
                Frame(300);
            }
            Rectangle view = Get<Rectangle>(Puzzle, "viewwindow");
            float scale = view.Width / 1024f;
            float tile = Get<int>(Puzzle, "JigsawTileSize") * scale;
            Vector2 target = new Vector2(view.X, view.Y) + position * scale + new Vector2(tile / 2);
            for (int guard = 0; guard < 200; guard++)
            {
                Vector2 miss = target - Get<Vector2>(Puzzle, "PlayerOneCursorPosition");
                if (Math.Abs(miss.X) < tile / 4 && Math.Abs(miss.Y) < tile / 4)
                {
                    return;
                }
                List<Keys> keys = new List<Keys>();
                if (Math.Abs(miss.X) >= tile / 4) keys.Add(miss.X > 0 ? Keys.Right : Keys.Left);
                if (Math.Abs(miss.Y) >= tile / 4) keys.Add(miss.Y > 0 ? Keys.Down : Keys.Up);
                Frame(20, keys.ToArray());
            }
            throw new InvalidOperationException("the cursor did not reach its target");
        }

        /// <summary>
        /// Places the selected piece at its own spot with Enter.
        /// </summary>
        public void PlaceSelected()
        {
            AimAt(SelectedPiece.Position);
            Press(Keys.Enter);
        }

        /// <summary>
        /// The difficulty and completion the load menu shows for the save at this index.
        /// </summary>
        public static string[] Info(LoadMenu menu, int index)
        {
            object info = Get<Array>(menu, "loadfileavailable").GetValue(index);
            return new[] { "DifficultyLevel", "PercentageCompleted" }.Select(name => (string)info.GetType().GetProperty(name).GetValue(info)).ToArray();
        }

        public static T Get<T>(object target, string name)
        {
            return (T)Field(target.GetType(), name).GetValue(target);
        }

        private static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Members);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(name);
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    /// <summary>
    /// A pad that SDL itself reports, made in the game's process with SDL's virtual joysticks and
    /// handed to MonoGame as its controller-added event hands a new pad; the game reads it
    /// through GamePad.GetState like any pad.
    /// </summary>
    internal sealed class VirtualPad : IDisposable
    {
        private const string Sdl = "libSDL2-2.0.so.0";
        public const int Back = 4;

        [DllImport(Sdl)] private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] private static extern int SDL_JoystickDetachVirtual(int deviceindex);
        [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int deviceindex);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] private static extern void SDL_JoystickUpdate();

        private readonly int deviceindex;
        private readonly IntPtr joystick;

        public VirtualPad()
        {
            // A game controller with six axes and fifteen buttons, in SDL's button order.
            deviceindex = SDL_JoystickAttachVirtual(1, 6, 15, 0);
            joystick = SDL_JoystickOpen(deviceindex);
            typeof(GamePad).GetMethod("AddDevice", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { deviceindex });
        }

        /// <summary>
        /// Holds the button down for one frame of the game.
        /// </summary>
        public void Press(int button, GameDriver driver)
        {
            Hold(button, 1);
            driver.Frame(20);
            Hold(button, 0);
        }

        private void Hold(int button, byte down)
        {
            SDL_JoystickSetVirtualButton(joystick, button, down);
            SDL_JoystickUpdate();
        }

        public void Dispose()
        {
            SDL_JoystickDetachVirtual(deviceindex);
        }
    }
}
