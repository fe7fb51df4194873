/*
 * Runs the whole game as a screen state machine. The integer currentscreen picks which menu, or
 * the puzzle, gets Update and Draw each frame. Each screen's Update returns true when that screen
 * is finished; the switch then picks the next screen and calls Reset on it. The flow starts at the
 * logo, then the start menu fixes player one's pad and the storage device, then either stored
 * settings load or the screen-size screen is forced. Every frame is drawn into a fixed 1280 by 720
 * target and scaled onto the back buffer by SizeMod.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Jigsaw
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Jigsaw : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Owns the device; its preferred back buffer is set to 1280 by 720, windowed, in
        /// Initialize and applied there.
        /// </summary>
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Shared by every screen's Draw; Draw begins and ends it twice per frame, once for the
        /// render target and once for the scaled copy to the screen.
        /// </summary>
        SpriteBatch spriteBatch;
        
        /// <summary>
        /// The puzzle shown while currentscreen is 11; it is created once and reused, and
        /// StartNewJigsaw or LoadFromFile swaps in a picture before each play.
        /// </summary>
        JigsawGame jigsaw;
        /// <summary>
        /// Each screen object is created once in LoadContent and reused, so entering a screen
        /// always goes through its Reset rather than a new instance.
        /// </summary>
        MainMenu mainmenu;
        StartMenu startmenu;
        JigsawMenu jigsawselect;
        LoadMenu loadmenu;
        /// <summary>
        /// Reached from the main menu's load choice when ShowPurchaseScreen returns true, and from
        /// the puzzle when a second pad joins in trial mode; SetReturnToScreen records the screen
        /// code for each case.
        /// </summary>
        PurchaseMenu purchasemenu;
        /// <summary>
        /// Lets the player shrink the picture to fit the display; the factor it produces ends up in
        /// settingsfile and is applied in Draw.
        /// </summary>
        ScreenSize screensizesetting;
        LogoScreen logoscreen;
        /// <summary>
        /// Built with the content manager and a colour in its constructor, rather than through
        /// LoadContent like the other screens.
        /// </summary>
        Promotions_Panel.Promotions promotionsscreen;
        
        /// <summary>
        /// Pad chosen on the start menu; every screen keeps its own copy, so all of them are
        /// updated when the start menu finishes.
        /// </summary>
        PlayerIndex playerone;
        /// <summary>
        /// Defaults to the second pad, but CheckForPlayerTwoStart replaces it with whichever other
        /// pad pressed Back.
        /// </summary>
        PlayerIndex playertwo;
        /// <summary>
        /// Gates CheckForPlayerTwoStart; in the full game it stays true once set, so later Back
        /// presses by other pads are ignored.
        /// </summary>
        bool playertwoenabled = false;

        /// <summary>
        /// Passed into most screens' Update and Draw, and ticked by CheckMusic at the end of every
        /// Update.
        /// </summary>
        AudioManager audiocontroller;

        /// <summary>
        /// Holds SizeMod, the fraction of the 1280 by 720 area the picture fills on screen; it is
        /// created with defaults in LoadContent and takes stored values when LoadSettings succeeds.
        /// </summary>
        SettingsFile settingsfile;

        /// <summary>
        /// Screen codes: 0 start menu, 1 main menu, 2 puzzle selection, 3 load menu, 4 purchase, 5
        /// screen size, 6 logo, 7 promotions, 11 the puzzle. Update and Draw switch on the same
        /// values, and a value with no case is neither updated nor drawn.
        /// </summary>
        int currentscreen = 6;

        /// <summary>
        /// Only the device manager and content root are set here; everything else waits for
        /// Initialize and LoadContent.
        /// </summary>
        public Jigsaw() : base()
        {
            graphics = new GraphicsDeviceManager(this);
            // The ContentManager resolves every asset name it is given relative to this folder.
            Content.RootDirectory = "Content";            
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // In XNA, base.Initialize calls LoadContent, so all screens are built before the
            // buffer size, player indices and gamer services below are set.
            base.Initialize();

            // Setup the size of the final rendering.
            graphics.PreferredBackBufferHeight = 720;
            // The same 1280 by 720 size is hard-coded in Draw for the render target and the
            // scaling rectangles, so both places have to agree.
            graphics.PreferredBackBufferWidth = 1280;
            // Windowed mode; the shrink factor in Draw is what adapts the picture to the display.
            graphics.IsFullScreen = false;
            // The device already exists at this point, so the new preferred size only takes effect
            // through ApplyChanges.
            graphics.ApplyChanges();

            // The game runs with a variable time step.
            this.IsFixedTimeStep = false;
            
            // Setup which players will ever be recognised by the game.
            playerone = PlayerIndex.One;
            playertwo = PlayerIndex.Two;
            playertwoenabled = false;

            // Repeats the field initialiser so the game always opens on the logo screen.
            currentscreen = 6;

            // Initialise the Gamer Services to use with the game.
            GamerServices.gamerservices = new GamerServicesManager(this);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Ensure the screen size settings are setup with their defaults.
            SetupDefaultSettings();

            // Creates the game and gives it the pointer to the type of Player1 to use.
            jigsaw = new JigsawGame();
            // Each screen loads its own assets from a subfolder of the content root, named by the
            // trailing-slash prefix passed to it.
            jigsaw.LoadContent(Content, "jigsaw/");

            // Sets up the menu.
            mainmenu = new MainMenu();
            mainmenu.LoadContent(Content, "MainMenu/");
            // Set now so the main menu has a pad before the start menu finishes; it is overwritten
            // with the chosen pad then.
            mainmenu.SetPlayerOneController = playerone;

            startmenu = new StartMenu();
            startmenu.LoadContent(Content, "StartMenu/");

            jigsawselect = new JigsawMenu();
            jigsawselect.LoadContent(Content, "SelectionMenu/");
            
            loadmenu = new LoadMenu();
            loadmenu.LoadContent(Content, "LoadMenu/");

            logoscreen = new LogoScreen();
            logoscreen.LoadContent(Content, "Logo/");
                        
            // Player two always starts disabled, so the check below disables it in the puzzle
            // until CheckForPlayerTwoStart lets a pad join.
            playertwoenabled = false;
            jigsaw.SetPlayerOneController = playerone;
            jigsaw.SetPlayerTwoController = playertwo;

            audiocontroller = new AudioManager();
            // Must exist before the first Update, which passes it to the logo screen and calls
            // CheckMusic on it.
            audiocontroller.Initialise(Content);

            purchasemenu = new PurchaseMenu();
            purchasemenu.LoadContent(Content, "PurchaseMenu/");

            screensizesetting = new ScreenSize();
            screensizesetting.LoadContent(Content, "ScreenSize/");

            promotionsscreen = new Promotions_Panel.Promotions(Content, Color.Yellow);
               
            if (playertwoenabled == false)
            {
                jigsaw.DisablePlayerTwo();
            }
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            jigsaw = null;
            jigsawselect = null;
            loadmenu = null;
            purchasemenu = null;
            screensizesetting = null;
            mainmenu = null;
            promotionsscreen = null;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Filled by each screen's Update through its out parameter; its meaning depends on the
            // screen, and it is only acted on when that Update returns true.
            int selected = 0;

            // Exactly one screen is updated per frame; a change of currentscreen made here shows
            // in the same frame's Draw, which switches on the same field.
            switch (currentscreen)
            {
                // Start menu: once it finishes, the chosen pad and storage device are pushed to
                // every screen before any of them is used.
                case 0:
                    // Call the menu to act on the input.
                    if (startmenu.Update(gameTime.ElapsedGameTime.Milliseconds, out selected, audiocontroller) == true)
                    {
                        currentscreen = 1;
                        playerone = startmenu.PlayerOneController;

                        mainmenu.SetPlayerOneController = playerone;
                        jigsaw.SetPlayerOneController = playerone;
                        jigsawselect.SetPlayerOneController = playerone;
                        loadmenu.SetPlayerOneController = playerone;
                        purchasemenu.SetPlayerOneController = playerone;
                        screensizesetting.SetPlayerOneController = playerone;
                        // Only the load menu receives the storage device here; the puzzle gets
                        // startmenu.StorageDir on each start or load call instead.
                        loadmenu.SetStorage = startmenu.StorageDir;

                        // The main menu is reset here and again when the screen-size screen exits,
                        // so it is fresh on either path.
                        mainmenu.Reset();

                        // LoadSettings fails both when no storage device was chosen and when the
                        // settings file cannot be read; either way the screen-size screen comes
                        // before the main menu.
                        if (LoadSettings() == false) // Could not load file and settings, configure now.
                        {
                            currentscreen = 5;
                            screensizesetting.Reset();
                            // The setting screen starts from the current factor: 0.9 from the logo
                            // screen when no storage was chosen, or whatever InitialiseSettings
                            // left when the file failed to load.
                            screensizesetting.Setup(settingsfile.SizeMod);

                            // Setup must read the old factor before this overwrite, otherwise the
                            // setting screen would always start from full size.
                            settingsfile.SizeMod = 1.0f; // Until its changed, the screen is back to full size to setup correctly.
                        }
                    }
                    break;
                // Main menu choices: 1 resume a saved puzzle, 2 start a new one, 3 screen size, 4
                // promotions, -1 quit; any other value leaves the menu showing.
                case 1:
                    // Call the menu to act on the input.
                    if (mainmenu.Update(gameTime.ElapsedGameTime.Milliseconds, out selected, audiocontroller) == true)
                    {
                        switch (selected)
                        {
                            case 1:
                                // When ShowPurchaseScreen returns true, the load menu is placed
                                // behind the purchase screen, which records 3, the load menu, as
                                // its return screen; otherwise the load menu opens directly.
                                if (purchasemenu.ShowPurchaseScreen())
                                {
                                    currentscreen = 4;
                                    purchasemenu.SetReturnToScreen = 3;
                                    purchasemenu.Reset();
                                    // This break leaves the inner switch, which skips the direct
                                    // jump to the load menu below.
                                    break;
                                }

                                currentscreen = 3;
                                loadmenu.Reset();
                                break;
                            case 2:
                                currentscreen = 2;
                                jigsawselect.Reset();
                                break;
                            case 3:
                                currentscreen = 5;
                                screensizesetting.Reset();
                                screensizesetting.Setup(settingsfile.SizeMod);
                                // Same order as after the start menu: Setup reads the current
                                // factor before it is forced to 1.0 for the setting screen.
                                settingsfile.SizeMod = 1.0f; // Until its changed, the screen is back to full size to setup correctly.
                                break;
                            case 4:
                                currentscreen = 7;
                                promotionsscreen.Reset();
                                break;
                            case -1:
                                // Exit ends the run after this frame; the rest of Update,
                                // including base.Update and CheckMusic, still runs.
                                this.Exit();
                                break;
                        }
                    }
                    break;
                // Puzzle selection: values 0 to 14 each name one picture, used both as the content
                // asset under Puzzles/ and as the save name passed with the storage device, and -1
                // goes back. The load menu maps the same numbers to the same names, so both lists
                // must stay in the same order.
                case 2:
                    if (jigsawselect.Update(gameTime.ElapsedGameTime.Milliseconds, out selected, audiocontroller) == true)
                    {
                        switch (selected)
                        {
                            case -1:
                                currentscreen = 1;
                                mainmenu.Reset();
                                break;
                            case 0:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/Baubles", GraphicsDevice, "Baubles", startmenu.StorageDir);                                
                                // Each new puzzle starts with this pair of calls: the picture
                                // first, then Reset with the piece size for the difficulty picked
                                // on the selection screen.
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 1:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/Candles", GraphicsDevice, "Candles", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11; // Changes to the jigsaw itself
                                break;
                            case 2:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/ColorfulBaubles", GraphicsDevice, "ColorfulBaubles", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 3:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/Panels", GraphicsDevice, "Panels", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 4:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/Reindeer", GraphicsDevice, "Reindeer", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 5:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/Santa", GraphicsDevice, "Santa", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 6:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/SantaStar", GraphicsDevice, "SantaStar", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 7:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/SimpleSnowman", GraphicsDevice, "SimpleSnowman", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 8:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/Sleigh", GraphicsDevice, "Sleigh", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 9:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/SleighRide", GraphicsDevice, "SleighRide", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 10:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/SnowGlobe", GraphicsDevice, "SnowGlobe", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 11:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/SnowmanBlue", GraphicsDevice, "SnowmanBlue", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 12:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/SnowmanFamily", GraphicsDevice, "SnowmanFamily", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 13:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/TreeOnAHill", GraphicsDevice, "TreeOnAHill", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                            case 14:
                                jigsaw.StartNewJigsaw(Content, "Puzzles/XmasTree", GraphicsDevice, "XmasTree", startmenu.StorageDir);                                
                                jigsaw.Reset(jigsawselect.GetDifficultyPieceSize);
                                currentscreen = 11;
                                break;
                        }
                    }
                    break;
                // Load menu: uses the same 0 to 14 numbering as the selection screen, and a false
                // result from LoadFromFile sends the player back to the main menu.
                case 3:
                    if (loadmenu.Update(gameTime.ElapsedGameTime.Milliseconds, out selected, audiocontroller) == true)
                    {
                        switch (selected)
                        {
                            case -1:
                                currentscreen = 1;
                                mainmenu.Reset();
                                break;
                            case 0:
                                // Unlike a new puzzle, no Reset follows a successful load, so the
                                // puzzle keeps whatever state LoadFromFile restored.
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "Baubles", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 1:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "Candles", startmenu.StorageDir) == true)
                                    currentscreen = 11;
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 2:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "ColorfulBaubles", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 3:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "Panels", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 4:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "Reindeer", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 5:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "Santa", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 6:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "SantaStar", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 7:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "SimpleSnowman", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 8:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "Sleigh", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 9:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "SleighRide", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 10:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "SnowGlobe", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 11:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "SnowmanBlue", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 12:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "SnowmanFamily", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 13:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "TreeOnAHill", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                            case 14:
                                if (jigsaw.LoadFromFile(Content, GraphicsDevice, "XmasTree", startmenu.StorageDir) == true)
                                {
                                    currentscreen = 11;
                                }
                                else
                                {
                                    currentscreen = 1;
                                    mainmenu.Reset();
                                }
                                break;
                        }
                    }
                    break;
                // The purchase menu's result names the next screen: 1 and -1 the main menu, 2
                // selection, 3 load, 11 back into the puzzle, and 0 keeps it showing. The values 3
                // and 11 are the ones this class passes to SetReturnToScreen.
                case 4: // necessary purchase screen.
                    if (purchasemenu.Update(gameTime.ElapsedGameTime.Milliseconds, out selected, audiocontroller) == true)
                    {
                        switch (selected)
                        {
                            case 0:
                                break;
                            case -1:
                                mainmenu.Reset();
                                currentscreen = 1; // Escape through back button.
                                break;
                            case 1:
                                mainmenu.Reset();
                                currentscreen = 1; // Main menu required
                                break;
                            case 2:                                         // Start Game
                                jigsawselect.Reset();
                                currentscreen = 2; // Jigsaw menu required.
                                break;
                            case 3:                                         // Load Game
                                loadmenu.Reset();
                                currentscreen = 3; // Load menu required.
                                break;
                            case 11:                                        // Start Game
                                // Returning to the puzzle skips Reset, so the game in progress
                                // carries on.
                                currentscreen = 11;                         // Jigsaw required.
                                break;
                        }
                    }
                    break;
                // Screen-size setting: its Update has no selection output; true means the player
                // left the screen, and the chosen factor is then handed to the settings.
                case 5:
                    if (screensizesetting.Update(gameTime.ElapsedGameTime.Milliseconds, audiocontroller) == true) // Exit selection. Sets new screen size.
                    {
                        currentscreen = 1;
                        mainmenu.Reset();
                        // Until this call SizeMod stays at 1.0, so the setting screen itself is
                        // drawn full size; from the next Draw the new factor scales the whole
                        // picture.
                        settingsfile.SetNewScreenScale(screensizesetting.GetScreenSizeMod);
                    }
                    break;
                // Logo: when it finishes, the start menu follows and SizeMod becomes 0.9, so menus
                // show at 90 percent until settings are loaded or chosen.
                case 6:
                    if (logoscreen.Update(gameTime.ElapsedGameTime.Milliseconds, audiocontroller))
                    {
                        currentscreen = 0;
                        settingsfile.SizeMod = 0.9f;
                    }
                    break;
                case 7:
                    // Promotions read input straight from player one's pad, which is passed in
                    // each frame.
                    if (promotionsscreen.Update(gameTime.ElapsedGameTime.Milliseconds, playerone))
                    {
                        currentscreen = 1;
                        mainmenu.Reset();
                    }
                    break;

                // The pad check runs before the puzzle updates; in trial mode it can switch
                // currentscreen to the purchase screen, yet jigsaw.Update still runs this frame.
                case 11:
                    CheckForPlayerTwoStart(); // Optional, can be activated if game is running for one player but want to support a second as well.
                    
                    // Call the menu to act on the input.
                    if (jigsaw.Update(gameTime.ElapsedGameTime.Milliseconds, audiocontroller) == true)
                    {
                        currentscreen = 1; //mainmenu should only return on true 
                        mainmenu.Reset();
                    }
                    break;
            }

            // Runs the game's components after the current screen has acted.
            base.Update(gameTime);

            // Music control. Needed to keep it ticking along smoothly.
            audiocontroller.CheckMusic(gameTime.ElapsedGameTime.Milliseconds);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Set the render target
            RenderTarget2D rendertarget = new RenderTarget2D(GraphicsDevice, 1280, 720, false, GraphicsDevice.DisplayMode.Format, DepthFormat.Depth24);
            // A fresh 1280 by 720 target is made every frame and disposed at the end of Draw, so
            // every screen draws in the same fixed coordinate space whatever SizeMod is.
            GraphicsDevice.SetRenderTarget(rendertarget);

            // Clear to a darkish red in case of bad rendering or other issues. Red should be obvious against black borders.
            GraphicsDevice.Clear(new Color(179, 0, 0));

            // All screens share one Begin/End pair with default settings, so sprites appear in the
            // order a screen submits them.
            spriteBatch.Begin();
            // Same screen codes as Update; a code with no case here shows only the red clear
            // colour.
            switch (currentscreen)
            {
                case 0:
                    startmenu.Draw(spriteBatch, audiocontroller);
                    break;
                case 1:
                    // Draw graphics
                    mainmenu.Draw(spriteBatch, audiocontroller);
                    break;
                case 2:
                    // Show the whole image of the puzzle, or load the game and jumble the pieces.
                    jigsawselect.Draw(spriteBatch);
                    break;
                case 3:
                    // Load a previously saved jigsaw.
                    loadmenu.Draw(spriteBatch);
                    break;
                case 4:
                    // Purchase screen when feature not available
                    purchasemenu.Draw(spriteBatch);
                    break;
                case 5:
                    // Set the required screen size to fill the current display.
                    screensizesetting.Draw(spriteBatch, audiocontroller);
                    break;
                case 6:
                    // Draw the logo splash screen.
                    logoscreen.Draw(spriteBatch);
                    break;
                case 7:
                    promotionsscreen.Draw(spriteBatch);
                    break;
                case 11:
                    jigsaw.Draw(spriteBatch, audiocontroller);
                    break;
            }
            spriteBatch.End();

            // End drawing to the rendering target.
            GraphicsDevice.SetRenderTarget(null); // Sets to drawing the entire screen.


            // Clear to a darkish red in case of bad rendering or other issues. Red should be obvious against black borders.
            GraphicsDevice.Clear(new Color(179, 0, 0));

            // Second pass: the finished 1280 by 720 image is drawn onto the back buffer as a
            // single sprite.
            spriteBatch.Begin();
            #region Render to screen
            // Draw the rendering target onto the entire screen at a resized default screen.
            Rectangle finalrect = new Rectangle(0, 0, 1280, 720);
            // The destination is centred and shrunk by SizeMod. With 0.9 each margin is 5 percent,
            // giving about 64, 36 with a size of 1152 by 648; at 1.0 it fills the whole 1280 by
            // 720 buffer. Values above 1.0 give negative offsets and a picture larger than the
            // screen.
            Rectangle rendertoscreen = new Rectangle((int)(1280 * ((1.0f - settingsfile.SizeMod) / 2.0f)), (int)(720 * ((1.0f - settingsfile.SizeMod) / 2.0f)), (int)(1280 * settingsfile.SizeMod), (int)(720 * settingsfile.SizeMod));
            // finalrect is the source rectangle and covers the whole target; White leaves its
            // colours unchanged.
            spriteBatch.Draw(rendertarget, rendertoscreen, finalrect, Color.White);
            #endregion
            spriteBatch.End();

            // Dispose of the rendering target
            rendertarget.Dispose();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Called only while the puzzle is showing. Any pad other than player one's that holds Back
        /// joins as player two. The pads are checked One to Four, so if several hold Back in the
        /// same frame the highest-numbered one wins.
        /// </summary>
        void CheckForPlayerTwoStart()
        {
            if (playertwoenabled == false)
            {
                if (playerone != PlayerIndex.One)
                {
                    if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back) == true)
                    {
                        playertwo = PlayerIndex.One;
                        playertwoenabled = true;
                    }
                }
                if (playerone != PlayerIndex.Two)
                {
                    if (GamePad.GetState(PlayerIndex.Two).IsButtonDown(Buttons.Back) == true)
                    {
                        playertwo = PlayerIndex.Two;
                        playertwoenabled = true;
                    }
                }
                if (playerone != PlayerIndex.Three)
                {
                    if (GamePad.GetState(PlayerIndex.Three).IsButtonDown(Buttons.Back) == true)
                    {
                        playertwo = PlayerIndex.Three;
                        playertwoenabled = true;
                    }
                }
                if (playerone != PlayerIndex.Four)
                {
                    if (GamePad.GetState(PlayerIndex.Four).IsButtonDown(Buttons.Back) == true)
                    {
                        playertwo = PlayerIndex.Four;
                        playertwoenabled = true;
                    }
                }

                // In the full game the new pad is handed to the puzzle and the purchase menu. In
                // trial mode the join is undone, and the purchase screen opens with 11 as its
                // return screen.
                if (playertwoenabled == true)
                {
                    if (GamerServices.gamerservices.IsTrialMode == false)
                    {
                        jigsaw.SetPlayerTwoController = playertwo; // In case playertwo has just been activated.
                        // From now on the purchase menu reads the second player's pad as its
                        // player one.
                        purchasemenu.SetPlayerOneController = playertwo;
                    }
                    else
                    {
                        // Because the flag goes back to false, the pads are checked again on the
                        // next puzzle frame, so a Back still held after returning reopens the
                        // purchase screen.
                        playertwoenabled = false; // Multiplayer is not available for this game.
                        if (currentscreen == 11)
                        {
                            purchasemenu.Reset();
                            purchasemenu.SetReturnToScreen = 11;
                            currentscreen = 4;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when a storage device was chosen and the file named settings loaded.
        /// With no device the settings object is left as it is, while a failed load resets it with
        /// InitialiseSettings.
        /// </summary>
        public bool LoadSettings()
        {
            if (startmenu.StorageDir == null) // Storage device is empty. Can't setup.
            {
                return false;
            }

            settingsfile.SDevice = startmenu.StorageDir;
            if (settingsfile.LoadData("settings") == false)
            {
                // A failed load restores defaults before returning false; the caller then opens
                // the screen-size screen.
                settingsfile.InitialiseSettings();
                return false; // Load file unavailable. User will need to setup the game.
            }

            // Otherwise the game completed loaded the game settings successfully.
            return true;
        }

        /// <summary>
        /// Called from LoadContent so settingsfile exists before the first Draw, which reads
        /// SizeMod every frame.
        /// </summary>
        public void SetupDefaultSettings()
        {
            settingsfile = new SettingsFile();
            settingsfile.InitialiseSettings();
        }
    }
}
