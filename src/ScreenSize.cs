using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Jigsaw
{
    /// <summary>
    /// Lets the player shrink the picture to fit the display. While it shows, the game draws at
    /// full size, so this screen draws its background in the centred rectangle the picture will
    /// fill at the chosen factor. playstate -1 means the player has left.
    /// </summary>
    public class ScreenSize : BaseGame
    {
        private const float SmallestSizeMod = 0.5f;
        private const float LargestSizeMod = 1.0f;

        private SpriteFont font;
        private float sizemod;

        public float GetScreenSizeMod
        {
            get { return sizemod; }
        }

        public override void LoadContent(ContentManager content, string contentrootfolder)
        {
            base.LoadContent(content, contentrootfolder);

            font = content.Load<SpriteFont>(contentrootfolder + "font");
        }

        /// <summary>
        /// Starts from the factor in use.
        /// </summary>
        public void Setup(float startsizemod)
        {
            sizemod = startsizemod;
        }

        protected override void DoGameUpdate(int timems, AudioManager audiocontroller)
        {
            if (keyboarddelay > 0)
            {
                keyboarddelay -= timems;
                return;
            }

            Vector2 left = GetControllerMoveLeft(playeronecontroller);
            Vector2 right = GetControllerMoveRight(playeronecontroller);

            // One step is one percent; the delay stops a held key from racing through the range.
            if (left.X < -0.5f || right.X < -0.5f)
            {
                sizemod = MathHelper.Clamp(sizemod - 0.01f, SmallestSizeMod, LargestSizeMod);
                keyboarddelay = 100;
                audiocontroller.PlayLightClick();
            }

            if (left.X > 0.5f || right.X > 0.5f)
            {
                sizemod = MathHelper.Clamp(sizemod + 0.01f, SmallestSizeMod, LargestSizeMod);
                keyboarddelay = 100;
                audiocontroller.PlayLightClick();
            }

            if (IsKeyDown(playeronecontroller, Buttons.A, Keys.Enter) || IsKeyDown(playeronecontroller, Buttons.B, Keys.B))
            {
                playstate = -1;
                audiocontroller.PlayHeavyClick();
            }
        }

        public override void Draw(SpriteBatch spritebatch, AudioManager audio)
        {
            // The same centred rectangle that Jigsaw.Draw gives the picture at this factor.
            Rectangle source = new Rectangle(0, 0, 1280, 720);
            Rectangle dest = new Rectangle((int)(1280 * ((1.0f - sizemod) / 2.0f)), (int)(720 * ((1.0f - sizemod) / 2.0f)), (int)(1280 * sizemod), (int)(720 * sizemod));
            spritebatch.Draw(backgroundtexture, dest, source, Color.White);

            DrawCentred(spritebatch, "Screen Size " + (sizemod * 100.0f).ToString("##0") + "%", 300, Color.Yellow);
            DrawCentred(spritebatch, "Left/Right To Fit The Picture To Your Screen", 360, Color.White);
            DrawCentred(spritebatch, "Press A To Accept", 420, Color.White);
        }

        private void DrawCentred(SpriteBatch spritebatch, string text, float y, Color color)
        {
            Vector2 size = font.MeasureString(text);
            spritebatch.DrawString(font, text, new Vector2(640 - (size.X / 2), y - (size.Y / 2)), color);
        }
    }
}
