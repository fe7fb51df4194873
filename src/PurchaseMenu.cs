using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Jigsaw
{
    /// <summary>
    /// Trial purchase prompt; leaves for the screen set in SetReturnToScreen.
    /// </summary>
    public class PurchaseMenu : BaseGame
    {
        private Texture2D noaccounttexture;
        private int returntomenu;

        public int SetReturnToScreen
        {
            get
            {
                return returntomenu;
            }
            set
            {
                returntomenu = value;
            }
        }

        public override void LoadContent(ContentManager content, string contentrootfolder)
        {
            base.LoadContent(content, contentrootfolder);

            //Load Images etc
            noaccounttexture = content.Load<Texture2D>(contentrootfolder + "NoPurchase");

        }

        /// <summary>
        /// Only playstate 0 reads input; other states just draw.
        /// </summary>
        protected override void DoGameUpdate(int timems, ref int returnmenu, AudioManager audiocontroller)
        {
            //Do any base part
            base.DoGameUpdate(timems, audiocontroller);

            //Are we in need of a delay
            if (keyboarddelay > 0)
            {
                keyboarddelay -= timems;
                // The delay is not clamped, so it may go below zero and input resumes the next
                // frame.
                return;
            }

            //Now what state are we in
            switch (playstate)
            {
                case 0:
                    //Check for a purchase or a return to the menu
                    CheckInput(ref returnmenu, audiocontroller);
                    break;
            }
        }

        private void CheckInput(ref int returnmenu, AudioManager audiocontroller)
        {
            //Ok now what game stage are we at and in what mode
            if (GamerServices.gamerservices.IsTrialMode == false)
            {
                // A full copy never shows this prompt; it leaves at once to the stored screen.
                playstate = -1;
                returnmenu = returntomenu;
                return;
            }

            //Either show purchase screen or return back
            for (int i = 0; i < 4; i++)
            {
                if (IsKeyDown((PlayerIndex)i, Buttons.A, Keys.Enter))
                {
                    //Show purchase screen
                    audiocontroller.PlayHeavyClick();
                    // Short delay so the same A press is not read again when the prompt is
                    // dismissed.
                    keyboarddelay = 250;
                    GamerServices.gamerservices.ShowPurchase((PlayerIndex)i);
                    return;
                }
                if (IsKeyDown((PlayerIndex)i, Buttons.B, Keys.B))
                {
                    //Change to menu
                    playstate = -1;
                    returnmenu = returntomenu;
                    audiocontroller.PlayNoClick();
                    keyboarddelay = 250;
                    return;
                }
            }
        }

        public override void Draw(SpriteBatch spritebatch)
        {
            //Call base
            base.Draw(spritebatch);

            //Do we show instructions or the noaccount image
            if (playstate == 1)
            {
                //Display warning that account role level not sufficient
                //Location of the image top left of image
                Rectangle source = new Rectangle(0, 0, 1280, 420);
                // Drawn only when playstate is 1, using a fixed 1280x420 region placed 300 pixels
                // down.
                Rectangle dest = new Rectangle(0, 300, source.Width, source.Height);
                spritebatch.Draw(noaccounttexture, dest, source, Color.White);
            }
        }

        public bool ShowPurchaseScreen()
        {
            return GamerServices.gamerservices.IsTrialMode;
        }
    }
}
