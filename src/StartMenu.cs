/*
 * Runs the title screen, which flashes "Press Start" and waits for a start press on any of the
 * four pads. The pad that presses first becomes player one. A non-guest then opens the
 * asynchronous storage-device selector, and each later step only polls it through CheckEndSelect
 * until it completes and the save container is opened. A guest skips storage with a null device.
 * Both paths end with playstate -1, after which the chosen controller, device and container can be
 * read from the properties.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;

namespace Jigsaw
{
	public class StartMenu : BaseGame
	{
		private int flash;
		private int flashtimer;
		private SpriteFont menufont;
		private StorageDevice sdevice = null;
		private StorageContainer container = null;
		/// <summary>
		/// While true, each update step only polls the selector, so Start presses and flashing are
		/// paused.
		/// </summary>
		private bool showingstorageselect = false;
		private IAsyncResult storageresult;

		public PlayerIndex PlayerOneController
		{
			get { return playeronecontroller; }
		}

		public StorageDevice StorageAccessDevice
		{
			get { return sdevice; }
		}

		public StorageContainer StorageDir
		{
			get { return container; }
		}
		public override void LoadContent(ContentManager content, string contentrootfolder)
		{
			base.LoadContent(content, contentrootfolder);

			menufont = content.Load<SpriteFont>(contentrootfolder + "menu");
		}

		protected override void DoGameUpdate(int timems, ref int chosenmenu, AudioManager soundcontroller)
		{
			if (showingstorageselect)
			{
				CheckEndSelect();
				return;
			}

			// Example: with flashtimer at 2, a 5 ms step makes it -3; adding 500 gives 497, and
			// flash toggles between 0 and 1.
			flashtimer = flashtimer - timems;
			if (flashtimer < 0)
			{
				flashtimer += 500;
				flash++;
				if (flash > 1)
				{
					flash = 0;
				}
			}
			
			// Pads are tested in order One to Four, and each branch returns, so the
			// lowest-numbered pad pressed in a step wins. The keyboard stands in with Enter, 2, 3
			// and 4.
			if (IsKeyDown(PlayerIndex.One, Buttons.Start, Keys.Enter))
			{
				playeronecontroller = PlayerIndex.One;
				if (GamerServices.gamerservices.IsPlayerGuest(PlayerIndex.One) == false)
				{
					showingstorageselect = true;
					storageresult = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
					soundcontroller.PlayLightClick();
				}
				else
				{
					playstate = -1;
					sdevice = null;
				}
				return;
			}

			if (IsKeyDown(PlayerIndex.Two, Buttons.Start, Keys.D2))
			{
				playeronecontroller = PlayerIndex.Two;
				if (GamerServices.gamerservices.IsPlayerGuest(PlayerIndex.Two) == false)
				{
					showingstorageselect = true;
					storageresult = StorageDevice.BeginShowSelector(PlayerIndex.Two, null, null);
					soundcontroller.PlayLightClick();
				}
				else
				{
					playstate = -1;
					sdevice = null;
				}
				return;
			}

			if (IsKeyDown(PlayerIndex.Three, Buttons.Start, Keys.D3))
			{
				playeronecontroller = PlayerIndex.Three;
				if (GamerServices.gamerservices.IsPlayerGuest(PlayerIndex.Three) == false)
				{
					showingstorageselect = true;
					storageresult = StorageDevice.BeginShowSelector(PlayerIndex.Three, null, null);
					soundcontroller.PlayLightClick();
				}
				else
				{
					playstate = -1;
					sdevice = null;
				}
				return;
			}

			if (IsKeyDown(PlayerIndex.Four, Buttons.Start, Keys.D4))
			{
				playeronecontroller = PlayerIndex.Four;
				if (GamerServices.gamerservices.IsPlayerGuest(PlayerIndex.Four) == false)
				{
					showingstorageselect = true;
					storageresult = StorageDevice.BeginShowSelector(PlayerIndex.Four, null, null);
					soundcontroller.PlayLightClick();
				}
				else
				{
					playstate = -1;
					sdevice = null;
				}
			}
		}

		public override void Draw(SpriteBatch spritebatch, AudioManager audio)
		{
			base.Draw(spritebatch, audio);

			if (flash == 0)
			{
				Vector2 ms = menufont.MeasureString("Press Start");
				// Centres the text horizontally and places it 250 pixels below the screen centre,
				// using 640 and 360 as half of 1280x720.
				spritebatch.DrawString(menufont, "Press Start", new Vector2(640.0f - ms.X/2.0f, 360.0f - ms.Y / 2.0f + 250.0f), new Color(33, 154, 0));
			}
			else
			{
				Vector2 ms = menufont.MeasureString("Press Start");
				spritebatch.DrawString(menufont, "Press Start", new Vector2(640.0f - ms.X/2.0f, 360.0f - ms.Y / 2.0f + 250.0f), Color.Yellow);
			}
		}

		private void CheckEndSelect()
		{
			// Polled every step until the selector finishes, so the frame loop keeps running while
			// it is open.
			if (storageresult.IsCompleted)
			{
				sdevice = StorageDevice.EndShowSelector(storageresult);

				// The guest check is repeated for the controller that pressed Start before a
				// container is opened.
				if (GamerServices.gamerservices.IsPlayerGuest(playeronecontroller) == false)
				{
					try
					{
						IAsyncResult result = sdevice.BeginOpenContainer("JigsawJumbleXmas", null, null);
						// Blocks until the container is open; any exception leaves container as it
						// was, and the screen still finishes.
						result.AsyncWaitHandle.WaitOne();
						container = sdevice.EndOpenContainer(result);
					}
					catch
					{
					}
				}
				else
				{
					sdevice = null;
				}

				playstate = -1;
			}
		}
	}
}
