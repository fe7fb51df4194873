/*
 * Runs a paged showcase screen. Construction loads a background, a font and five entries, each
 * made of a main image, a matching qrtextures image and a list of description lines, all kept at
 * the same index in three parallel collections. Update reads gamepad and keyboard input to move
 * displayindex forward or back with wraparound, or returns true to tell the caller to leave, and
 * Draw renders the entry at displayindex. A single keyboarddelay countdown throttles input after
 * each page change and after Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Promotions_Panel
{
    public class Promotions
    {
        /*
         * All the images for the Promotions using Santa Dash 2
         */
        private Texture2D[] promotions;
        /// <summary>
        /// Parallel to promotions and descriptions: index i of each belongs to the same entry, so
        /// all three must grow together.
        /// </summary>
        private Texture2D[] qrtextures;
        /// <summary>
        /// One list of lines per entry; the lists may differ in length, four or five lines here.
        /// </summary>
        private List<List<string>> descriptions;
        private Texture2D background;

        /// <summary>
        /// Current page, kept within 0 to promotions.Length - 1 by the wrap checks in both Update
        /// overloads.
        /// </summary>
        private int displayindex;
        private SpriteFont font;
        private Color fontcolor;



        /// <summary>
        /// Milliseconds left before input is read again; no constructor sets it, so it starts at 0
        /// and the first Update reads input at once unless Reset ran first.
        /// </summary>
        private int keyboarddelay;

        /// <summary>
        /// Uses a caller-supplied font; otherwise the same as the other constructor.
        /// </summary>
        public Promotions(ContentManager content, SpriteFont font, Color fontcolor)
        {
            //Load template background
            background = content.Load<Texture2D>("Promotions/Template");
            displayindex = 0;
            this.font = font;
            this.fontcolor = fontcolor;
            CreatePromotions(content);
        }

        /// <summary>
        /// Loads its own font; both constructors end with CreatePromotions, since Draw indexes the
        /// collections it fills.
        /// </summary>
        public Promotions(ContentManager content, Color fontcolor)
        {
            //Load template background
            background = content.Load<Texture2D>("Promotions/Template");
            displayindex = 0;
            //Load font       
            font = content.Load<SpriteFont>("Promotions/Font");
            this.fontcolor = fontcolor;
            CreatePromotions(content);
        }

        /// <summary>
        /// The array size of 5 must match the number of descriptions.Add calls, because Draw
        /// indexes descriptions by displayindex and would throw if a list were missing.
        /// </summary>
        private void CreatePromotions(ContentManager content)
        {
            //Load all promotions here
            promotions = new Texture2D[5];
            qrtextures = new Texture2D[5];
            descriptions = new List<List<string>>();

            //Setup Santa Dash Promo
            promotions[0] = content.Load<Texture2D>("Promotions/SantaDashII");
            qrtextures[0] = content.Load<Texture2D>("Promotions/SantaDashIIQR");
            List<string> desc = new List<string>();
            desc.Add("Help Santa Deliver The Presents This Xmas");
            desc.Add("Three Funky Christmas Tracks");
            desc.Add("Two Single Player Game Modes");
            desc.Add("Two Multiplayer Game Modes For Up To 4 Players");
            descriptions.Add(desc);

            //Setup Alien Siege Promo
            promotions[1] = content.Load<Texture2D>("Promotions/AlienSiege");
            qrtextures[1] = content.Load<Texture2D>("Promotions/ASiegeQR");
            desc = new List<string>();
            desc.Add("Defend Your Cities From Alien Invasion");
            desc.Add("Two Player Cooperative Play");
            desc.Add("3 Difficulty Modes");
            desc.Add("Four Different Worlds To Defend");
            desc.Add("Upgrade Your Weapons To Enhance Your Defences");
            descriptions.Add(desc);

            //Setup Jigsaw Jam
            promotions[2] = content.Load<Texture2D>("Promotions/JJ");
            qrtextures[2] = content.Load<Texture2D>("Promotions/JJQR");
            desc = new List<string>();
            desc.Add("21 Different Puzzles");
            desc.Add("Two Player Cooperative Play");
            desc.Add("3 Difficulty Modes");
            desc.Add("Load Old Jigsaws To Resume Where You Left Off");
            descriptions.Add(desc);

            //Setup Spaceman Spot
            promotions[3] = content.Load<Texture2D>("Promotions/Spaceman");
            qrtextures[3] = content.Load<Texture2D>("Promotions/SpacemanQR");
            desc = new List<string>();
            desc.Add("Game Designed For Young Kids");
            desc.Add("Three Different Mini Games To Play");
            desc.Add("Maths Game With 3 Difficulty Levels");
            desc.Add("10 Spot The Difference Games To Play");
            desc.Add("Ten Jigsaws To Complete");
            descriptions.Add(desc);

            //Setup Starbeam
            promotions[4] = content.Load<Texture2D>("Promotions/Starbeam");
            qrtextures[4] = content.Load<Texture2D>("Promotions/StarbeamQR");
            desc = new List<string>();
            desc.Add("Protect The Human Race From Alien Invasion");
            desc.Add("Four Different Levels With 3 Rounds Each");
            desc.Add("Unique Worlds With Natural Hazards");
            desc.Add("Five Unique Enemies To Defeat");
            descriptions.Add(desc);

        }

        public void Draw(SpriteBatch spritebatch)
        {
            // The background is copied one to one from a 1280x720 region into the full 1280x720
            // screen area, with no scaling.
            Rectangle source = new Rectangle(0, 0, 1280, 720);
            Rectangle dest = new Rectangle(0, 0, 1280, 720);

            //Draw background
            spritebatch.Draw(background, dest, source, Color.White);

            //Now draw our promotional image
            source = new Rectangle(0, 0, promotions[displayindex].Width, promotions[displayindex].Height);
            // The whole promotion image is scaled into a 373x500 box at (128, 72), whatever its
            // own size.
            dest = new Rectangle(128, 72, 373, 500);
            spritebatch.Draw(promotions[displayindex], dest, source, Color.White);

            //Now draw the qr code
            source = new Rectangle(0, 0, qrtextures[displayindex].Width, qrtextures[displayindex].Height);
            // The qrtextures image is likewise scaled into a 150x150 square at (1000, 450).
            dest = new Rectangle(1000, 450, 150, 150);
            spritebatch.Draw(qrtextures[displayindex], dest, source, Color.White);

            //Now draw description
            for (int i = 0; i < descriptions[displayindex].Count(); i++)
            {
                // Lines sit 50 pixels apart from y = 150, so a five-line entry puts its last line
                // at y = 350, well above the page counter at y = 560.
                spritebatch.DrawString(font, descriptions[displayindex][i], new Vector2(550, 150 + (i * 50)), fontcolor);
            }

            //Now draw instructions
            Vector2 Instructions = font.MeasureString("Use Thumbsticks To See More Or Press B To Return To Main Menu");
            // Centred horizontally: x is 640 minus half the measured width, so a string 600 pixels
            // wide starts at x = 340.
            spritebatch.DrawString(font, "Use Thumbsticks To See More Or Press B To Return To Main Menu", new Vector2(1280 / 2 - Instructions.X / 2, 650), Color.White);

            //Now how many pages out of total
            spritebatch.DrawString(font, (displayindex + 1).ToString() + " Of " + promotions.Length.ToString(), new Vector2(710, 560), fontcolor);
        }

        /// <summary>
        /// Returns to the first page and arms a 500 ms delay, so input is ignored for about half a
        /// second after a reset.
        /// </summary>
        public void Reset()
        {
            keyboarddelay = 500;
            displayindex = 0;
        }

        /// <summary>
        /// Reads only the given player's gamepad plus the keyboard; returns true when an exit input
        /// is pressed and false otherwise, including every call while the delay counts down.
        /// </summary>
        public bool Update(int timems, PlayerIndex player)
        {
            if (keyboarddelay > 0)
            {
                keyboarddelay -= timems;
                // Clamping stops the counter going negative when a frame is longer than the time
                // left: 30 ms left and a 50 ms frame gives 0, not -20.
                if (keyboarddelay < 0)
                {
                    keyboarddelay = 0;
                }
                return false;
            }

            GamePadState playercontroller = GamePad.GetState(player);
            // Exit is tested before paging, so B pressed together with a right input leaves
            // without turning the page.
            KeyboardState keyboard = Keyboard.GetState();

            //Check exit controls
            if (playercontroller.IsButtonDown(Buttons.B) || playercontroller.IsButtonDown(Buttons.Back) || playercontroller.IsButtonDown(Buttons.Start) || keyboard.IsKeyDown(Keys.B))
            {
                //Exit Menu back to Main Menu
                return true;
            }

            //Right Input
            if (playercontroller.IsButtonDown(Buttons.DPadRight) || playercontroller.IsButtonDown(Buttons.RightShoulder) || playercontroller.IsButtonDown(Buttons.RightTrigger) || playercontroller.IsButtonDown(Buttons.A) || playercontroller.ThumbSticks.Left.X > 0.5f || playercontroller.ThumbSticks.Right.X > 0.5f || keyboard.IsKeyDown(Keys.Right))
            {
                displayindex++;
                // Wraps forward: with five entries, index 4 plus one gives 5, which exceeds 4, so
                // it returns to 0.
                if (displayindex > promotions.Length - 1)
                {
                    displayindex = 0;
                }
                // Each page turn waits 500 ms, so a held stick moves about two pages per second
                // rather than one per frame.
                keyboarddelay = 500;
            }

            //Left Input
            if (playercontroller.IsButtonDown(Buttons.DPadLeft) || playercontroller.IsButtonDown(Buttons.LeftShoulder) || playercontroller.IsButtonDown(Buttons.LeftTrigger) || playercontroller.ThumbSticks.Left.X < -0.5f || playercontroller.ThumbSticks.Right.X < -0.5f || keyboard.IsKeyDown(Keys.Left))
            {
                // Right and left are both tested in the same call, so pressing both moves forward
                // then back, leaving the page unchanged while still starting the 500 ms delay.
                displayindex--;
                if (displayindex < 0)
                {
                    // Wraps backward: from 0, minus one gives -1, which becomes promotions.Length
                    // - 1, that is 4.
                    displayindex = promotions.Length - 1;
                }
                keyboarddelay = 500;
            }
            return false;
        }


        //And now the promotional menu whole, no specific player
        //Attempts to browse by controllers but Promotional pieces can use any controller
        public bool Update(int timems)
        {
            // Same countdown and clamp as the single-player overload, sharing the same
            // keyboarddelay field.
            if (keyboarddelay > 0)
            {
                keyboarddelay -= timems;
                if (keyboarddelay < 0)
                {
                    keyboarddelay = 0;
                }
                return false;
            }

            // The keyboard is read once and tested inside the loop for every pad, so a key press
            // is caught on the first pass whatever pads are connected.
            KeyboardState keyboard = Keyboard.GetState();
            //Check all controls
            for (int i = 0; i < 4; i++)
            {
                // Pads are polled in order from the first PlayerIndex to the fourth, and the first
                // pad showing an exit input returns true at once.
                GamePadState playercontroller = GamePad.GetState((PlayerIndex)i);

                //Check exit controls
                if (playercontroller.IsButtonDown(Buttons.B) || playercontroller.IsButtonDown(Buttons.Back) || playercontroller.IsButtonDown(Buttons.Start) || keyboard.IsKeyDown(Keys.B))
                {
                    //Exit Menu back to Main Menu
                    return true;
                }

                //Right Input
                if (playercontroller.IsButtonDown(Buttons.DPadRight) || playercontroller.IsButtonDown(Buttons.RightShoulder) || playercontroller.IsButtonDown(Buttons.RightTrigger) || playercontroller.IsButtonDown(Buttons.A) || playercontroller.ThumbSticks.Left.X > 0.5f || playercontroller.ThumbSticks.Right.X > 0.5f || keyboard.IsKeyDown(Keys.Right))
                {
                    displayindex++;
                    if (displayindex > promotions.Length - 1)
                    {
                        displayindex = 0;
                    }
                    keyboarddelay = 500;
                    // Breaking after a page turn stops later pads from paging in the same call, so
                    // two pads pushing right move one page, not two, and a later pad's exit press
                    // is not read until the next accepted input.
                    break;
                }

                //Left Input
                if (playercontroller.IsButtonDown(Buttons.DPadLeft) || playercontroller.IsButtonDown(Buttons.LeftShoulder) || playercontroller.IsButtonDown(Buttons.LeftTrigger) || playercontroller.ThumbSticks.Left.X < -0.5f || playercontroller.ThumbSticks.Right.X < -0.5f || keyboard.IsKeyDown(Keys.Left))
                {
                    displayindex--;
                    if (displayindex < 0)
                    {
                        displayindex = promotions.Length - 1;
                    }
                    keyboarddelay = 500;
                    // Here right on a pad beats left on that same pad, because the break skips the
                    // left test; in the single-player overload both apply.
                    break;
                }
            }
            // False also when no pad or key gave input, leaving the page as it was.
            return false;
        }
    }
}
