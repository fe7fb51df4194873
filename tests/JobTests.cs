/*
 * Plays the game through GameDriver, one test per job. Each test makes a game over a fresh save
 * folder, steps it frame by frame with keys held, and reads private fields by reflection through
 * Get to check the screen, puzzle, saves and audio. The flows show which screen each currentscreen
 * value is: 6 the logo, 0 the start menu, 5 screen size, 1 the main menu, 2 picture selection, 11
 * the puzzle, 3 the load menu, 4 purchase and 7 the other-games panel. The trial stays on unless a
 * test passes paid. The tests share the keyboard state, environment variables and static fields,
 * so GameDriver's assembly attribute runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Promotions_Panel;
using Xunit;
using static Jigsaw.Tests.GameDriver;

namespace Jigsaw.Tests
{
    /// <summary>
    /// One test for each job of the game, played from the keyboard through the game as Jigsaw
    /// joins its screens.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsTheLogoThenTheStartMenuAtNinetyPercent()
        {
            // The constructor has already run one frame, so the back buffer has its size and the
            // logo screen is current.
            using (GameDriver driver = new GameDriver())
            {
                Assert.Equal(1280, driver.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(720, driver.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                Assert.Equal(6, driver.Screen);
                // Idle(1900) runs frames of 999 and 901 ms and leaves the logo up. The next 200 ms
                // take it to the start menu, so the change comes after 1900 ms and by 2100 ms of
                // frames.
                driver.Idle(1900);
                Assert.Equal(6, driver.Screen);
                driver.Idle(200);
                Assert.Equal(0, driver.Screen);
                // With no settings stored, the start menu draws at 0.9, so the 60x30 corner shows
                // the clear colour.
                Assert.Equal(0.9f, driver.SizeMod);
                Assert.True(driver.ShowsMargin());
            }
        }

        [Fact]
        public void TheStartCommandOpensTheWindowAndExitClosesIt()
        {
            // Runs the built Jigsaw.dll under dotnet as a separate process, so the program's own
            // start and exit are tested rather than the driver's frame calls.
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Jigsaw.dll") + "\"");
            start.Environment["XDG_DATA_HOME"] = GameDriver.UseDataFolder();
            // The child gets its settings through its start environment: a fresh data folder,
            // OpenAL Soft's null output so sound needs no device, and software GL with no drawing
            // threads, as in the driver's static constructor.
            start.Environment["ALSOFT_DRIVERS"] = "null";
            start.Environment["LP_NUM_THREADS"] = "0";
            using (Process game = Process.Start(start))
            {
                try
                {
                    string window = "";
                    // Tries 150 times, 200 ms apart (about 30 seconds), until xdotool finds a
                    // window named exactly Jigsaw; the first line of its output is the window id.
                    for (int wait = 0; wait < 150 && window.Length == 0; wait++)
                    {
                        Thread.Sleep(200);
                        window = XDoTool("search --name ^Jigsaw$").Split('\n')[0];
                    }
                    // The window takes its size once the content is loaded; the logo follows.
                    for (int wait = 0; wait < 100 && !XDoTool("getwindowgeometry " + window).Contains("Geometry: 1280x720"); wait++)
                    {
                        Thread.Sleep(200);
                    }
                    Assert.Contains("Geometry: 1280x720", XDoTool("getwindowgeometry " + window));
                    // Three seconds covers the logo, which gives way after about two seconds of
                    // frames.
                    Thread.Sleep(3000);
                    // Enter leaves the start menu, Enter accepts the forced screen-size screen,
                    // four Downs bring the main menu's highlight to its fifth and last item, and
                    // Enter there ends the game.
                    foreach (string key in new[] { "Return", "Return", "Down", "Down", "Down", "Down", "Return" })
                    {
                        XDoTool("windowfocus " + window);
                        // Each key is held for 300 ms, longer than a frame, then released, and the
                        // 900 ms that follow let any screen's input delay run out before the next
                        // key.
                        XDoTool("keydown --window " + window + " " + key);
                        Thread.Sleep(300);
                        XDoTool("keyup --window " + window + " " + key);
                        Thread.Sleep(900);
                    }
                    // The game has to close by itself within 15 seconds and exit with code zero.
                    Assert.True(game.WaitForExit(15000));
                    Assert.Equal(0, game.ExitCode);
                }
                finally
                {
                    // If an assertion failed while the game still ran, it is killed so it does not
                    // outlive the test.
                    if (!game.HasExited)
                    {
                        game.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Runs xdotool and returns everything it wrote to standard output; a run longer than 30
        /// seconds fails the test.
        /// </summary>
        private static string XDoTool(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("xdotool", arguments);
            start.RedirectStandardOutput = true;
            using (Process tool = Process.Start(start))
            {
                Assert.True(tool.WaitForExit(30000));
                return tool.StandardOutput.ReadToEnd();
            }
        }

        [Fact]
        public void TheStartMenuPadBecomesPlayerOneAndOpensTheContainer()
        {
            using (GameDriver driver = new GameDriver())
            {
                // D3 at the start menu makes pad three player one, and the loop below checks that
                // each screen got that pad.
                driver.Start(Keys.D3);
                Assert.Equal(5, driver.Screen);
                foreach (string screen in new[] { "mainmenu", "jigsaw", "jigsawselect", "loadmenu", "purchasemenu", "screensizesetting" })
                {
                    Assert.Equal(PlayerIndex.Three, Get<BaseGame>(driver.Game, screen).SetPlayerOneController);
                }
                // Leaving the start menu also opens the storage container, so its folder now
                // exists under the test's data folder.
                Assert.NotNull(Get<StartMenu>(driver.Game, "startmenu").StorageDir);
                Assert.True(Directory.Exists(driver.ContainerFolder));
            }
        }

        [Fact]
        public void StoredSettingsSkipTheScreenSizeOnTheNextStart()
        {
            string data;
            using (GameDriver first = new GameDriver())
            {
                first.Start();
                Assert.Equal(5, first.Screen);
                // Twenty presses of one percent each take the factor from 1.0 to 0.8; each press
                // is one 20 ms frame followed by 600 ms idle, longer than the screen's 100 ms
                // delay, so every press counts once.
                first.Press(Keys.Left, 20);
                first.Press(Keys.Enter);
                data = first.DataFolder;
            }
            // Reusing the data folder gives the second game the stored settings, so after the
            // start menu it goes straight to the main menu.
            using (GameDriver next = new GameDriver(dataFolder: data))
            {
                next.Start();
                Assert.Equal(1, next.Screen);
                // The comparison uses three decimals because twenty float steps of 0.01 do not
                // land exactly on 0.8.
                Assert.Equal(0.8f, next.SizeMod, 3);
            }
        }

        [Fact]
        public void TheChosenScreenSizeIsSavedAndDrawnAt()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.Start();
                ScreenSize screen = Get<ScreenSize>(driver.Game, "screensizesetting");
                // While the screen shows, the game draws full size and the screen frames the
                // chosen size itself.
                Assert.Equal(1.0f, driver.SizeMod);
                // At full size the picture covers the whole window, so the corner is not the clear
                // colour.
                Assert.False(driver.ShowsMargin());
                // At 0.9 the screen's own background starts at (64, 36), which is 1280 and 720
                // times 0.05, so the 60x30 corner stays clear.
                driver.Press(Keys.Left, 10);
                Assert.Equal(0.9f, screen.GetScreenSizeMod, 3);
                Assert.True(driver.ShowsMargin());
                driver.Press(Keys.Enter);
                Assert.Equal(1, driver.Screen);
                Assert.Equal(0.9f, driver.SizeMod, 3);
                // A new SettingsFile over the same container reads the file back, which shows that
                // accepting with Enter wrote it.
                SettingsFile saved = new SettingsFile();
                saved.SDevice = GameDriver.OpenContainer();
                Assert.True(saved.LoadData("settings"));
                Assert.Equal(0.9f, saved.SizeMod, 3);
                Assert.True(driver.ShowsMargin());

                // Screen Setup opens it again at the factor in use.
                driver.Press(Keys.Down, 2);
                // Two Downs from the first item and Enter reopen the screen-size screen.
                driver.Press(Keys.Enter);
                Assert.Equal(5, driver.Screen);
                Assert.Equal(0.9f, screen.GetScreenSizeMod, 3);
                // D counts as a right move and raises 0.9 to 0.91. B leaves the screen just as A
                // does.
                driver.Press(Keys.D);
                driver.Press(Keys.B);
                Assert.Equal(1, driver.Screen);
                // Leaving the screen moves its factor into the settings, so the game now draws at
                // 0.91.
                Assert.Equal(0.91f, driver.SizeMod, 3);
            }
        }

        [Fact]
        public void TheMainMenuMovesTheHighlightAndChangesTheVolume()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                MainMenu menu = Get<MainMenu>(driver.Game, "mainmenu");
                // Six Downs stop at index 4 and six W presses stop at 0, so the highlight stops at
                // both ends instead of wrapping.
                driver.Press(Keys.Down, 6);
                Assert.Equal(4, Get<int>(menu, "itemindex"));
                driver.Press(Keys.W, 6);
                Assert.Equal(0, Get<int>(menu, "itemindex"));
                // Volume stops at 100 after six Rights and at 0 after eleven Lefts, and one Right
                // from 0 gives 10, so each step is ten.
                driver.Press(Keys.Right, 6);
                Assert.Equal(100, driver.Audio.Volume, 1);
                driver.Press(Keys.Left, 11);
                Assert.Equal(0, driver.Audio.Volume, 1);
                driver.Press(Keys.Right);
                Assert.Equal(10, driver.Audio.Volume, 1);
            }
        }

        /// <summary>
        /// ThankYouPixels counts strongly green pixels (green over 100, red under 80, blue under
        /// 40) in the box from (100, 450) to (350, 550) on the main menu.
        /// </summary>
        [Fact]
        public void OnlyTheFullVersionThanksThePlayer()
        {
            Assert.Equal(0, ThankYouPixels(false));
            Assert.NotEqual(0, ThankYouPixels(true));
        }

        private static int ThankYouPixels(bool paid)
        {
            using (GameDriver driver = new GameDriver(paid))
            {
                driver.StartToMainMenu();
                // The count comes from the last frame drawn, the one that showed the main menu.
                return driver.CountPixels(new Rectangle(100, 450, 250, 100), pixel => pixel.G > 100 && pixel.R < 80 && pixel.B < 40);
            }
        }

        [Fact]
        public void TheSelectionScreenBrowsesPicturesAndDifficulties()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                driver.Press(Keys.Enter);
                Assert.Equal(2, driver.Screen);
                JigsawMenu menu = Get<JigsawMenu>(driver.Game, "jigsawselect");
                // Left from the first picture wraps to 14, the last of fifteen, and D wraps back
                // to 0.
                driver.Press(Keys.Left);
                Assert.Equal(14, Get<int>(menu, "cimage"));
                driver.Press(Keys.D);
                Assert.Equal(0, Get<int>(menu, "cimage"));
                // E and ] step the piece size forward through 8, 13 and back round to 4, and [ and
                // Q step it back.
                driver.Press(Keys.E);
                Assert.Equal(8, menu.GetDifficultyPieceSize);
                driver.Press(Keys.OemCloseBrackets);
                Assert.Equal(13, menu.GetDifficultyPieceSize);
                driver.Press(Keys.OemCloseBrackets);
                Assert.Equal(4, menu.GetDifficultyPieceSize);
                driver.Press(Keys.OemOpenBrackets);
                Assert.Equal(13, menu.GetDifficultyPieceSize);
                driver.Press(Keys.Q);
                Assert.Equal(8, menu.GetDifficultyPieceSize);

                // The trial starts only the first three pictures, and the marketplace never sells.
                driver.Press(Keys.Right, 3);
                // Three Rights reach picture 3, and Enter does not start it in the trial, so
                // selection stays up.
                driver.Press(Keys.Enter);
                Assert.Equal(2, driver.Screen);
                // P asks for the marketplace, which buys nothing, so the trial holds.
                driver.Press(Keys.P);
                Assert.True(GamerServices.gamerservices.IsTrialMode);
                // One Left returns to picture 2, the last the trial starts; the puzzle gets its
                // image and the piece size 8 chosen above.
                driver.Press(Keys.Left);
                driver.Press(Keys.Enter);
                Assert.Equal(11, driver.Screen);
                Assert.Equal("Puzzles/ColorfulBaubles", Get<string>(driver.Puzzle, "imagefilename"));
                Assert.Equal(8, Get<int>(driver.Puzzle, "piecesize"));
            }
        }

        [Fact]
        public void ANewPuzzleIsCutIntoInterlockingPiecesEdgesFirst()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                driver.Press(Keys.Enter);
                driver.Press(Keys.Enter);
                Assert.Equal(11, driver.Screen);
                // One piece is built a frame behind the loading bar.
                int built = Get<int>(driver.Puzzle, "loadpieceindex");
                driver.Frame(20);
                Assert.Equal(built + 1, Get<int>(driver.Puzzle, "loadpieceindex"));
                // Playstate 4 is what the puzzle holds while it builds a new set of pieces.
                Assert.Equal(4, Get<int>(driver.Puzzle, "playstate"));
                // The render targets the graphics device still holds after each frame of the build.
                HashSet<Texture2D> targets = new HashSet<Texture2D>();
                while (Get<bool>(driver.Puzzle, "loading"))
                {
                    driver.Frame(20);
                    // The graphics device's private _resources set holds weak references to live
                    // graphics resources; every render target seen there during the build is
                    // collected, disposed or not.
                    targets.UnionWith(Get<HashSet<WeakReference>>(driver.Game.GraphicsDevice, "_resources").Select(resource => resource.Target).OfType<RenderTarget2D>());
                }
                // BuildAndBegin presses Enter once loading ends and waits for play to start.
                driver.BuildAndBegin();

                JigsawPiece[] pieces = driver.Pieces;
                // With no difficulty press the picture is cut four by four, so there are sixteen
                // pieces.
                Assert.Equal(16, pieces.Length);
                // Only the picture and the finished piece textures stay; each step of cutting a
                // piece is released.
                targets.ExceptWith(pieces.Select(piece => piece.MyTexture));
                // Once the piece textures are removed, the picture texture is the only render
                // target left that is not disposed.
                Assert.Equal(new[] { Get<Texture2D>(driver.Puzzle, "picturetexture") }, targets.Where(target => !target.IsDisposed));
                // Pieces are stored in ascending order of their type.
                Assert.Equal(pieces.Select(piece => piece.TypeOfPiece).OrderBy(type => type), pieces.Select(piece => piece.TypeOfPiece));
                // Positions are puzzle pixels with 256 to a tile, so dividing by 256 gives a
                // piece's row and column.
                JigsawPiece[,] grid = new JigsawPiece[4, 4];
                foreach (JigsawPiece piece in pieces)
                {
                    grid[(int)piece.Position.Y / 256, (int)piece.Position.X / 256] = piece;
                }
                for (int row = 0; row < 4; row++)
                {
                    for (int column = 0; column < 4; column++)
                    {
                        // Sockets holds top, right, bottom and left in X, Y, Z and W; zero, a flat
                        // edge, appears only on the border.
                        Vector4 sockets = grid[row, column].Sockets;
                        Assert.Equal(row == 0, sockets.X == 0);
                        Assert.Equal(column == 3, sockets.Y == 0);
                        Assert.Equal(row == 3, sockets.Z == 0);
                        Assert.Equal(column == 0, sockets.W == 0);
                        if (column < 3)
                        {
                            // Touching sides pair a tab (1) with a slot (2), so they always sum to
                            // 3.
                            Assert.Equal(3, sockets.Y + grid[row, column + 1].Sockets.W);
                        }
                        if (row < 3)
                        {
                            Assert.Equal(3, sockets.Z + grid[row + 1, column].Sockets.X);
                        }
                        // AssertCut checks the texture cut for every one of the sixteen pieces.
                        AssertCut(grid[row, column]);
                    }
                }
            }
        }

        /// <summary>
        /// A piece texture is 1.4 tiles wide: its corners are cut away, its middle is kept, and
        /// its top edge is flat, carries a tab or has a slot as its top socket says.
        /// </summary>
        private static void AssertCut(JigsawPiece piece)
        {
            Texture2D texture = piece.MyTexture;
            // 1.4 tiles of 256 is 358.4, kept as 358, leaving a 51-pixel margin on each side of
            // the tile for tabs.
            Assert.Equal(358, texture.Width);
            Color[] pixels = new Color[texture.Width * texture.Height];
            texture.GetData(pixels);
            Func<int, int, bool> kept = (x, y) => pixels[y * texture.Width + x].A != 0;
            // (5, 5) lies in a cut-away corner and (179, 179) at the tile's centre.
            Assert.False(kept(5, 5));
            Assert.True(kept(179, 179));
            // (179, 28) lies above the tile's top edge at 51, so only a tab fills it; (179, 75)
            // lies 24 pixels inside, so only a slot empties it.
            Assert.Equal(piece.Sockets.X == 1, kept(179, 28));
            Assert.Equal(piece.Sockets.X != 2, kept(179, 75));
        }

        [Fact]
        public void APieceIsPlacedOnlyUprightAtItsOwnSpot()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                driver.StartPuzzle();
                JigsawPiece piece = driver.SelectedPiece;
                // The wrong spot is one tile to the left, or to the right when the piece belongs
                // in the first column.
                Vector2 elsewhere = piece.Position + new Vector2(piece.Position.X > 0 ? -256 : 256, 0);
                driver.AimAt(elsewhere);
                driver.Press(Keys.Enter);
                Assert.False(piece.Placed);
                driver.AimAt(piece.Position);
                // E turns the piece off upright, so Enter fails even at its own spot; Q turns it
                // back and Enter places it.
                driver.Press(Keys.E);
                driver.Press(Keys.Enter);
                Assert.False(piece.Placed);
                driver.Press(Keys.Q);
                driver.Press(Keys.Enter);
                Assert.True(piece.Placed);
                // Player one's grid now holds 15 pieces, and its middle slot shows a different
                // piece.
                Assert.Equal(15, Get<int>(driver.Puzzle, "PlayerOneGridSize"));
                Assert.NotSame(piece, driver.SelectedPiece);
                // Placing a piece has started the puzzle clock.
                Assert.True(Get<long>(driver.Puzzle, "timeexp") > 0);
            }
        }

        [Fact]
        public void PlacingTheLastPieceCompletesThePuzzle()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                driver.StartPuzzle();
                // Each PlaceSelected places whatever piece is in the middle slot, so sixteen of
                // them place every piece.
                for (int placed = 0; placed < 16; placed++)
                {
                    driver.PlaceSelected();
                }
                // Playstate 1 follows the last piece; after a second's wait, X returns to the main
                // menu.
                Assert.Equal(1, Get<int>(driver.Puzzle, "playstate"));
                driver.Idle(1000);
                driver.Press(Keys.X);
                Assert.Equal(1, driver.Screen);
            }
        }

        [Fact]
        public void EveryPlacementSavesTheProgress()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                driver.StartPuzzle();
                JigsawPiece piece = driver.SelectedPiece;
                driver.PlaceSelected();

                // The first picture's save is Baubles.dat, XML of JigsawSaveFileStructure.
                JigsawSaveFileStructure save = ReadSave(driver, "Baubles.dat");
                Assert.Equal(16, save.pieces.Length);
                // Exactly one saved piece is marked placed, and it carries the placed piece's
                // position, sockets and type.
                JigsawPieceFile placed = Assert.Single(save.pieces, saved => saved.placed);
                Assert.Equal(new Vector2(placed.posx, placed.posy), piece.Position);
                Assert.Equal(new Vector4(placed.joinx, placed.joiny, placed.joinz, placed.joinw), piece.Sockets);
                Assert.Equal(piece.TypeOfPiece, placed.piecetype);
                Assert.Equal("Puzzles/Baubles", save.header.imagefilename);
                // The saved time is at least 1 ms and no later than the clock now, since frames
                // ran after the save.
                Assert.InRange(save.header.timeexp, 1, Get<long>(driver.Puzzle, "timeexp"));
                // The saved date is today's date in DateTime's default string form.
                Assert.Equal(DateTime.Now.Date.ToString(), save.header.Date);
            }
        }

        /// <summary>
        /// Reads a save straight from the container folder on disk, without the game.
        /// </summary>
        private static JigsawSaveFileStructure ReadSave(GameDriver driver, string name)
        {
            using (Stream file = File.OpenRead(Path.Combine(driver.ContainerFolder, name)))
            {
                return (JigsawSaveFileStructure)new XmlSerializer(typeof(JigsawSaveFileStructure)).Deserialize(file);
            }
        }

        [Fact]
        public void AnUnfinishedPuzzleIsResumedFromTheLoadMenu()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                driver.StartPuzzle();
                JigsawPiece piece = driver.SelectedPiece;
                driver.PlaceSelected();
                // The time at the save, to compare with the clock after resuming.
                long saved = ReadSave(driver, "Baubles.dat").header.timeexp;
                // Escape and B leave the puzzle for the main menu, where one Down and Enter choose
                // the load menu.
                driver.Press(Keys.Escape);
                driver.Press(Keys.B);
                driver.Press(Keys.Down);
                driver.Press(Keys.Enter);
                // The trial shows the purchase screen first; the marketplace never sells.
                Assert.Equal(4, driver.Screen);
                // In the trial, Enter on the purchase screen leaves it up; B goes on to the load
                // menu.
                driver.Press(Keys.Enter);
                Assert.Equal(4, driver.Screen);
                Assert.True(GamerServices.gamerservices.IsTrialMode);
                driver.Press(Keys.B);
                Assert.Equal(3, driver.Screen);

                LoadMenu menu = Get<LoadMenu>(driver.Game, "loadmenu");
                Assert.Equal(0, Get<int>(menu, "cimage"));
                // One placed piece of sixteen is 6.25 percent, shown as 06%.
                Assert.Equal(new[] { "Easy", "06%" }, Info(menu, 0));
                driver.Press(Keys.Enter);
                Assert.Equal(11, driver.Screen);
                // Playstate 5 is the rebuild of a saved puzzle, and the clock starts from the
                // saved time.
                Assert.Equal(5, Get<int>(driver.Puzzle, "playstate"));
                Assert.Equal(saved, Get<long>(driver.Puzzle, "timeexp"));
                driver.BuildAndBegin();
                JigsawPiece resumed = Assert.Single(driver.Pieces, loaded => loaded.Placed);
                Assert.Equal(piece.Position, resumed.Position);
                Assert.Equal(piece.Sockets, resumed.Sockets);
                // After resuming, the piece in the middle slot has a texture.
                Assert.NotNull(driver.SelectedPiece.MyTexture);
            }
        }

        [Fact]
        public void ASecondPadJoinsOnlyInTheFullVersion()
        {
            using (GameDriver driver = new GameDriver())
            using (VirtualPad pad = new VirtualPad())
            {
                // Player one takes pad two, so the stand-in pad is pad one.
                driver.StartToMainMenu(Keys.D2);
                driver.StartPuzzle();
                // In the trial, Back on the second pad opens the purchase screen; B returns to the
                // puzzle with player two still off.
                pad.Press(VirtualPad.Back, driver);
                Assert.Equal(4, driver.Screen);
                driver.Idle();
                driver.Press(Keys.B);
                Assert.Equal(11, driver.Screen);
                Assert.False(Get<bool>(driver.Puzzle, "playertwoenabled"));
            }
            using (GameDriver driver = new GameDriver(paid: true))
            using (VirtualPad pad = new VirtualPad())
            {
                driver.StartToMainMenu(Keys.D2);
                driver.StartPuzzle();
                // In the full version the same Back joins player two on pad one at once, without
                // the purchase screen.
                pad.Press(VirtualPad.Back, driver);
                Assert.Equal(11, driver.Screen);
                Assert.True(Get<bool>(driver.Puzzle, "playertwoenabled"));
                Assert.Equal(PlayerIndex.One, driver.Puzzle.SetPlayerTwoController);
                float before = Get<Vector2>(driver.Puzzle, "PlayerTwoCursorPosition").X;
                // Holding Right for one 100 ms frame moves player two's cursor to the right.
                driver.Frame(100, Keys.Right);
                Assert.True(Get<Vector2>(driver.Puzzle, "PlayerTwoCursorPosition").X > before);
            }
        }

        [Fact]
        public void TheOtherGamesPanelBrowsesFivePages()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                // Three Downs and Enter open the other-games panel.
                driver.Press(Keys.Down, 3);
                driver.Press(Keys.Enter);
                Assert.Equal(7, driver.Screen);
                Promotions panel = Get<Promotions>(driver.Game, "promotionsscreen");
                // Pages run 0 to 4: Left from 0 wraps to 4 and two Rights wrap on to 1.
                driver.Press(Keys.Left);
                Assert.Equal(4, Get<int>(panel, "displayindex"));
                driver.Press(Keys.Right, 2);
                Assert.Equal(1, Get<int>(panel, "displayindex"));
                driver.Press(Keys.B);
                Assert.Equal(1, driver.Screen);

                // The second constructor takes the caller's font; Update with no player reads any pad.
                Promotions other = new Promotions(driver.Game.Content, driver.Game.Content.Load<SpriteFont>("MainMenu/menu"), Color.White);
                other.Reset();
                GameDriver.Hold(Keys.Right);
                // Each 600 ms Update uses up the panel's input delay without acting; the 20 ms
                // Update that follows reacts to the held key.
                Assert.False(other.Update(600));
                Assert.False(other.Update(20));
                Assert.Equal(1, Get<int>(other, "displayindex"));
                GameDriver.Hold(Keys.B);
                Assert.False(other.Update(600));
                // Update returns true only once B closes the panel.
                Assert.True(other.Update(20));
                SpriteBatch batch = new SpriteBatch(driver.Game.GraphicsDevice);
                batch.Begin();
                // The panel draws with a batch the caller has begun.
                other.Draw(batch);
                batch.End();
            }
        }

        [Fact]
        public void MusicPlaysTheTracksInTurnAtTheSetVolume()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                // The main menu starts the music at index 1.
                Assert.Equal(1, Get<int>(driver.Audio, "musicindex"));
                driver.Press(Keys.Right);
                SoundEffectInstance track = Get<SoundEffectInstance>(driver.Audio, "musicinstance");
                // After one Right the track plays at volume 0.6.
                Assert.Equal(0.6f, track.Volume, 3);
                // The null sound output plays in real time: Track1 lasts three seconds.
                Thread.Sleep(3500);
                // The next track starts after more than 1900 ms and within about 2120 ms of frames
                // once the last one has stopped.
                driver.Idle(1900);
                Assert.Equal(1, Get<int>(driver.Audio, "musicindex"));
                driver.Idle(200);
                driver.Frame(20);
                Assert.Equal(2, Get<int>(driver.Audio, "musicindex"));
                track = Get<SoundEffectInstance>(driver.Audio, "musicinstance");
                // The new track is playing at the same volume.
                Assert.Equal(SoundState.Playing, track.State);
                Assert.Equal(0.6f, track.Volume, 3);
            }
        }

        [Fact]
        public void ABestTimeIsKeptOnlyWhenItBeatsTheStoredOne()
        {
            // Tests SettingsFile on its own, without a game, over a fresh data folder.
            GameDriver.UseDataFolder();
            StorageContainer container = GameDriver.OpenContainer();
            SettingsFile settings = new SettingsFile();
            settings.SDevice = container;
            settings.InitialiseSettings();
            for (int difficulty = 0; difficulty < 4; difficulty++)
            {
                // Each of the four difficulty slots in entry 2 keeps 5000, refuses the slower 6000
                // and takes the faster 4000.
                Assert.True(settings.CheckAndSetFastestTime(2, difficulty, 5000));
                Assert.False(settings.CheckAndSetFastestTime(2, difficulty, 6000));
                Assert.True(settings.CheckAndSetFastestTime(2, difficulty, 4000));
            }
            SettingsFile reloaded = new SettingsFile();
            reloaded.SDevice = container;
            // Reloading shows that each accepted time was written to the settings file.
            Assert.True(reloaded.LoadData("settings"));
            FastestTimeSettingsStrucure times = Get<SettingsFileStructure>(reloaded, "storeddata").fastesttimes[2];
            Assert.Equal(new long[] { 4000, 4000, 4000, 4000 }, new[] { times.Easy, times.Medium, times.Hard, times.Expert });
        }
    }
}
