/*
 * Provides the shared frame loop, input handling and background drawing that the game's screens
 * build on. Update adds each frame's elapsed time to a carried-over remainder and calls the
 * virtual DoGameUpdate in fixed 5 ms steps. After each step it checks playstate, which subclasses
 * set to -1 to report that the screen is finished. Input helpers merge keyboard and gamepad state
 * into ±3 movement vectors or single button checks. keyboarddelay is shared state that input
 * handlers set after an accepted press. LoadContent must run before Draw, because Draw uses the
 * loaded background.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Jigsaw
{
	public class BaseGame
	{
		protected Texture2D backgroundtexture;
		protected string contentfolder;
		/// <summary>
		/// Remainder carried between frames: at most 5 ms after a full Update, and added to the
		/// next frame's time.
		/// </summary>
		protected long lastframeexcess;
		/// <summary>
		/// Update reports completion when this is -1. The first Update overload also stops early on
		/// 4 or 5; Reset and CheckLevelQuit put it back to 0.
		/// </summary>
		protected int playstate = 0;
		protected Texture2D exitgametexture;
		protected PlayerIndex playeronecontroller;
		protected PlayerIndex playertwocontroller;
		protected bool playertwoenabled = false;
		/// <summary>
		/// Set to 500 after a handled press; subclasses count it down in 5 ms steps and ignore
		/// input while it is positive.
		/// </summary>
		protected int keyboarddelay = 0;
		/// <summary>
		/// When true, the roles of the left and right sticks are swapped for that player in the
		/// movement helpers.
		/// </summary>
		protected bool playeronethumstickreverse = false;
		protected bool playertwothumstickreverse = false;

		public PlayerIndex SetPlayerOneController
		{
			get { return playeronecontroller; }
			set { playeronecontroller = value; }
		}

		/// <summary>
		/// Assigning a controller here also turns player two on; only DisablePlayerTwo turns it off
		/// again.
		/// </summary>
		public PlayerIndex SetPlayerTwoController
		{
			get { return playertwocontroller; }
			set 
			{
				playertwocontroller = value;
				playertwoenabled = true;
			}
		}

		public void DisablePlayerTwo()
		{
			playertwoenabled = false;
		}

		public virtual void LoadContent(ContentManager content, string contentrootfolder)
		{
			// Asset names are appended directly to this folder, so it needs its trailing
			// separator.
			contentfolder = contentrootfolder;

			backgroundtexture = content.Load<Texture2D>(contentfolder + "background");

			// The exit screen is optional: if it fails to load, the field is null and loading
			// continues, while a missing background still throws.
			try
			{
				exitgametexture = content.Load<Texture2D>(contentfolder + "ExitGame");
			}
			catch
			{
				exitgametexture = null;
			}
		}

		protected virtual void DoGameUpdate(int timems, AudioManager audiocontroller)
		{
			
		}

		protected virtual void DoGameUpdate(int timems, ref int chosenmenu, AudioManager audiocontroller)
		{

		}

		/// <summary>
		/// Example: with 3 ms carried over and timems 16, excess is 19; steps run at 19, 14 and 9,
		/// and 4 ms is carried forward. Exactly 5 ms is not enough for a step.
		/// </summary>
		public bool Update(long timems, AudioManager audiocontroller)
		{
			long excess = timems + lastframeexcess;

			while (excess > 5)
			{
				DoGameUpdate(5, audiocontroller);
				excess -= 5;
				// On 4 or 5 the call returns false at once and does not store the new remainder.
				if (playstate == 4 || playstate == 5)
				{
					return false;
				}
			}

			lastframeexcess = excess;

			if (playstate == -1)
			{
				return true;
			}
			
			
			return false;
		}


		/// <summary>
		/// menuselect starts at 0 on every call; the subclass writes a choice into it through the
		/// ref argument.
		/// </summary>
		public bool Update(long timems, out int menuselect, AudioManager audiocontroller)
		{
			menuselect = 0;
			long excess = timems + lastframeexcess;

			while (excess > 5)
			{
				DoGameUpdate(5, ref menuselect, audiocontroller);
				excess -= 5;
				// On completion the remainder is cleared, so the next use of the screen starts
				// from zero carried time.
				if (playstate == -1)
				{
					lastframeexcess = 0;
					return true;
				}
			}

			lastframeexcess = excess;
			return false;
		}

		public virtual void Draw(SpriteBatch spritebatch, AudioManager audio)
		{
			// Copies the top-left 1280x720 area of the background onto the full 1280x720 screen
			// without scaling.
			Rectangle backfromsourceRect = new Rectangle(0, 0, 1280, 720);
			Rectangle destRect = new Rectangle(0, 0, 1280, 720);

			spritebatch.Draw(backgroundtexture, destRect, backfromsourceRect, Color.White);	
		}

		public virtual void Draw(SpriteBatch spritebatch)
		{
			Rectangle backfromsourceRect = new Rectangle(0, 0, 1280, 720);
			Rectangle destRect = new Rectangle(0, 0, 1280, 720);

			spritebatch.Draw(backgroundtexture, destRect, backfromsourceRect, Color.White);
		}
		/// <summary>
		/// Arrow keys give ±3 on each axis; a stick that is off centre replaces the keyboard values
		/// for that controller.
		/// </summary>
		protected virtual Vector2 GetControllerMoveRight(PlayerIndex controller)
		{
			GamePadState data = GamePad.GetState(controller);
			KeyboardState keydata = Keyboard.GetState();

			Vector2 r = new Vector2(0.0f, 0.0f);

			if (keydata.IsKeyDown(Keys.Left))
			{
				r.X = -3.0f;
			}

			// Checked after Left, so holding both arrows gives +3; Down likewise wins over Up.
			if (keydata.IsKeyDown(Keys.Right))
			{
				r.X = 3.0f;
			}

			if (keydata.IsKeyDown(Keys.Up))
			{
				r.Y = -3.0f;
			}

			if (keydata.IsKeyDown(Keys.Down))
			{
				r.Y = 3.0f;
			}

			// A controller that matches neither player gets only the keyboard result.
			if (controller == playeronecontroller)
			{
				if (playeronethumstickreverse == false)
				{
					if (data.ThumbSticks.Right.X != 0.0f || data.ThumbSticks.Right.Y != 0.0f)
					{
						r.X = 3.0f * data.ThumbSticks.Right.X;
						// Y is negated because stick up is positive, while screen Y grows
						// downward. For example, a full push up (1.0) gives -3.
						r.Y = -3.0f * data.ThumbSticks.Right.Y;
					}
				}
				else
				{
					if (data.ThumbSticks.Left.X != 0.0f || data.ThumbSticks.Left.Y != 0.0f)
					{
						r.X = 3.0f * data.ThumbSticks.Left.X;
						r.Y = -3.0f * data.ThumbSticks.Left.Y;
					}
				}
			}
			else if (playertwoenabled && playertwocontroller == controller)
			{
				if (playertwothumstickreverse == false)
				{
					if (data.ThumbSticks.Right.X != 0.0f || data.ThumbSticks.Right.Y != 0.0f)
					{
						r.X = 3.0f * data.ThumbSticks.Right.X;
						r.Y = -3.0f * data.ThumbSticks.Right.Y;
					}
				}
				else
				{
					if (data.ThumbSticks.Left.X != 0.0f || data.ThumbSticks.Left.Y != 0.0f)
					{
						r.X = 3.0f * data.ThumbSticks.Left.X;
						r.Y = -3.0f * data.ThumbSticks.Left.Y;
					}
				}
			}

			return r;
		}

		/// <summary>
		/// Mirrors GetControllerMoveRight, but uses WASD and, by default, the left stick.
		/// </summary>
		protected virtual Vector2 GetControllerMoveLeft(PlayerIndex controller)
		{
			GamePadState data = GamePad.GetState(controller);
			KeyboardState keydata = Keyboard.GetState();

			Vector2 r = new Vector2(0.0f, 0.0f);

			if (keydata.IsKeyDown(Keys.A))
			{
				r.X = -3.0f;
			}

			if (keydata.IsKeyDown(Keys.D))
			{
				r.X = 3.0f;
			}

			if (keydata.IsKeyDown(Keys.W))
			{
				r.Y = -3.0f;
			}

			if (keydata.IsKeyDown(Keys.S))
			{
				r.Y = 3.0f;
			}

			if (controller == playeronecontroller)
			{
				if (playeronethumstickreverse == false)
				{
					if (data.ThumbSticks.Left.X != 0.0f || data.ThumbSticks.Left.Y != 0.0f)
					{
						r.X = 3.0f * data.ThumbSticks.Left.X;
						r.Y = -3.0f * data.ThumbSticks.Left.Y;
					}
				}
				else
				{
					if (data.ThumbSticks.Right.X != 0.0f || data.ThumbSticks.Right.Y != 0.0f)
					{
						r.X = 3.0f * data.ThumbSticks.Right.X;
						r.Y = -3.0f * data.ThumbSticks.Right.Y;
					}
				}
			}
			
			if (playertwoenabled && controller == playertwocontroller)
			{
				if (playertwothumstickreverse == false)
				{
					if (data.ThumbSticks.Left.X != 0.0f || data.ThumbSticks.Left.Y != 0.0f)
					{
						r.X = 3.0f * data.ThumbSticks.Left.X;
						r.Y = -3.0f * data.ThumbSticks.Left.Y;
					}
				}
				else
				{
					if (data.ThumbSticks.Right.X != 0.0f || data.ThumbSticks.Right.Y != 0.0f)
					{
						r.X = 3.0f * data.ThumbSticks.Right.X;
						r.Y = -3.0f * data.ThumbSticks.Right.Y;
					}
				}
			}

			

			// The D-pad is read last and overrides both the keys and the stick with full ±3
			// values, whichever player the controller belongs to.
			if (data.DPad.Up == ButtonState.Pressed)
			{
				r.Y = -3.0f;
			}

			if (data.DPad.Down == ButtonState.Pressed)
			{
				r.Y = 3.0f;
			}

			if (data.DPad.Left == ButtonState.Pressed)
			{
				r.X = -3.0f;
			}

			if (data.DPad.Right == ButtonState.Pressed)
			{
				r.X = 3.0f;
			}

			return r;
		}

		/// <summary>
		/// The keyboard is global rather than per controller, so a held key reports true for any
		/// controller passed in.
		/// </summary>
		protected virtual bool IsKeyDown(PlayerIndex controller, Buttons button, Keys key)
		{
			GamePadState data = GamePad.GetState(controller);
			KeyboardState keydata = Keyboard.GetState();

			if (data.IsButtonDown(button))
			{
				return true;
			}

			if (keydata.IsKeyDown(key))
			{
				return true;
			}


			return false;
		}


		protected virtual void DrawQuitScreen(SpriteBatch spritebatch, AudioManager audio)
		{
			// Stretches the whole exit texture to the 1280x720 screen.
			Rectangle backfromsourceRect = new Rectangle(0, 0, exitgametexture.Width, exitgametexture.Height);
			Rectangle destRect = new Rectangle(0, 0, 1280,720);

			spritebatch.Draw(exitgametexture, destRect, backfromsourceRect, Microsoft.Xna.Framework.Color.White);
		}

		/// <summary>
		/// Sets keyboarddelay but never reads it, so the caller decides whether input is currently
		/// accepted.
		/// </summary>
		protected void CheckLevelQuit(AudioManager audio)
		{
			if (IsKeyDown(playeronecontroller, Buttons.B, Keys.B))
			{
				playstate = -1;
			}

			// Checked after B, so holding both B and A/Enter leaves playstate at 0.
			if (IsKeyDown(playeronecontroller, Buttons.A, Keys.Enter))
			{
				playstate = 0;
				keyboarddelay = 500;
			}

			if (IsKeyDown(playeronecontroller, Buttons.DPadRight, Keys.Right))
			{
				audio.IncreaseVolume();
				keyboarddelay = 500;
			}

			if (IsKeyDown(playeronecontroller, Buttons.DPadLeft, Keys.Left))
			{
				audio.DecreaseVolume();
				keyboarddelay = 500;
			}

			// Because keys are shared, one held arrow key changes the volume twice in a single
			// call when player two is on.
			if (playertwoenabled)
			{
				if (IsKeyDown(playertwocontroller, Buttons.B, Keys.B))
				{
					playstate = -1;
				}

				if (IsKeyDown(playertwocontroller, Buttons.A, Keys.Enter))
				{
					playstate = 0;
					keyboarddelay = 500;
				}

				if (IsKeyDown(playertwocontroller, Buttons.DPadRight, Keys.Right))
				{
					audio.IncreaseVolume();
					keyboarddelay = 500;
				}

				if (IsKeyDown(playertwocontroller, Buttons.DPadLeft, Keys.Left))
				{
					audio.DecreaseVolume();
					keyboarddelay = 500;
				}
			}
		}

		public virtual void Reset()
		{
			playstate = 0;
			keyboarddelay = 500;
		}

		/// <summary>
		/// The piece size is ignored; the call goes through the virtual Reset(), so subclass
		/// overrides still run.
		/// </summary>
		public virtual void Reset(int piecesize)
		{
			Reset();
		}
	}
}
