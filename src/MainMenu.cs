using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

namespace Jigsaw
{
    /// <summary>
    /// Main menu of five items; chosenmenu tells the caller which screen to open and playstate -1
    /// ends this screen.
    /// </summary>
    public class MainMenu : BaseGame
    {
        /*
         * This game stage will have all the menu options on it, display the menu and return to the main game
         * with chosen menu sequence for process.
         */
        //The current menu item we are on 0 to 4 top to bottom
        private int itemindex;

        //Load a font for our menu display
        private SpriteFont menufont;
        private SpriteFont smallfont;

        public override void LoadContent(ContentManager content, string contentrootfolder)
        {
            //Call base method first to setup backgrounds
            base.LoadContent(content, contentrootfolder);

            menufont = content.Load<SpriteFont>(contentrootfolder + "menu");
            smallfont = content.Load<SpriteFont>(contentrootfolder + "smallfont");
        }

        /// <summary>
        /// Each frame waiting out the delay also forces playstate back to 0.
        /// </summary>
        protected override void DoGameUpdate(int timems, ref int chosenmenu, AudioManager soundcontroller)
        {
            //Wait out any controller or keyboard delay
            if (keyboarddelay > 0)
            {
                keyboarddelay -= timems;
                playstate = 0;
                return;
            }

            // Player two is read after player one, so if both choose in one frame player two's
            // choice stands.
            CheckInput(playeronecontroller, ref chosenmenu, soundcontroller);
            if (playertwoenabled)
            {
                //If player two is enabled then allow them control
                //of the menu as well
                CheckInput(playertwocontroller, ref chosenmenu, soundcontroller);
            }
        }

        private void CheckInput(PlayerIndex controller, ref int chosenmenu, AudioManager soundcontroller)
        {
            //Get controls and input
            Vector2 right = GetControllerMoveRight(controller);
            Vector2 left = GetControllerMoveLeft(controller);

            //Check Right and Left analogue sticks for going down
            if (right.Y > 0.5 || left.Y > 0.5)
            {
                //Go to next item
                itemindex++;
                // Clamped rather than wrapped: pushing down on Exit stays on Exit.
                if (itemindex > 4)
                {
                    itemindex = 4;
                }
                // Also sets the delay so one stick push moves only one item.
                keyboarddelay = 250;
                soundcontroller.PlayLightClick();
            }

            //Check Right and Left analogue sticks for going up
            if (right.Y < -0.5 || left.Y < -0.5)
            {
                //Go to previous item
                itemindex--;
                // Clamped so pushing up on the first item stays there.
                if (itemindex < 0)
                {
                    itemindex = 0;
                }
                keyboarddelay = 250;
                soundcontroller.PlayLightClick();
            }

            //Volume increase or decrease
            if (IsKeyDown(controller, Buttons.DPadLeft, Keys.Left))
            {
                // Volume keys are checked with no upper or lower limit here; any limit is left to
                // the audio manager.
                soundcontroller.DecreaseVolume();
                keyboarddelay = 250;
            }

            if (IsKeyDown(controller, Buttons.DPadRight, Keys.Right))
            {
                soundcontroller.IncreaseVolume();
                keyboarddelay = 250;
            }

            //Check for the A button this means select item option
            if (IsKeyDown(controller, Buttons.A, Keys.Enter))
            {
                //Inform program which option was chosen and to exit back to main config screen
                switch (itemindex)
                {
                    case 0:
                        //Start new game set up screen
                        chosenmenu = 2;
                        playstate = -1;
                        soundcontroller.PlayHeavyClick();
                        break;
                    case 1:
                        //Load game set up screen
                        chosenmenu = 1;
                        playstate = -1;
                        soundcontroller.PlayHeavyClick();
                        break;
                    case 2:
                        //Screen setup
                        chosenmenu = 3;
                        playstate = -1;
                        soundcontroller.PlayHeavyClick();
                        break;
                    case 3:
                        //Promotions Menu
                        chosenmenu = 4;
                        playstate = -1;
                        soundcontroller.PlayHeavyClick();
                        break;
                    case 4:
                        //Quit game no changes
                        chosenmenu = -1;
                        playstate = -1;
                        soundcontroller.PlayHeavyClick();
                        break;
                }
            }
        }

