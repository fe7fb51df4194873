/*
 * Checks the game's rules directly: fixed 5 ms update steps, save round trips and failed loads,
 * which saves the load menu offers, piece types and rotation, screen size limits, puzzle play
 * states and the clock text. Most tests drive a GameDriver frame by frame with key presses and
 * read private fields by name through its Get helper, so renaming a field such as timeout or
 * playstate breaks them. Save tests write through SaveFile into the container from
 * GameDriver.OpenContainer, and the load menu lists whatever that container holds when it opens.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;
using static Jigsaw.Tests.GameDriver;

namespace Jigsaw.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void UpdatesRunInFiveMillisecondStepsAndCarryTheRest()
        {
            LogoScreen logo = new LogoScreen();
            logo.Reset();
            // 17 ms makes three 5 ms steps, adding 15 to timeout and carrying 2 ms; Update returns
            // false here.
            Assert.False(logo.Update(17, null));
            Assert.Equal(15, Get<int>(logo, "timeout"));
            Assert.Equal(2, Get<long>(logo, "lastframeexcess"));
            // The carried 2 ms joins the new 17 to make 19, so three more steps bring timeout to
            // 30 and leave 4 ms.
            logo.Update(17, null);
            Assert.Equal(30, Get<int>(logo, "timeout"));
            Assert.Equal(4, Get<long>(logo, "lastframeexcess"));
            // Exactly five carried milliseconds wait for the next frame.
            logo.Update(1, null);
            Assert.Equal(30, Get<int>(logo, "timeout"));
            Assert.Equal(5, Get<long>(logo, "lastframeexcess"));
        }

        [Fact]
        public void ASaveLoadsBackAsItWasSavedAndABadOneDoesNot()
        {
            GameDriver.UseDataFolder();
            StorageContainer container = GameDriver.OpenContainer();
            JigsawPiece piece = new JigsawPiece();
            // The fractional position is there to show what loading does to fractions, and Placed
            // is set after CreatePiece.
            piece.CreatePiece(null, new Vector2(12.7f, 3.9f), new Vector4(0, 1, 2, 0), 0);
            piece.Placed = true;
            SaveFile saver = new SaveFile();
            saver.SDevice = container;
            // The second piece is left at its defaults, so it loads back unplaced.
            saver.SetSaveData(new[] { piece, new JigsawPiece() });
            saver.SetHeaderData(65000, "Puzzles/Santa");
            saver.SaveData("Santa");

            JigsawPiece[] pieces = null;
            long time = 0;
            string image = null;
            string date = null;
            Assert.True(saver.LoadData("Santa", ref pieces, ref time, ref image, ref date));
            Assert.Equal(2, pieces.Length);
            // Positions come back as whole numbers: 12.7 and 3.9 load as 12 and 3, cut off rather
            // than rounded.
            Assert.Equal(new Vector2(12, 3), pieces[0].Position);
            Assert.True(pieces[0].Placed);
            Assert.False(pieces[1].Placed);
            Assert.Equal(piece.Sockets, pieces[0].Sockets);
            Assert.Equal(piece.TypeOfPiece, pieces[0].TypeOfPiece);
            Assert.Equal(65000, time);
            Assert.Equal("Puzzles/Santa", image);
            Assert.Equal(DateTime.Now.Date.ToString(), date);

            // A missing or unreadable save fails and leaves what it was given.
            using (Stream file = container.OpenFile("Candles.dat", FileMode.Create))
            {
                // A one-byte file exists under the name but cannot be read as a save.
                file.WriteByte(1);
            }
            Assert.False(saver.LoadData("Candles", ref pieces, ref time, ref image, ref date));
            Assert.False(saver.LoadData("Panels", ref pieces, ref time, ref image, ref date));
            // The time of 65000 from the earlier good load survives both failed loads.
            Assert.Equal(65000, time);
            // A SaveFile whose SDevice was never set cannot load even a name that exists.
            SaveFile nowhere = new SaveFile();
            Assert.False(nowhere.LoadData("Santa", ref pieces, ref time, ref image, ref date));
        }

        [Fact]
        public void TheLoadMenuOffersOnlyUnfinishedSaves()
        {
            using (GameDriver driver = new GameDriver(paid: true))
            {
                StorageContainer container = GameDriver.OpenContainer();
                // Candles has 1 of 64 pieces placed, Santa none of 169 and XmasTree all 16, so
                // only Candles and Santa are unfinished; Panels cannot be read.
                Save(container, "Candles", 64, 1);
                Save(container, "Santa", 169, 0);
                Save(container, "XmasTree", 16, 16);
                using (Stream file = container.OpenFile("Panels.dat", FileMode.Create))
                {
                    file.WriteByte(1);
                }
                driver.StartToMainMenu();
                driver.Press(Keys.Down);
                driver.Press(Keys.Enter);
                // The full version goes straight to the load menu.
                Assert.Equal(3, driver.Screen);
                LoadMenu menu = Get<LoadMenu>(driver.Game, "loadmenu");
                // The menu opens on cimage 1; 1 of 64 placed is about 1.6% and shows as 02%.
                Assert.Equal(1, Get<int>(menu, "cimage"));
                Assert.Equal(new[] { "Medium", "02%" }, Info(menu, 1));
                driver.Press(Keys.Right);
                Assert.Equal(5, Get<int>(menu, "cimage"));
                Assert.Equal(new[] { "Hard", "00%" }, Info(menu, 5));
                // Right from the last offered save wraps to the first and Left wraps back, so the
                // finished and unreadable saves are never landed on.
                driver.Press(Keys.Right);
                Assert.Equal(1, Get<int>(menu, "cimage"));
                driver.Press(Keys.Left);
                Assert.Equal(5, Get<int>(menu, "cimage"));
                // B leaves the load menu for screen 1.
                driver.Press(Keys.B);
                Assert.Equal(1, driver.Screen);
            }
        }

        /// <summary>
        /// Writes count default pieces, marking only the first placed ones as Placed, with a time
        /// of 1000 and an image path built from the name.
        /// </summary>
        private static void Save(StorageContainer container, string name, int count, int placed)
        {
            JigsawPiece[] pieces = new JigsawPiece[count];
            for (int n = 0; n < count; n++)
            {
                pieces[n] = new JigsawPiece();
                pieces[n].Placed = n < placed;
            }
            SaveFile saver = new SaveFile();
            saver.SDevice = container;
            saver.SetSaveData(pieces);
            saver.SetHeaderData(1000, "Puzzles/" + name);
            saver.SaveData(name);
        }

        [Fact]
        public void WithNothingSavedTheLoadMenuGoesBack()
        {
            using (GameDriver driver = new GameDriver(paid: true))
            {
                driver.StartToMainMenu();
                driver.Press(Keys.Down);
                driver.Press(Keys.Enter);
                Assert.Equal(3, driver.Screen);
                // With an empty container the menu reports no files, so Enter just returns to
                // screen 1.
                Assert.False(Get<LoadMenu>(driver.Game, "loadmenu").LoadFilesAvailable);
                driver.Press(Keys.Enter);
                Assert.Equal(1, driver.Screen);
            }
        }

        [Fact]
        public void APieceTypeCountsItsFlatSidesAndEachPlayerTurnsItApart()
        {
            JigsawPiece piece = new JigsawPiece();
            // The last argument 3 reads back as 270 degrees; sockets with two zero sides give type
            // 0, one zero side gives 1 and none gives 2.
            piece.CreatePiece(null, Vector2.Zero, new Vector4(0, 1, 2, 0), 3);
            Assert.Equal(0, piece.TypeOfPiece);
            piece.CreatePiece(null, Vector2.Zero, new Vector4(0, 1, 2, 1), 3);
            Assert.Equal(1, piece.TypeOfPiece);
            piece.CreatePiece(null, Vector2.Zero, new Vector4(2, 1, 2, 1), 3);
            Assert.Equal(2, piece.TypeOfPiece);

            Assert.Equal(270, piece.GetRotationDegreesOne);
            // Turning right from 270 wraps to 0 rather than reaching 360.
            piece.RotateRightOne();
            Assert.Equal(0, piece.GetRotationDegreesOne);
            piece.RotateLeftOne();
            Assert.Equal(270, piece.GetRotationDegreesOne);
            // Player two's turn changes only player two's angle, so player one stays at 270.
            piece.RotateLeftTwo();
            Assert.Equal(180, piece.GetRotationDegreesTwo);
            Assert.Equal(270, piece.GetRotationDegreesOne);
        }

        [Fact]
        public void TheScreenSizeStaysBetweenHalfAndFullSize()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.Start();
                ScreenSize screen = Get<ScreenSize>(driver.Game, "screensizesetting");
                // Eight long frames of Left press past the lower limit, which holds at 0.5; eight
                // of Right stop at 1.0.
                for (int n = 0; n < 8; n++)
                {
                    driver.Frame(999, Keys.Left);
                }
                Assert.Equal(0.5f, screen.GetScreenSizeMod);
                for (int n = 0; n < 8; n++)
                {
                    driver.Frame(999, Keys.Right);
                }
                Assert.Equal(1.0f, screen.GetScreenSizeMod);
            }
        }

        [Fact]
        public void TheStripScrollsAndTheSolvedViewAndQuitScreenHoldTheGame()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartToMainMenu();
                driver.StartPuzzle();
                JigsawPiece first = driver.SelectedPiece;
                // W at the first piece keeps the selection there; S moves it to the second piece
                // and W brings it back.
                driver.Press(Keys.W);
                Assert.Same(first, driver.SelectedPiece);
                driver.Press(Keys.S);
                Assert.Same(driver.Pieces[1], driver.SelectedPiece);
                driver.Press(Keys.W);
                Assert.Same(first, driver.SelectedPiece);

                // Holding Space gives playstate 3, and a frame without it returns to 0.
                driver.Frame(20, Keys.Space);
                Assert.Equal(3, Get<int>(driver.Puzzle, "playstate"));
                driver.Frame(20);
                Assert.Equal(0, Get<int>(driver.Puzzle, "playstate"));

                driver.Press(Keys.Escape);
                Assert.Equal(2, Get<int>(driver.Puzzle, "playstate"));
                // The time is read on the quit screen so the check below can show it does not
                // advance while volume is changed there.
                long time = Get<long>(driver.Puzzle, "timeexp");
                driver.Press(Keys.Right);
                // Right on the quit screen sets the volume to 60, compared to one decimal place.
                Assert.Equal(60, driver.Audio.Volume, 1);
                Assert.Equal(time, Get<long>(driver.Puzzle, "timeexp"));
                // Enter resumes play at state 0; Escape then B leaves for screen 1.
                driver.Press(Keys.Enter);
                Assert.Equal(0, Get<int>(driver.Puzzle, "playstate"));
                driver.Press(Keys.Escape);
                driver.Press(Keys.B);
                Assert.Equal(1, driver.Screen);
            }
        }

        [Fact]
        public void TheClockShowsHoursMinutesAndSeconds()
        {
            // ConvertToTimeString is a private instance method, so it is found by reflection and
            // called on a new JigsawGame.
            MethodInfo convert = typeof(JigsawGame).GetMethod("ConvertToTimeString", BindingFlags.NonPublic | BindingFlags.Instance);
            // 3725000 ms is 3725 s, which is 1 h, 2 min and 5 s.
            Assert.Equal("01:02:05", convert.Invoke(new JigsawGame(), new object[] { 3725000L }));
            // 360059999 ms drops its 999 ms to give 360059 s, or 100 h 0 min 59 s; the hours take
            // a third digit rather than wrapping.
            Assert.Equal("100:00:59", convert.Invoke(new JigsawGame(), new object[] { 360059999L }));
        }
    }
}
