/*
 * Shows the base screen for a fixed time by adding each update's elapsed milliseconds to a
 * counter, then sets playstate to -1 so the caller leaves; LoadContent and Reset both zero the
 * counter so every showing waits the full time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Jigsaw
{
    public class LogoScreen : BaseGame
    {

        private int timeout;
        public override void LoadContent(ContentManager content, string contentrootfolder)
        {
            base.LoadContent(content, contentrootfolder);
            timeout = 0;
        }

        public override void Reset()
        {
            base.Reset();
            timeout = 0;
        }

        protected override void DoGameUpdate(int timems, AudioManager audiocontroller)
        {
            base.DoGameUpdate(timems, audiocontroller);

            timeout += timems;
            // Strictly greater than 2000: with 16 ms frames the counter reaches exactly 2000 after
            // 125 updates and exits on the 126th, at 2016.
            if (timeout > 2000)
            {
                //Time to exit back to main menu
                playstate = -1;
            }
        }

        public override void Draw(SpriteBatch spritebatch)
        {
            base.Draw(spritebatch);
        }
    }
}
