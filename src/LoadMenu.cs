/*
 * Shows a menu for resuming an unfinished saved jigsaw, one picture at a time. Reset rebuilds a
 * 15-slot table by reading each puzzle's save file from the storage container given through
 * SetStorage, then selects the first slot holding an unfinished save. Stick input from player one,
 * and from player two when enabled, steps through the slots and skips empty ones. Enter/A or B
 * ends the menu by writing the chosen slot or -1 into chosenmenu. Pictures and saves are listed in
 * the same order, so one slot index picks both.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Jigsaw
{
    public class LoadMenu : BaseGame
    {
        /// <summary>
        /// One picture per slot, in the same order as the save names used by
        /// CheckForAvailableLoads.
        /// </summary>
        Texture2D[] jigsaws;
        LoadInfo[] loadfileavailable;
        /// <summary>
        /// Selected slot index; it only points at a real save while LoadFilesAvailable is true.
        /// </summary>
        int cimage;
        SpriteFont font;

        StorageContainer storagedevice;
        public StorageContainer SetStorage { set { storagedevice = value; } }

        // Returns false if no saved games to display
        public bool LoadFilesAvailable
        {
            // True when at least one slot holds an unfinished save. It reads the table built by
            // CheckForAvailableLoads, so that must run before this, Draw or any move; Reset does
            // it.
            get
            {
                for (int a = 0; a < loadfileavailable.Count(); a++)
                {
                    if (loadfileavailable[a].LoadAvailable)
                        return true;
                }

                return false;
            }
        }

        // Loads all the required graphics
        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content, string contentrootfolder)
        {
            base.LoadContent(content, contentrootfolder);
            font = content.Load<SpriteFont>(contentrootfolder + "font");

            // Create and load all 15 jigsaws
            jigsaws = new Texture2D[15];

            jigsaws[0] = content.Load<Texture2D>("Puzzles/Baubles");
            jigsaws[1] = content.Load<Texture2D>("Puzzles/Candles");
            jigsaws[2] = content.Load<Texture2D>("Puzzles/ColorfulBaubles");
            jigsaws[3] = content.Load<Texture2D>("Puzzles/Panels");
            jigsaws[4] = content.Load<Texture2D>("Puzzles/Reindeer");
            jigsaws[5] = content.Load<Texture2D>("Puzzles/Santa");
            jigsaws[6] = content.Load<Texture2D>("Puzzles/SantaStar");
            jigsaws[7] = content.Load<Texture2D>("Puzzles/SimpleSnowman");
            jigsaws[8] = content.Load<Texture2D>("Puzzles/Sleigh");
            jigsaws[9] = content.Load<Texture2D>("Puzzles/SleighRide");
            jigsaws[10] = content.Load<Texture2D>("Puzzles/SnowGlobe");
            jigsaws[11] = content.Load<Texture2D>("Puzzles/SnowmanBlue");
            jigsaws[12] = content.Load<Texture2D>("Puzzles/SnowmanFamily");
            jigsaws[13] = content.Load<Texture2D>("Puzzles/TreeOnAHill");
            jigsaws[14] = content.Load<Texture2D>("Puzzles/XmasTree");
        }

        // Loads the info about a saved game for this jigsaw
        public void LoadSavedInfo(int index, string filename, StorageContainer storagedir)
        {
            // SaveFile appends .dat to the name and returns false when no storage is set, the file
            // is missing or reading throws; a false result leaves the slot unavailable.
            SaveFile saver = new SaveFile();

            JigsawPiece[] pieces = null;
            long time = 0;
            string imgfilename = String.Empty;
            string datelastopened = String.Empty;

            saver.SDevice = storagedir;

            // A successful load can still mark the slot unavailable if every piece is already
            // placed.
            if (saver.LoadData(filename, ref pieces, ref time, ref imgfilename, ref datelastopened))
                loadfileavailable[index].SetLoadedInfo(pieces, datelastopened, time);
            else
                loadfileavailable[index].LoadAvailable = false;
        }

        // Determines availability of each of the 15 load games
        public void CheckForAvailableLoads(StorageContainer storagedevice)
        {
            // A fresh array starts every slot unavailable. Each call below then fills one slot,
            // with indices matching the order of the jigsaws array.
            loadfileavailable = new LoadInfo[15];

            LoadSavedInfo(0, "Baubles", storagedevice);
            LoadSavedInfo(1, "Candles", storagedevice);
            LoadSavedInfo(2, "ColorfulBaubles", storagedevice);
            LoadSavedInfo(3, "Panels", storagedevice);
            LoadSavedInfo(4, "Reindeer", storagedevice);
            LoadSavedInfo(5, "Santa", storagedevice);
            LoadSavedInfo(6, "SantaStar", storagedevice);
            LoadSavedInfo(7, "SimpleSnowman", storagedevice);
            LoadSavedInfo(8, "Sleigh", storagedevice);
            LoadSavedInfo(9, "SleighRide", storagedevice);
            LoadSavedInfo(10, "SnowGlobe", storagedevice);
            LoadSavedInfo(11, "SnowmanBlue", storagedevice);
            LoadSavedInfo(12, "SnowmanFamily", storagedevice);
            LoadSavedInfo(13, "TreeOnAHill", storagedevice);
            LoadSavedInfo(14, "XmasTree", storagedevice);
        }

        // Sets up the game...
        public override void Reset()
        {
            base.Reset();
            cimage = 0;

            CheckForAvailableLoads(storagedevice);

            if (LoadFilesAvailable)
            {
                // Starting at -1 makes MoveToNextImage try index 0 first, so it lands on the
                // lowest available slot. With no slot available, cimage stays 0 and Draw shows no
                // picture.
                cimage = -1;
                MoveToNextImage();
            }
        }

        // Moves the currently selected jigsaw forwards
        void MoveToNextImage()
        {
            if (!LoadFilesAvailable)
                return;

            int newimage = cimage;

            // The loop ends because LoadFilesAvailable guaranteed an available slot, which is
            // reached within 15 steps. With slots 3 and 9 available and cimage 9, it tries 10 to
            // 14, wraps to 0 and stops at 3. With one slot available it returns to that same slot.
            do
            {
                newimage++;

                if (newimage > 14)
                    newimage = 0;

            } while (loadfileavailable[newimage].LoadAvailable == false);

            cimage = newimage;
        }

        // Moves the currently selected jigsaw backwards
        void MoveToPrevImage()
        {
            if (!LoadFilesAvailable)
                return;

            int newimage = cimage;

            // Mirror of MoveToNextImage: from slot 3, with slots 3 and 9 available, it tries 2, 1
            // and 0, wraps to 14 and counts down to 9.
            do
            {
                newimage--;

                if (newimage < 0)
                    newimage = 14;

            } while (loadfileavailable[newimage].LoadAvailable == false);

            cimage = newimage;
        }

        // Does the update for the game...
        protected override void DoGameUpdate(int timems, ref int chosenmenu, AudioManager soundcontroller)
        {
            base.DoGameUpdate(timems, ref chosenmenu, soundcontroller);

            // While the input delay from the base class is positive, each update only counts it
            // down by the elapsed time. As a result, one held push moves the selection once per
            // 500 ms rather than every frame.
            if (keyboarddelay > 0)
            {
                keyboarddelay -= timems;
                return;
            }

            CheckPlayerInput(playeronecontroller, ref chosenmenu, soundcontroller);

            // Only allow play two if it's enabled!
            if (playertwoenabled)
                CheckPlayerInput(playertwocontroller, ref chosenmenu, soundcontroller);
        }

        // Checks the specified player for input
        void CheckPlayerInput(PlayerIndex controller, ref int chosenmenu, AudioManager soundcontroller)
        {
            Vector2 tmpmove = GetControllerMoveLeft(controller);

            // Either stick moves the selection when its X goes past ±0.5, with right going forward
            // and left going back. The four checks are separate, so both sticks pushed right in
            // the same update move two slots.
            if (tmpmove.X > 0.5f)
            {
                MoveToNextImage();
                keyboarddelay = 500;

                soundcontroller.PlayLightClick();
            }
            if (tmpmove.X < -0.5f)
            {
                MoveToPrevImage();
                keyboarddelay = 500;

                soundcontroller.PlayLightClick();
            }

            tmpmove = GetControllerMoveRight(controller);

            if (tmpmove.X > 0.5f)
            {
                MoveToNextImage();
                keyboarddelay = 500;

                soundcontroller.PlayLightClick();
            }
            if (tmpmove.X < -0.5f)
            {
                MoveToPrevImage();
                keyboarddelay = 500;

                soundcontroller.PlayLightClick();
            }

            // Confirm returns the selected slot through chosenmenu, or -1 when there is nothing to
            // resume. Both this and B set playstate to -1 and differ only in chosenmenu and the
            // sound.
            if (IsKeyDown(controller, Buttons.A, Keys.Enter))
            {
                if (LoadFilesAvailable)
                    chosenmenu = cimage;
                else
                    chosenmenu = -1;

                playstate = -1;

                soundcontroller.PlayHeavyClick();
            }
            if (IsKeyDown(controller, Buttons.B, Keys.B))
            {
                chosenmenu = -1;
                playstate = -1;

                soundcontroller.PlayNoClick();
            }
        } 

        // Shows a single option menu...
        public override void Draw(SpriteBatch spritebatch)
        {
            base.Draw(spritebatch);

            if (LoadFilesAvailable)
            {
                // Takes the top-left 400×400 pixels of the picture and scales them into a 500×500
                // box.
                Rectangle picpos = new Rectangle(0, 0, 400, 400);
                Rectangle dest = new Rectangle(390, 110, 500, 500);

                spritebatch.Draw(jigsaws[cimage], dest, picpos, Color.White);

                spritebatch.DrawString(font, "Difficulty:", new Vector2(900.0f, 200.0f), Color.Yellow);
                // The difficulty word is centred on x = 1175, so a word measuring 120 pixels wide
                // starts at 1115.
                Vector2 strsize = font.MeasureString(loadfileavailable[cimage].DifficultyLevel);
                spritebatch.DrawString(font, loadfileavailable[cimage].DifficultyLevel, new Vector2(1175 - strsize.X / 2.0f, 200.0f), Color.Yellow);

                spritebatch.DrawString(font, "Progress: ", new Vector2(900.0f, 250.0f), Color.Yellow);
                spritebatch.DrawString(font, loadfileavailable[cimage].PercentageCompleted, new Vector2(1150, 250.0f), Color.Yellow);                
            }
        }

        // Structure containing info about the saved game
        struct LoadInfo
        {
            string Date;
            float percentagecomplete;
            long timeexp;

            int difficulty; // 0=easy, 1=medium, 2=hard
            bool available;

            public string DateLastPlayed { get { return Date; } }

            // Gets the percentage complete as a string, with 00% - 99% for the three digit (X2 3 character string)
            public string PercentageCompleted { get { return percentagecomplete.ToString("00") + "%"; } }

            /// <summary>
            /// Any value other than 1 or 2 reads as Easy, including the default 0 of a slot that
            /// was never filled.
            /// </summary>
            public string DifficultyLevel { get 
            {
                if (difficulty == 1)
                    return "Medium";
                else if (difficulty == 2)
                    return "Hard";
                else
                    return "Easy";            
            } }

            public bool LoadAvailable
            {
                get { return available; }
                set { available = value; }
            }

            // Loads up the info pertaining to the load file, No access to the Xna Storage for file loading
            // so get the jigsaw pieces indirectly
            public void SetLoadedInfo(JigsawPiece[] pieces, string filedate, long timeexp)
            {
                // Called only after SaveFile.LoadData succeeded. Difficulty is not read from the
                // file and is inferred from the piece count below.
                Date = filedate;

                // Get the percentage complete
                int completedpieces = 0;

                // Count completed pieces...
                for (int a = 0; a < pieces.Count(); a++)
                {
                    if (pieces[a].Placed)
                        completedpieces++;
                }
                this.timeexp = timeexp;

                // Every piece counts equally, so 64 pieces with 16 placed gives 100/64 × 16 = 25,
                // shown as "25%". Difficulty then comes from the truncated square root of the
                // piece count. 64 pieces gives 8 and Medium, 169 gives 13 and Hard, and any other
                // count, such as 100 giving 10, is Easy. An empty array has 0 placed of 0, so the
                // slot ends up unavailable.
                percentagecomplete = 100.0f / pieces.Count() * completedpieces;

                // Work out the difficulty from the square root of the number of pieces
                int line = (int)Math.Sqrt(pieces.Count());

                // Medium
                if (line == 8)
                    difficulty = 1;
                else if (line == 13)
                    difficulty = 2;
                else
                    difficulty = 0;

                // Completed jigsaw (percentage complete = 100.0f) = not available any more
                if (completedpieces == pieces.Count())
                    available = false;
                else
                    available = true;
            }
        }
    }
}