        public override void Draw(SpriteBatch spritebatch, AudioManager audio)
        {
            //Draw background first
            base.Draw(spritebatch);

            //Menu display first
            //Start New Game
            Vector2 pos;
            if (itemindex == 0)
            {
                pos = menufont.MeasureString("Start New Puzzle");
                // Each item is centred on x 640 and placed 50 pixels below the last, starting 50
                // below screen centre.
                spritebatch.DrawString(menufont, "Start New Puzzle", new Vector2(640 - (pos.X / 2), (360 - (pos.Y / 2)) + 50), Color.Yellow);
            }
            else
            {
                pos = menufont.MeasureString("Start New Puzzle");
                spritebatch.DrawString(menufont, "Start New Puzzle", new Vector2(640 - (pos.X / 2), (360 - (pos.Y / 2)) + 50), Color.White);
            }
            //Load Game
            if (itemindex == 1)
            {
                pos = menufont.MeasureString("Load Puzzle");
                spritebatch.DrawString(menufont, "Load Puzzle", new Vector2(640 - (pos.X / 2), (360 - (pos.Y / 2)) + 100), Color.Yellow);
            }
            else
            {
                pos = menufont.MeasureString("Load Puzzle");
                spritebatch.DrawString(menufont, "Load Puzzle", new Vector2(640 - (pos.X / 2), (360 - (pos.Y / 2)) + 100), Color.White);
            }
            //Screen setup
            if (itemindex == 2)
            {
                pos = menufont.MeasureString("Screen Setup");
                spritebatch.DrawString(menufont, "Screen Setup", new Vector2(640 - (pos.X / 2), (360 - (pos.Y / 2)) + 150), Color.Yellow);
            }
            else
            {
                pos = menufont.MeasureString("Screen Setup");
                spritebatch.DrawString(menufont, "Screen Setup", new Vector2(640 - (pos.X / 2), (360 - (pos.Y / 2)) + 150), Color.White);
            }
            //Promotions
            if (itemindex == 3)
            {
                pos = menufont.MeasureString("Other Games");
                spritebatch.DrawString(menufont, "Other Games", new Vector2(640 - (pos.X / 2), (360 - (pos.Y / 2)) + 200), Color.Yellow);
            }
            else
            {
                pos = menufont.MeasureString("Other Games");
                spritebatch.DrawString(menufont, "Other Games", new Vector2(640 - (pos.X / 2), (360 - (pos.Y / 2)) + 200), Color.White);
            }
            //Exit Game
            if (itemindex == 4)
            {
                pos = menufont.MeasureString("Exit");
                spritebatch.DrawString(menufont, "Exit", new Vector2(640 - (pos.X / 2), (360 - (pos.Y / 2)) + 250), Color.Yellow);
            }
            else
            {
                pos = menufont.MeasureString("Exit");
                spritebatch.DrawString(menufont, "Exit", new Vector2(640 - (pos.X / 2), (360 - (pos.Y / 2)) + 250), Color.White);
            }
            //If we are in full mode then show thank you.
            if (GamerServices.gamerservices.IsTrialMode == false)
            {
                // Shown only in the full version; trial players see no thank-you text.
                spritebatch.DrawString(menufont, "Thank You", new Vector2(100, 450), new Color(33, 154, 0));
                spritebatch.DrawString(menufont, "For Purchasing", new Vector2(100, 480), new Color(33, 154, 0));
                spritebatch.DrawString(menufont, "This Game", new Vector2(100, 510), new Color(33, 154, 0));
            }


            //Draw controls as well
            pos = smallfont.MeasureString("Music Volume");
            spritebatch.DrawString(smallfont, "Music Volume", new Vector2(1150 - (pos.X / 2), 450), new Color(33, 154, 0));

            // The format "##0" rounds to a whole number and still prints 0 for zero volume.
            pos = smallfont.MeasureString(audio.Volume.ToString("##0") + "%");
            spritebatch.DrawString(smallfont, audio.Volume.ToString("##0") + "%", new Vector2(1150 - (pos.X / 2), 470), new Color(33, 154, 0));

            pos = smallfont.MeasureString("DPad Left/Right");
            spritebatch.DrawString(smallfont, "DPad Left/Right", new Vector2(1150 - (pos.X / 2), 490), new Color(33, 154, 0));

            pos = smallfont.MeasureString("To Change");
            spritebatch.DrawString(smallfont, "To Change", new Vector2(1150 - (pos.X / 2), 510), new Color(33, 154, 0));
        }

        public override void Reset()
        {
            base.Reset();
            // Returning to the menu always starts the highlight on the first item.
            itemindex = 0;
        }
    }
}
