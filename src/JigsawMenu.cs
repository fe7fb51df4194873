/*
 * Runs the picture-selection screen, which cycles through 15 puzzle images and three difficulty
 * levels. Each 5 ms step either counts down keyboarddelay or reads input for one or both players.
 * A confirmed choice writes the image index, or -1 for back, into chosenmenu and sets playstate to
 * -1, so BaseGame.Update reports that the screen is done. In trial mode only images 0 to 2 can be
 * chosen, any of the four pads can open the purchase screen with Y or P, and locked images are
 * drawn with an overlay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;

namespace Jigsaw
{
	public class JigsawMenu : BaseGame
	{
		private Texture2D[] jigsaws;
		private int cimage;
		private SpriteFont font;
		/// <summary>
		/// Kept in 0..2 by wrap-around in CheckInput; Reset does not clear it, so the chosen level
		/// carries over between visits.
		/// </summary>
		private int difficultysetting;
		private Texture2D trialmodetexture;

		/// <summary>
		/// Maps the difficulty level to a piece size: 0 gives 4, 1 gives 8, and 2 gives 13.
		/// </summary>
		public int GetDifficultyPieceSize
		{
			get
			{
				switch (difficultysetting)
				{
					default:
						return 4;
					case 1:
						return 8;
					case 2:
						return 13;
				}
			}
		}

		public override void LoadContent(ContentManager content, string contentrootfolder)
		{
			base.LoadContent(content, contentrootfolder);

			font = content.Load<SpriteFont>(contentrootfolder + "font");
			trialmodetexture = content.Load<Texture2D>(contentrootfolder + "trialmode");
			// The array size must match the wrap limits of 14 in CheckInput; the images come from
			// a fixed "Puzzles/" path, not from contentrootfolder.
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


		public override void Reset()
		{
			base.Reset();

			cimage = 0;
		}

		protected override void DoGameUpdate(int timems, ref int chosenmenu, AudioManager soundcontroller)
		{
			base.DoGameUpdate(timems, ref chosenmenu, soundcontroller);

			if (keyboarddelay > 0)
			{
				// Ten 5 ms steps pass before input is read again only if the delay is 50; the
				// usual 500 means about 100 steps, half a second.
				keyboarddelay -= timems;
				return;
			}

			CheckInput(playeronecontroller, ref chosenmenu, soundcontroller);

			if (playertwoenabled)
			{
				CheckInput(playertwocontroller, ref chosenmenu, soundcontroller);
			}

			// Each of the four pad indices is polled here, not just the active players, so anyone
			// can start a purchase.
			if (GamerServices.gamerservices.IsTrialMode)
			{
				for (int i = 0; i < 4; i++)
				{
					if (IsKeyDown((PlayerIndex)i, Buttons.Y, Keys.P) == true)
					{
						GamerServices.gamerservices.ShowPurchase((PlayerIndex)i);
						return;
					}
				}
			}
		}

		private void CheckInput(PlayerIndex controller, ref int chosenmenu, AudioManager soundcontroller)
		{
			// Movement values are ±3, or 3 times the stick deflection, so the 0.5 threshold is met
			// once a stick passes about 0.17. For example, a stick at 0.2 gives 0.6 and steps the
			// image.
			Vector2 movedir = GetControllerMoveLeft(controller);

			if (movedir.X > 0.5f)
			{
				cimage++;
				if (cimage > 14)
				{
					cimage = 0;
				}

				keyboarddelay = 500;
				soundcontroller.PlayLightClick();
			}
			if (movedir.X < -0.5f)
			{
				cimage--;
				if (cimage < 0)
				{
					cimage = 14;
				}
				keyboarddelay = 500;
				soundcontroller.PlayLightClick();
			}

			// The right-side reading is checked separately, so one call can step twice when both
			// sides push the same way.
			movedir = GetControllerMoveRight(controller);

			if (movedir.X > 0.5f)
			{
				cimage++;
				if (cimage > 14)
				{
					cimage = 0;
				}

				keyboarddelay = 500;
				soundcontroller.PlayLightClick();
			}

			if (movedir.X < -0.5f)
			{
				cimage--;
				if (cimage < 0)
				{
					cimage = 14;
				}
				keyboarddelay = 500;
				soundcontroller.PlayLightClick();
			}

			if (IsKeyDown(controller, Buttons.A, Keys.Enter))
			{
				// In trial mode only the first three images (indices 0 to 2) can be confirmed; A
				// on a locked image does nothing.
				if (GamerServices.gamerservices.IsTrialMode == false || cimage <= 2)
				{
					chosenmenu = cimage;
					playstate = -1;
					soundcontroller.PlayHeavyClick();
				}
			}

			// Checked after A, so if both are held, -1 replaces the chosen image.
			if (IsKeyDown(controller, Buttons.B, Keys.B))
			{
				chosenmenu = -1;
				playstate = -1;
				soundcontroller.PlayNoClick();
			}

			if (IsKeyDown(controller, Buttons.LeftShoulder, Keys.Q))
			{
				difficultysetting--;
				if (difficultysetting < 0)
				{
					difficultysetting = 2;
				}

				keyboarddelay = 500;
				soundcontroller.PlayLightClick();
			}

			if (IsKeyDown(controller, Buttons.RightShoulder, Keys.E))
			{
				difficultysetting++;
				if (difficultysetting > 2)
				{
					difficultysetting = 0;
				}

				keyboarddelay = 500;
				soundcontroller.PlayLightClick();
			}

			// The triggers repeat the shoulder buttons, and the bracket keys repeat Q and E.
			if (IsKeyDown(controller, Buttons.LeftTrigger, Keys.OemOpenBrackets))
			{
				difficultysetting--;
				if (difficultysetting < 0)
				{
					difficultysetting = 2;
				}

				keyboarddelay = 500;
				soundcontroller.PlayLightClick();
			}

			if (IsKeyDown(controller, Buttons.RightTrigger, Keys.OemCloseBrackets))
			{
				difficultysetting++;
				if (difficultysetting > 2)
				{
					difficultysetting = 0;
				}

				keyboarddelay = 500;
				soundcontroller.PlayLightClick();
			}
		}

		public override void Draw(SpriteBatch spritebatch)
		{
			base.Draw(spritebatch);

			// Scales the top-left 400x400 of the image up to a 500x500 panel.
			Rectangle source = new Rectangle(0, 0, 400, 400);
			Rectangle dest = new Rectangle(390, 110, 500, 500);
			spritebatch.Draw(jigsaws[cimage], dest, source, Color.White);

			// The overlay uses the same source and destination rectangles, so it covers the
			// picture exactly.
			if (GamerServices.gamerservices.IsTrialMode && cimage > 2)
			{
				spritebatch.Draw(trialmodetexture, dest, source, Color.White);
			}

			switch (difficultysetting)
			{
				// "Medium" starts 25 pixels further left than the shorter labels.
				case 0:
					spritebatch.DrawString(font, "Easy", new Vector2(1040, 200), Color.Yellow);
					break;
				case 1:
					spritebatch.DrawString(font, "Medium", new Vector2(1015, 200), Color.Yellow);
					break;
				case 2:
					spritebatch.DrawString(font, "Hard", new Vector2(1040, 200), Color.Yellow);
					break;
			}
		}


	}
}
