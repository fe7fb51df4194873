/*
 * Runs a one- or two-player jigsaw puzzle on top of BaseGame. A picture is fitted onto a
 * 1024-pixel square and cut into a square grid of pieces, with each piece's shape taken from mask
 * cells in a strip texture. Players pick pieces from scrolling five-slot lists, turn them, and
 * drop them onto the board with their cursors. Building is spread over updates: playstate 4
 * creates one new piece per update and then shuffles and groups them, while playstate 5 rebuilds
 * one piece per update from a save file's stored sockets and positions. When loading ends,
 * CreateDisplayGrid fills both players' lists with indices into the shared pieces array, and they
 * are rebuilt after each placement or scroll. Each successful placement saves the game, and the
 * playstate field shared with the base class picks what Draw shows and which input handler DoInput
 * runs.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;


namespace Jigsaw
{
    /// <summary>
    /// Holds one puzzle at a time. Reset(int) sets up the state below for a new puzzle and
    /// LoadFromFile sets it up for a saved one; both leave loading true, so DoGameUpdate builds the
    /// piece textures before play can start.
    /// </summary>
    public class JigsawGame : BaseGame
    {
        //Pieces For the game
        //size as in the actual tile size
        private int JigsawSize;
        /// <summary>
        /// Width in pixels of one tile on the 1024-square picture, which is 1024 divided by the
        /// pieces per side; for 4 per side it is 256. Hit tests and piece textures are sized from
        /// it.
        /// </summary>
        private int JigsawTileSize;
        /// <summary>
        /// Shared by both players. Creation fills it row by row, so index y * JigsawSize + x is
        /// cell (x, y) until the shuffle at the end of loading. The display grids store indices
        /// into this array, so after any reorder or placement they are stale until
        /// CreateDisplayGrid runs.
        /// </summary>
        private JigsawPiece[] pieces;
        //The largest Texture straight from disk (adjusted for tile sizes when loaded)
        private Texture2D picturetexture;
        //The graphics device - required for some rendering operations
        GraphicsDevice graphicsdevice;

        //Playerdisplaygrids hold the links to the pieces that are displayed
        private int[]         PlayerOneDisplayGrid;
        /// <summary>
        /// Each grid holds five indices into pieces, or -1 for an empty slot; slot 2 is the one the
        /// player acts on.
        /// </summary>
        private int[]         PlayerTwoDisplayGrid;
        //Playerindex holds pointers to the grids, 2 is the middle of the grid data
        private int           PlayerOneGridIndex;
        /// <summary>
        /// Scroll position of player one's list. The middle slot shows unplaced piece number offset
        /// + 2, counting from zero in array order, so -2 puts the first unplaced piece in the
        /// middle. Scrolling keeps it between -2 and the unplaced count minus 3.
        /// </summary>
        private int           PlayerOneGridOffset;
        /// <summary>
        /// Number of pieces not yet placed, counted by CreateDisplayGrid and shown on screen as the
        /// remaining count.
        /// </summary>
        private int           PlayerOneGridSize;
        /// <summary>
        /// Milliseconds left before player one's scroll, turn and place actions respond again; each
        /// accepted action sets it to 250.
        /// </summary>
        private int           PlayerOneButtonDelay;
        
        private int           PlayerTwoGridIndex;
        private int           PlayerTwoGridOffset;
        private int           PlayerTwoGridSize;        
        /// <summary>
        /// Same role as PlayerOneButtonDelay for player two; Reset and LoadFromFile start it at
        /// 500.
        /// </summary>
        private int           PlayerTwoButtonDelay;

        //Texture which holds the puzzle pieces
        private Texture2D     piecestexture;
        //Texture which holds the second player cursor
        private Texture2D     cursortexture;
        //Screen which indicates the player has completed the puzzle
        private Texture2D     levelcompletetexture;
        //Loading Screen
        private Texture2D     loadleveltexture;
        //for the loading bar
        private Texture2D     basecolortexture;
        //for covering the second player display area, if not enabled
        private Texture2D     playertwooverlaytexture;

        //Render area, where playercursors can go and all the pieces are displayed
        private Rectangle     viewwindow;
        //the display Position(top and left sides are cut off)
        private Vector2       viewoffset;

        //Phsyical player cursor locations
        private Vector2       PlayerOneCursorPosition;
        /// <summary>
        /// Cursor centres in screen pixels. The input handlers keep them inside viewwindow, and
        /// each new or loaded puzzle puts them back at 640, 360.
        /// </summary>
        private Vector2       PlayerTwoCursorPosition;

        //Font for use in displaying loading, inputscreen status text
        private SpriteFont    loadingfont;

        //Timer display
        private SpriteFont    timefont;

        //Loading Flags and pointers
        private bool          loading;
        /// <summary>
        /// Index of the next piece to build. It counts up to the total, which ends loading, and it
        /// also drives the loading bar.
        /// </summary>
        private int           loadpieceindex;
        /// <summary>
        /// Grid cell of the next new piece; DoLoadPhase steps it across each row and then down.
        /// </summary>
        private int           loadposx;
        private int           loadposy;
        /// <summary>
        /// Pieces per side chosen for this puzzle, so the puzzle has piecesize * piecesize pieces.
        /// </summary>
        private int           piecesize;
        /// <summary>
        /// Mask cell for the next piece's left edge. It is 0 at the start of a row; otherwise it is
        /// the complement of the previous piece's right edge, so 1 becomes 2 and 2 becomes 1.
        /// </summary>
        private int           loadrighttag;

        //Shared elements between jigsasws
        private long          timeexp;

        //Saved Game Data
        private SaveFile    savefile;
        /// <summary>
        /// Name passed to SaveFile.SaveData after each placement and to LoadData when a game is
        /// resumed.
        /// </summary>
        private string      savefilename;
        /// <summary>
        /// Content name of the picture, written into the save header so that LoadFromFile can load
        /// the same image.
        /// </summary>
        private string      imagefilename;
        /// <summary>
        /// Filled by SaveFile.LoadData when a saved game is resumed.
        /// </summary>
        private string      datelastplayed;

        //Needed to setup the next level
        public override void LoadContent(ContentManager content,string contentrootfolder)
        {
            // These fonts and textures are shared by every puzzle. The view window set at the end
            // is the 700-pixel square board, so the 1024-pixel picture is drawn at a scale of 700
            // / 1024, about 0.68.
            base.LoadContent(content, contentrootfolder);
            // JigsawCuts is read by CreateMask as a strip of 256-pixel square mask cells, and an
            // edge's lugs value picks the cell.
            piecestexture  = content.Load<Texture2D>(contentrootfolder + "JigsawCuts");
            cursortexture = content.Load<Texture2D>(contentrootfolder + "Cursor");
            levelcompletetexture = content.Load<Texture2D>(contentrootfolder + "LevelComplete");
            loadleveltexture = content.Load<Texture2D>(contentrootfolder + "Loading");
            basecolortexture = content.Load<Texture2D>(contentrootfolder + "basewhite");
            loadingfont = content.Load<SpriteFont>(contentrootfolder + "Menu");
            timefont = content.Load<SpriteFont>(contentrootfolder + "TimeFont");
            playertwooverlaytexture = content.Load<Texture2D>(contentrootfolder + "Player2overlay");
            //default view Rectangle
            viewwindow = new Rectangle(290, 10, 700, 700);
        }

        /// <summary>
        /// Starts a fresh puzzle. The device and picture are set before Reset because the loading
        /// steps that follow read both; the save file is only written later, after a placement.
        /// </summary>
        public void StartNewJigsaw(ContentManager content,string imagefile,GraphicsDevice gdevice,string savefile,StorageContainer storagedevice)
        {
            graphicsdevice = gdevice;
            imagefilename = imagefile;
            // The loaded picture is replaced by its 1024-square copy, so every later size and
            // position assumes a 1024 by 1024 picture.
            picturetexture = content.Load<Texture2D>(imagefile);
            //Reformat the 4:3 or 3:4 textures for loading this way. This also helps creation
            picturetexture = FormatMainPicture(picturetexture);

            savefilename = savefile;
            this.savefile = new SaveFile();
            this.savefile.SDevice = storagedevice;

            // Called last, once the picture, the device and the save target exist.
            Reset();
        }

        /// <summary>
        /// Scales the picture to fit a black 1024-pixel square, keeping its aspect ratio and
        /// centring it. For example, an 800 by 600 picture becomes 1024 by 768 drawn at y = 128,
        /// which leaves 128-pixel black bands above and below.
        /// </summary>
        public Texture2D FormatMainPicture(Texture2D mainpic)
        {
            RenderTarget2D  resizedtexture;
            SpriteBatch     sb = new SpriteBatch(graphicsdevice);

            // Render target in the display's format; what is drawn into it becomes the returned
            // texture.
            resizedtexture = new RenderTarget2D(graphicsdevice, 1024, 1024, false, graphicsdevice.DisplayMode.Format, DepthFormat.Depth24);
            graphicsdevice.SetRenderTarget(resizedtexture);
            graphicsdevice.Clear(Color.Black);

            sb.Begin();
            Rectangle Source;
            Rectangle Destination;
            int newwidth;
            int newheight;
            // The longer side is scaled to exactly 1024 and the shorter side by the same factor,
            // truncated to whole pixels. Square pictures take the else branch and fill the whole
            // square.
            if (mainpic.Height > mainpic.Width)
            {
                newheight = 1024;
                newwidth = (int)(mainpic.Width * (1024f / mainpic.Height));
            }
            else
            {
                newwidth = 1024;
                newheight = (int)(mainpic.Height * (1024f / mainpic.Width));
            }
            Source = new Rectangle(0,0,mainpic.Width,mainpic.Height);
            Destination = new Rectangle((1024 - newwidth) / 2, (1024 - newheight) / 2, newwidth, newheight);
            sb.Draw(mainpic, Destination, Source, Color.White);
            sb.End();
            sb.Dispose();
            // Rendering is switched back to the back buffer before the target is handed out as a
            // texture.
            graphicsdevice.SetRenderTarget(null);
            return resizedtexture;
        }

        /// <summary>
        /// One step of resuming a saved game, run once per update while playstate is 5. It rebuilds
        /// the texture of one stored piece from its saved sockets and position, and gives the piece
        /// a random starting rotation if it is not placed. Pieces keep their saved order, so there
        /// is no shuffle; after the last piece, loading ends and the display lists are built.
        /// </summary>
        public void DoLoadPhaseFromFile()
        {
            Random rnd = new Random();
            //updatingvars
            pieces[loadpieceindex].MyTexture = CreatePieceTexture(JigsawTileSize, pieces[loadpieceindex].Sockets, pieces[loadpieceindex].Position);
            pieces[loadpieceindex].Visible = true;
            if (!pieces[loadpieceindex].Placed)
            {
                pieces[loadpieceindex].SetupRotation(rnd.Next(4));
            }            
            loadpieceindex++;
            // loadpieceindex also serves as the loading bar's progress in DrawLoading.
            if (loadpieceindex == pieces.Count())
            {
                loading = false;
            }
            if (!loading)
            {
                CreateDisplayGrid();
            }
        }

        /// <summary>
        /// One step of building a new puzzle, run once per update while playstate is 4.
        /// CreateJigsaw builds the piece at (loadposx, loadposy); the cell then moves right and
        /// wraps to the next row. For 3 per side the cells go (0,0), (1,0), (2,0), (0,1) and so on.
        /// </summary>
        public void DoLoadPhase()
        {
            CreateJigsaw(picturetexture, piecesize, piecesize, graphicsdevice);
            loadposx++;
            if (loadposx > piecesize - 1)
            {
                loadposx = 0;
                loadposy++;
                // This reset comes after CreateJigsaw has set loadrighttag from the last piece of
                // the row, so the first piece of the new row gets a left edge of 0.
                loadrighttag = 0;
            }
            // CreateJigsaw has already advanced loadpieceindex, so this becomes true right after
            // the last piece is built.
            if (loadpieceindex == piecesize * piecesize)
            {
                loading = false;
            }

            if (!loading)
            {
                //do the last re-ordering effect
                Random rnd = new Random();
                int n;
                int j;
                JigsawPiece swap;
                // Each position is swapped with a random different position. Row-major order is
                // only needed while neighbours' edges are read during creation, and every piece's
                // sockets are set by now.
                for (n = 0; n < pieces.Count(); n++)
                {
                    swap = pieces[n];
                    j = rnd.Next(pieces.Count());
                    while (j == n)
                    {
                        j = rnd.Next(pieces.Count());
                    }
                    pieces[n] = pieces[j];
                    pieces[j] = swap;
                }
                // Grouping by type keeps the shuffled order within each group. The lists are built
                // only after this step because they hold indices into the final order.
                OrderPiecesByType();
                CreateDisplayGrid();
            }
        }

        /// <summary>
        /// Prepares a new puzzle of Piecessize by Piecessize pieces. Both lists are centred with
        /// offset -2, the loading state is cleared, and playstate 4 makes DoGameUpdate start
        /// DoLoadPhase. The array gets fresh empty pieces that the load steps fill in; no textures
        /// are built here.
        /// </summary>
        public override void Reset(int Piecessize)
        {
            base.Reset();
            
            PlayerOneGridIndex = 2;
            PlayerTwoGridIndex = 2;

            PlayerOneGridOffset = -2;
            PlayerTwoGridOffset = -2;

            PlayerTwoButtonDelay = 500;
            
            piecesize = Piecessize;
            loadposx = 0;
            loadposy = 0;
            loading = true;
            JigsawSize = piecesize;
            loadpieceindex = 0;
            loadrighttag = 0;

            int n;
            // Integer division cuts 1024 evenly only when Piecessize divides it. For example, 5
            // per side gives 204, leaving 4 pixels unused.
            int w = 1024 / piecesize;
            int h = 1024 / piecesize;
            playstate = 4;
            timeexp = 0;

            // For 4 per side, w is 256 and the view offset below is 51.2 pixels on each axis.
            JigsawTileSize = w;
            //20% of tile borders aren't displayed on the original so figure this out to start in the left corner.
            viewoffset = new Vector2(w * 0.2f, h * 0.2f);
            pieces = new JigsawPiece[piecesize * piecesize];
            for (n = 0; n < piecesize * piecesize; n++)
            {
                pieces[n] = new JigsawPiece();
            }

            //reset the players positions
            PlayerOneCursorPosition = new Vector2(640f, 360f);
            PlayerTwoCursorPosition = new Vector2(640f, 360f);   
        }

        /// <summary>
        /// Builds the piece at cell (loadposx, loadposy) into pieces[loadpieceindex] and then
        /// advances the index. lugs picks one mask cell per edge: X for the top drawn unrotated, Y
        /// for the right at 90 degrees, Z for the bottom at 180 and W for the left at 270. Outer
        /// edges get 0, inner edges get 1 or 2, and the neighbour's facing edge gets the other
        /// value.
        /// </summary>
        public void CreateJigsaw(Texture2D mainimage, int piecesx, int piecesy, GraphicsDevice gdevice)
        {
            float sx = 0;
            float sy = 0;
            Random rnd = new Random();
            // The picture is 1024 square, so this equals JigsawTileSize.
            int pw = mainimage.Width / piecesize;
            int ph = mainimage.Height / piecesize;
            sx = JigsawTileSize * loadposx;
            sy = JigsawTileSize * loadposy;
            Vector4 lugs = new Vector4(0, 0, 0, 0);
            // The right edge is 0 on the last column and random otherwise. The next piece reads
            // its complement through loadrighttag.
            if (loadposx == piecesx - 1)
            {
                lugs.Y = 0;
            }
            else
            {
                lugs.Y = rnd.Next(2) + 1;
            }
            // The top edge must match the bottom edge (Z) of the piece directly above. That piece
            // is JigsawSize places back because pieces are still in row-major order, and a 1 above
            // gives 2 here while anything else gives 1.
            if (loadposy != 0)
            {
                if (pieces[loadpieceindex - JigsawSize].Sockets.Z == 1)
                {
                    lugs.X = 2;
                }
                else
                {
                    lugs.X = 1;
                }
            }
            else
            {
                lugs.X = 0;
            }
            lugs.W = loadrighttag;
            // The bottom edge is 0 on the last row and random otherwise; the piece below copies
            // its complement into its own top edge.
            if (loadposy == JigsawSize - 1)
            {
                lugs.Z = 0;
            }
            else
            {
                lugs.Z = rnd.Next(2) + 1;
            }
            // The source point is the cell's top-left corner on the picture; for 4 per side, cell
            // (1, 2) is at (256, 512). The last argument is a random value from 0 to 3 passed on
            // to CreatePiece.
            pieces[loadpieceindex].CreatePiece(CreatePieceTexture(pw, lugs, new Vector2(sx, sy)), new Vector2((int)sx, (int)sy), lugs,rnd.Next(4));
            pieces[loadpieceindex].Visible = true;            
            if (lugs.Y == 1)
            {
                loadrighttag = 2;
            }
            else
            {
                loadrighttag = 1;
            }
            
            loadpieceindex++;
        }

        /// <summary>
        /// Rebuilds pieces grouped by TypeOfPiece 0, then 1, then 2, keeping the existing order
        /// inside each group. The new array has the same length and is filled only from these three
        /// types, so every piece needs one of them to leave no slot empty.
        /// </summary>
        private void OrderPiecesByType()
        {
            int n;
            int t = 0;
            JigsawPiece[] NewPieceArray = new JigsawPiece[pieces.Count()];
            for (n = 0; n < pieces.Count(); n++)
            {
                if (pieces[n].TypeOfPiece == 0)
                {
                    NewPieceArray[t] = pieces[n];
                    t++;
                }
            }
            for (n = 0; n < pieces.Count(); n++)
            {
                if (pieces[n].TypeOfPiece == 1)
                {
                    NewPieceArray[t] = pieces[n];
                    t++;
                }
            }
            for (n = 0; n < pieces.Count(); n++)
            {
                if (pieces[n].TypeOfPiece == 2)
                {
                    NewPieceArray[t] = pieces[n];
                    t++;
                }
            }
            pieces = NewPieceArray;
        }

        /// <summary>
        /// Tries to place player one's middle-slot piece at the cursor. It succeeds only when the
        /// cursor lies strictly inside the square that piece covers on the board and player one's
        /// rotation for it is 0. On success the piece is marked placed and the lists are rebuilt.
        /// </summary>
        private bool CheckClickPoint(Vector2 cursorpos)
        {
            if (PlayerOneDisplayGrid[PlayerOneGridIndex] == -1)
            {
                return false;
            }
            if ((cursorpos.X - viewwindow.X < 0) || (cursorpos.Y - viewwindow.Y < 0))
            {
                return false;
            }
            // Board pixels per picture pixel: 700 / 1024, about 0.684.
            float scale = ((float)1 / 1024) * viewwindow.Width;
            
            cursorpos.X = cursorpos.X - viewwindow.X;
            cursorpos.Y = cursorpos.Y - viewwindow.Y;
            int cx = (int)cursorpos.X;
            int cy = (int)cursorpos.Y;
            Vector2 pos;
            // Position is in picture pixels, so it is scaled into board pixels. For 4 per side the
            // target square is 256 * 0.684, about 175 pixels wide, and a piece at (256, 0) covers
            // roughly x 175 to 350 from the board's corner.
            pos = pieces[PlayerOneDisplayGrid[PlayerOneGridIndex]].Position * scale;
            if (cy > pos.Y)
            {
                if (cy < pos.Y + (JigsawTileSize * scale))
                {
                    if (cx > pos.X)
                    {
                        if (cx < pos.X + (JigsawTileSize * scale))
                        {
                            if (pieces[PlayerOneDisplayGrid[PlayerOneGridIndex]].GetRotationDegreesOne == 0)
                            {
                                pieces[PlayerOneDisplayGrid[PlayerOneGridIndex]].Placed = true;
                                // Removing a piece that comes before player two's selection shifts
                                // player two's unplaced list up by one. Their offset drops by one
                                // to keep the same piece in their middle slot, unless it is
                                // already at -2.
                                if ((playertwoenabled) && (PlayerTwoDisplayGrid[PlayerTwoGridIndex] > PlayerOneDisplayGrid[PlayerOneGridIndex]))
                                {
                                    if (PlayerTwoGridOffset > -2)
                                    {
                                        PlayerTwoGridOffset -= 1;
                                    }
                                }
                                
                                CreateDisplayGrid();
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Player two's counterpart of CheckClickPoint, using player two's rotation and adjusting
        /// player one's offset in the same way.
        /// </summary>
        private bool CheckClickPointTwo(Vector2 cursorpos)
        {
            if( PlayerTwoDisplayGrid[PlayerTwoGridIndex] == - 1)
            {
                return false;
            }
            if ((cursorpos.X - viewwindow.X < 0) || (cursorpos.Y - viewwindow.Y < 0))
            {
                return false;
            }
            float scale = ((float)1 / 1024) * viewwindow.Width;
            cursorpos.X = cursorpos.X - viewwindow.X;
            cursorpos.Y = cursorpos.Y - viewwindow.Y;
            int cx = (int)cursorpos.X;
            int cy = (int)cursorpos.Y;
            Vector2 pos;
            pos = pieces[PlayerTwoDisplayGrid[PlayerTwoGridIndex]].Position * scale;
            if (cy > pos.Y)
            {
                if (cy < pos.Y + (JigsawTileSize * scale))
                {
                    if (cx > pos.X)
                    {
                        if (cx < pos.X + (JigsawTileSize * scale))
                        {
                            if (pieces[PlayerTwoDisplayGrid[PlayerTwoGridIndex]].GetRotationDegreesTwo == 0)
                            {
                                pieces[PlayerTwoDisplayGrid[PlayerTwoGridIndex]].Placed = true;
                                if ((PlayerOneDisplayGrid[PlayerOneGridIndex] > PlayerTwoDisplayGrid[PlayerTwoGridIndex]))
                                {
                                    if (PlayerOneGridOffset > -2)
                                    {
                                        PlayerOneGridOffset -= 1;
                                    }
                                }
                                CreateDisplayGrid();
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the scene from playstate. States 4 and 5 show the loading screen; 3 (demo) and 2
        /// (quit) show every piece unrotated at its own position, forming the finished picture,
        /// with the quit screen on top for 2; any other value shows the play screen.
        /// </summary>
        public override void Draw(SpriteBatch spritebatch, AudioManager audio)
        {
            int n;
            Rectangle source;
            Rectangle dest;
            float scale = ((float)1 / 1024) * viewwindow.Width;
            if ((playstate == 4) || (playstate == 5))
            {
                DrawLoading(spritebatch);
            }
            else
            {
                if ((playstate == 3) || (playstate == 2)) //demo screen or quit screen                
                {
                    
                    base.Draw(spritebatch, audio);
                    for (n = 0; n < pieces.Count(); n++)
                    {
                        source = pieces[n].Source;
                        // The rotation origin is the texture's centre, so the destination corner
                        // is moved by half the scaled size. The scaled view offset then shifts
                        // every piece up and left by the 20% border.
                        dest = new Rectangle(
                                            (int)(pieces[n].Position.X*scale) + viewwindow.Left-(int)(viewoffset.X*scale) + (int)(source.Width*scale)/2,
                                            (int)(pieces[n].Position.Y*scale) + viewwindow.Top - (int)(viewoffset.Y*scale) + (int)(source.Height * scale / 2),
                                            (int)(source.Width*scale),
                                            (int)(source.Height*scale));
                        spritebatch.Draw(
                            pieces[n].MyTexture,
                            dest,
                            source,
                            Color.White,
                            MathHelper.ToRadians(0),
                            new Vector2(source.Width/2, source.Height/2),
                            SpriteEffects.None,
                            0);
                    }
                    if (playstate == 2) //quit screen
                    {
                        DrawQuitScreen(spritebatch,audio);
                    }
                }
                else
                {
                    
                    // Only placed pieces are drawn on the board; pieces still waiting appear only
                    // in the lists and under the cursors.
                    for (n = 0; n < pieces.Count(); n++)
                    {
                        if (pieces[n].Visible)
                        {
                            if (pieces[n].Placed)
                            {
                                source = pieces[n].Source;
                                dest = new Rectangle(
                                                    (int)(pieces[n].Position.X * scale) + viewwindow.Left - (int)(viewoffset.X * scale) + (int)(source.Width * scale) / 2,
                                                    (int)(pieces[n].Position.Y * scale) + viewwindow.Top - (int)(viewoffset.Y * scale) + (int)(source.Height * scale / 2),
                                                    (int)(source.Width * scale),
                                                    (int)(source.Height * scale));

                                spritebatch.Draw(
                                    pieces[n].MyTexture,
                                    dest,
                                    source,
                                    Color.White,
                                    0,
                                    new Vector2(source.Width / 2, source.Height / 2),
                                    SpriteEffects.None,
                                    0);
                            }
                        }
                    }

                    
                
                    // Player one's middle-slot piece follows the cursor, centred on it and turned
                    // by player one's own rotation for that piece.
                    if (PlayerOneDisplayGrid[PlayerOneGridIndex] > -1) 
                    {
                        source = pieces[PlayerOneDisplayGrid[PlayerOneGridIndex]].Source;
                        dest = 
                            new Rectangle((int)PlayerOneCursorPosition.X, (int)PlayerOneCursorPosition.Y, (int)(source.Width * scale), (int)(source.Height * scale));
                        spritebatch.Draw(
                            pieces[PlayerOneDisplayGrid[PlayerOneGridIndex]].MyTexture,
                            dest,
                            source,
                            Color.White,
                            MathHelper.ToRadians(pieces[PlayerOneDisplayGrid[PlayerOneGridIndex]].GetRotationDegreesOne),
                            new Vector2(source.Width / 2, source.Height / 2),
                            SpriteEffects.None,
                            0);
                    }

                    // Player two has a separate rotation, so both players can hold the same piece
                    // at different angles.
                    if (playertwoenabled)
                    {
                        if (PlayerTwoDisplayGrid[PlayerTwoGridIndex] > -1)
                        {
                            source = pieces[PlayerTwoDisplayGrid[PlayerTwoGridIndex]].Source;
                            dest =
                                new Rectangle((int)PlayerTwoCursorPosition.X, (int)PlayerTwoCursorPosition.Y, (int)(source.Width * scale), (int)(source.Height * scale));
                            spritebatch.Draw(
                                pieces[PlayerTwoDisplayGrid[PlayerTwoGridIndex]].MyTexture,
                                dest,
                                source,
                                Color.White,
                                MathHelper.ToRadians(pieces[PlayerTwoDisplayGrid[PlayerTwoGridIndex]].GetRotationDegreesTwo),
                                new Vector2(source.Width / 2, source.Height / 2),
                                SpriteEffects.None,
                                0);
                        }
                    }
                    base.Draw(spritebatch, audio);
                    DrawTilesList(spritebatch);
                    // With no second player, the overlay covers the right-hand list area starting
                    // at x 1095.
                    if (!playertwoenabled)
                    {
                        source = new Rectangle(0, 0, playertwooverlaytexture.Width,playertwooverlaytexture.Height);
                        dest = new Rectangle(1095, 0, source.Width, source.Height);
                        spritebatch.Draw(playertwooverlaytexture, dest, source, Color.White);
                    }
                    spritebatch.DrawString(timefont, "Time", new Vector2(1020, 620), new Color(33, 154, 0));
                    spritebatch.DrawString(timefont, ConvertToTimeString(timeexp), new Vector2(1000, 640), new Color(33, 154, 0));

                    spritebatch.DrawString(timefont, "Remaining", new Vector2(185, 620), new Color(33, 154, 0));
                    spritebatch.DrawString(timefont, "Pieces", new Vector2(210, 640), new Color(33, 154, 0));
                    // Both counts equal the number of unplaced pieces, so player one's count
                    // serves as the remaining total.
                    spritebatch.DrawString(timefont, PlayerOneGridSize.ToString(), new Vector2(220, 660), new Color(33, 154, 0));
                    // Playstate 1 draws the completion screen over the finished play screen.
                    if (playstate == 1)
                    {
                        DrawGameComplete(spritebatch);
                    }
                }
            }
        }

        /// <summary>
        /// Formats milliseconds as hh:mm:ss by repeated subtraction. For example, 3,725,000 ms is
        /// 3725 s; taking one hour leaves 125 and taking two minutes leaves 5, giving 01:02:05.
        /// Hours of 100 or more print with all their digits.
        /// </summary>
        private string ConvertToTimeString(long timems)
        {
            int hours = 0;
            int minuites = 0;

            timems = timems/1000;
            while (timems > 3599)
            {
                hours++;
                timems = timems - 3600;
            }
            while (timems > 59)
            {
                minuites++;
                timems = timems - 60;
            }
            return hours.ToString("00") + ":" + minuites.ToString("00") + ":" + timems.ToString("00");
        }

        /// <summary>
        /// Each update first advances loading by one piece, so a puzzle takes one update per piece
        /// to build. It then calls DoInput, which also runs during loading but only starts play
        /// once loading has ended.
        /// </summary>
        protected override void DoGameUpdate(int timems,AudioManager audiocontroller)
        {
            base.DoGameUpdate(timems,audiocontroller);
            if (loading)
            {
                switch (playstate)
                {
                    case 4:
                        DoLoadPhase();
                        break;
                    case 5:
                        DoLoadPhaseFromFile();
                        break;
                }
            }            
            DoInput(timems,audiocontroller);
        }

        /// <summary>
        /// Draws each player's five-slot list as 120-pixel squares centred at x 112 and x 1167,
        /// with rows 135 pixels apart from y 82. Slot 2, the one acted on, is centred at y 352.
        /// Each piece is shown with that player's rotation, so turning a piece also shows in the
        /// list.
        /// </summary>
        private void DrawTilesList(SpriteBatch spritebatch)
        {
            Rectangle source;
            Rectangle dest;

            int n;
            for (n = 0; n < 5; n++)
            {
                if (PlayerOneDisplayGrid[n] > -1)
                {

                    source = pieces[PlayerOneDisplayGrid[n]].Source;
                    dest = new Rectangle(
                                        112,
                                        82 + (135 * (n)),
                                        120,
                                        120);
                    spritebatch.Draw(
                        pieces[PlayerOneDisplayGrid[n]].MyTexture,
                        dest,
                        source,
                        Color.White,
                        MathHelper.ToRadians(pieces[PlayerOneDisplayGrid[n]].GetRotationDegreesOne),
                        new Vector2(source.Width / 2, source.Height / 2),
                        SpriteEffects.None,
                        0);
                }
                // Player two's list is drawn even with one player; Draw covers it afterwards with
                // the overlay.
                if (PlayerTwoDisplayGrid[n] > -1)
                {

                    source = pieces[PlayerTwoDisplayGrid[n]].Source;
                    dest = new Rectangle(
                                        1167,
                                        82 + (135 * (n)),
                                        120,
                                        120);
                    spritebatch.Draw(
                        pieces[PlayerTwoDisplayGrid[n]].MyTexture,
                        dest,
                        source,
                        Color.White,
                        MathHelper.ToRadians(pieces[PlayerTwoDisplayGrid[n]].GetRotationDegreesTwo),
                        new Vector2(source.Width / 2, source.Height / 2),
                        SpriteEffects.None,
                        0);
                }
            }
        }

        /// <summary>
        /// Rebuilds both five-slot lists from the unplaced pieces in array order and recounts them.
        /// A negative offset leaves the first slots empty, and a positive offset skips that many
        /// unplaced pieces first. For example, with offset 3, slots 0 to 4 hold unplaced pieces 3
        /// to 7, so slot 2 holds number 5.
        /// </summary>
        private void CreateDisplayGrid()
        {
            PlayerOneGridSize = 0;
            PlayerTwoGridSize = 0;
            PlayerOneDisplayGrid = new int[5] {-1, - 1, - 1, - 1, - 1};
            PlayerTwoDisplayGrid = new int[5] { -1, -1, -1, -1, -1 };

            int n;
            int tmpindex;
            int tmpoffset;

            tmpoffset = PlayerOneGridOffset;
            if (tmpoffset < 0)
            {
                // This equals -tmpoffset, so offsets -2 and -1 start filling at slots 2 and 1.
                tmpindex = 5 - (tmpoffset + 5);
                tmpoffset = 0;
            }
            else
            {
                tmpindex = 0;
            }
            
            for (n = 0; n < pieces.Count(); n++)
            {
                if (!pieces[n].Placed)
                {
                    if (tmpindex < 5)
                    {
                        if (tmpoffset == 0)
                        {
                            PlayerOneDisplayGrid[tmpindex] = n;
                            tmpindex++;
                        }
                        else
                        {
                            tmpoffset--;
                        }
                    }
                    // Every unplaced piece is counted, including those beyond the five slots.
                    PlayerOneGridSize++;
                }
            }

            tmpoffset = PlayerTwoGridOffset;
            if (tmpoffset < 0)
            {
                tmpindex = 5 - (tmpoffset + 5);
                tmpoffset = 0;
            }
            else
            {
                tmpindex = 0;
            }
            for (n = 0; n < pieces.Count(); n++)
            {
                if (!pieces[n].Placed)
                {
                    if (tmpindex < 5)
                    {
                        if (tmpoffset == 0)
                        {
                            PlayerTwoDisplayGrid[tmpindex] = n;
                            tmpindex++;
                        }
                        else
                        {
                            tmpoffset--;
                        }
                    }
                    PlayerTwoGridSize++;
                }
            }
            // The clamp runs after the slots are filled, so it takes effect on the next rebuild.
            // With 6 unplaced and offset 4, the offset becomes 3, the last value whose middle slot
            // still holds a piece (number 5).
            if (PlayerOneGridOffset + 3 > PlayerOneGridSize)
            {
                PlayerOneGridOffset = PlayerOneGridSize - 3;                
            }
            if (PlayerTwoGridOffset + 3 > PlayerTwoGridSize)
            {
                PlayerTwoGridOffset = PlayerTwoGridSize - 3;
            }
        }

        /// <summary>
        /// Each pixel keeps the colour from main where the mask's alpha is non-zero and becomes
        /// fully transparent otherwise. The alpha texture must be at least as large as main,
        /// because main's pixel count is read from it. Main is disposed once read, as the result
        /// takes its place.
        /// </summary>
        private Texture2D Mergetextures(Texture2D main, Texture2D alphatexture)
        {
            RenderTarget2D resultingtexture;

            resultingtexture = new RenderTarget2D(graphicsdevice, main.Width, main.Height);

            Color[] mainpixels = new Color[main.Width * main.Height];
            Color[] mapixels = new Color[main.Width * main.Height];
            Color[] respixels = new Color[main.Width * main.Height];
            // Both arrays use main's dimensions in row-major order, so index n is the same pixel
            // in each.
            main.GetData<Color>(mainpixels, 0, main.Width * main.Height);
            alphatexture.GetData<Color>(mapixels, 0, main.Width * main.Height);
            int n;
            for (n = 0; n < main.Width * main.Height; n++)
            {
                if (mapixels[n].A != 0)
                {
                    respixels[n] = mainpixels[n];
                }
                else
                {
                    respixels[n] = new Color(0, 0, 0, 0);
                }
            }
            resultingtexture.SetData<Color>(respixels, 0, main.Width * main.Height);
            mapixels = null;
            mainpixels = null;
            respixels = null;
            main.Dispose();
            return resultingtexture;
        }

        /// <summary>
        /// Renders mask cell index from the JigsawCuts strip, stretched to a destinationsize square
        /// and rotated by angle degrees about its centre. Cells are 256 pixels wide, so index 2
        /// starts at x 512, and everything outside the drawn cell stays transparent.
        /// </summary>
        private Texture2D CreateMask(int angle, int destinationsize, int index)
        {
            RenderTarget2D resultingtexture;
            SpriteBatch sb = new SpriteBatch(graphicsdevice);

            resultingtexture = new RenderTarget2D(graphicsdevice, destinationsize, destinationsize);

            graphicsdevice.SetRenderTarget(resultingtexture);
            graphicsdevice.Clear(Color.Transparent);

            sb.Begin();
            Rectangle Source = new Rectangle(index * 256, 0, 256, 256);
            // The origin is the cell's centre (128, 128), so placing the destination at half the
            // size centres the scaled, rotated cell in the target.
            Rectangle Destination = new Rectangle((destinationsize / 2), (destinationsize / 2), destinationsize, destinationsize);
            sb.Draw(piecestexture, Destination, Source, Color.White,MathHelper.ToRadians(angle),new Vector2(128,128),SpriteEffects.None,0);
            sb.End();
            graphicsdevice.SetRenderTarget(null);
            sb.Dispose();
            return resultingtexture;
        }

        /// <summary>
        /// Builds one piece texture by copying a square of the picture 1.4 times the tile size
        /// around the tile, then cutting it with the four edge masks in turn. For a 256-pixel tile
        /// the square is 358 pixels and starts about 72 pixels above and left of the tile's corner,
        /// so edges that reach into a neighbour's tile still have picture under them.
        /// </summary>
        private Texture2D CreatePieceTexture(int size, Vector4 lugs, Vector2 texturepos)
        {
            int allsize = (int)(size * 1.4f);
            Rectangle Source;
            Texture2D mask;
            RenderTarget2D resultingtexture = new RenderTarget2D(graphicsdevice, allsize, allsize, false, graphicsdevice.DisplayMode.Format, DepthFormat.Depth24);
            SpriteBatch sb = new SpriteBatch(graphicsdevice);

            graphicsdevice.SetRenderTarget(resultingtexture);
            graphicsdevice.Clear(Color.Transparent);

            sb.Begin();
            Source = new Rectangle((int)(texturepos.X - (allsize*0.2f)), (int)(texturepos.Y -(allsize*0.2f)), allsize, allsize);
            sb.Draw(picturetexture, new Rectangle(0, 0, allsize,allsize), Source, Color.White);
            sb.End();
            sb.Dispose();
            // Each Mergetextures call disposes the texture it is given and returns a new one.
            // After four passes, only pixels that are opaque in all four masks remain, whatever
            // the order of the passes.
            mask = CreateMask(0, allsize, (int)lugs.X);
            resultingtexture = (RenderTarget2D)Mergetextures(resultingtexture, mask);
            mask.Dispose();
            mask = CreateMask(90, allsize, (int)lugs.Y);
            resultingtexture = (RenderTarget2D)Mergetextures(resultingtexture, mask);
            mask.Dispose();
            mask = CreateMask(180, allsize, (int)lugs.Z);
            resultingtexture = (RenderTarget2D)Mergetextures(resultingtexture, mask);
            mask.Dispose();
            mask = CreateMask(270, allsize, (int)lugs.W);
            resultingtexture = (RenderTarget2D)Mergetextures(resultingtexture, mask);
            mask.Dispose();
            graphicsdevice.SetRenderTarget(null);
            return resultingtexture;
        }

        #region INPUT
        /// <summary>
        /// Runs one input handler per update, chosen by playstate, once keyboarddelay has run out.
        /// While that delay is positive it counts down by timems and all input in this class is
        /// ignored. The play clock timeexp advances only in playstates 0 and 3.
        /// </summary>
        private void DoInput(int timems,AudioManager audiocontroller)
        {
            if (keyboarddelay > 0)
            {
                keyboarddelay = keyboarddelay - timems;
                if (keyboarddelay < 0)
                {
                    keyboarddelay = 0;
                }
            }
            else
            {
                switch (playstate)
                {
                    case 0:
                        CheckGameInput(timems,audiocontroller);
                        timeexp += timems;
                        break;
                    case 1:
                        CheckCompleteInput();
                        break;
                    case  2:
                        CheckLevelQuit(audiocontroller);
                        break;
                    case 3:
                        CheckDemoInput();
                        timeexp += timems;
                        break;
                    case 4: //loading
                        CheckLoadingInput(audiocontroller);
                        break;
                    case 5://watching screen load from file
                        CheckLoadingInput(audiocontroller);
                        break;
                } 
            }
        }

        /// <summary>
        /// Any of A, B, X or Y from either active player sets playstate to -1, for which DoInput
        /// has no case of its own.
        /// </summary>
        private void CheckCompleteInput()
        {
            if (IsKeyDown(playeronecontroller, Buttons.A, Keys.A))
            {
                playstate = -1;
            }
            if (IsKeyDown(playeronecontroller, Buttons.B, Keys.B))
            {
                playstate = -1;
            }
            if (IsKeyDown(playeronecontroller, Buttons.X, Keys.X))
            {
                playstate = -1;
            }
            if (IsKeyDown(playeronecontroller, Buttons.Y, Keys.Y))
            {
                playstate = -1;
            }

            if (playertwoenabled)
            {
                if (IsKeyDown(playertwocontroller, Buttons.A, Keys.A))
                {
                    playstate = -1;
                }
                if (IsKeyDown(playertwocontroller, Buttons.B, Keys.B))
                {
                    playstate = -1;
                }
                if (IsKeyDown(playertwocontroller, Buttons.X, Keys.X))
                {
                    playstate = -1;
                }
                if (IsKeyDown(playertwocontroller, Buttons.Y, Keys.Y))
                {
                    playstate = -1;
                }
            }
        }

        /// <summary>
        /// The demo view lasts only while a player holds Y or the left trigger (Space on the
        /// keyboard). Once none is held, play resumes in playstate 0.
        /// </summary>
        private void CheckDemoInput()
        {
            bool checkDemo = false;

            //any button will stop
            if (IsKeyDown(playeronecontroller, Buttons.Y, Keys.Space))
            {
                checkDemo = true;
            }
            if (IsKeyDown(playeronecontroller, Buttons.LeftTrigger, Keys.Space))
            {
                checkDemo = true;
            }

            if (playertwoenabled)
            {
                if (IsKeyDown(playertwocontroller, Buttons.Y, Keys.Space))
                {
                    checkDemo = true;
                }
                if (IsKeyDown(playertwocontroller, Buttons.LeftTrigger, Keys.Space))
                {
                    checkDemo = true;
                }
            }
            if (!checkDemo)
            {
                playstate = 0;
            }
        }

        /// <summary>
        /// Stretches the completion picture over the whole 1280 by 720 screen.
        /// </summary>
        private void DrawGameComplete(SpriteBatch spritebatch)
        {
            Rectangle source = new Rectangle(0, 0, levelcompletetexture.Width, levelcompletetexture.Height);
            Rectangle dest = new Rectangle(0, 0, 1280, 720);
            spritebatch.Draw(levelcompletetexture, dest, source, Color.White);
        }

        /// <summary>
        /// Handles player one's play input, then player two's when that player is enabled. The
        /// cursor moves every update by GetControllerMoveRight's vector and is clamped to the board
        /// square. Other actions run only when PlayerOneButtonDelay is zero and each sets it to
        /// 250, so a held control repeats about every 250 ms.
        /// </summary>
        private void CheckGameInput(int timems,AudioManager audiocontroller)
        {
            
            // Clicking a stick, or pressing O or P on the keyboard, sets or clears
            // playeronethumstickreverse.
            if (IsKeyDown(playeronecontroller, Buttons.LeftStick, Keys.O))
            {
                playeronethumstickreverse = true;
            }
            else
            {
                if (IsKeyDown(playeronecontroller, Buttons.RightStick, Keys.P))
                {
                    playeronethumstickreverse = false;
                }
            }
            
            Vector2 cursormove = GetControllerMoveRight(playeronecontroller);
            PlayerOneCursorPosition.X += cursormove.X;
            PlayerOneCursorPosition.Y += cursormove.Y;
            if (PlayerOneCursorPosition.X < viewwindow.Left)
            { PlayerOneCursorPosition.X = viewwindow.Left; }
            if (PlayerOneCursorPosition.X > viewwindow.Right)
            { PlayerOneCursorPosition.X = viewwindow.Right; }
            if (PlayerOneCursorPosition.Y < viewwindow.Top)
            { PlayerOneCursorPosition.Y = viewwindow.Top; }
            if (PlayerOneCursorPosition.Y > viewwindow.Bottom)
            { PlayerOneCursorPosition.Y = viewwindow.Bottom; }

            if (PlayerOneButtonDelay == 0)
            {

                cursormove = GetControllerMoveLeft(playeronecontroller);
                // A push past 0.5 on Y scrolls the list by one. Negative lowers the offset, down
                // to -2; positive raises it, up to the unplaced count minus 3, which keeps a piece
                // in the middle slot.
                if (cursormove.Y < -0.5f)
                {
                    if (PlayerOneGridOffset > -2)
                    {
                        PlayerOneGridOffset -= 1;
                        CreateDisplayGrid();
                        PlayerOneButtonDelay = 250;
                    }
                }
                if (cursormove.Y > 0.5f)
                {
                    if (PlayerOneGridOffset < PlayerOneGridSize - 3)
                    {
                        PlayerOneGridOffset += 1;
                        CreateDisplayGrid();
                        PlayerOneButtonDelay = 250;
                    }
                }
                // A sideways push past 0.9 turns the middle-slot piece by one step. Because this
                // threshold is higher than the scroll threshold, a push of (0.6, 0.7) scrolls
                // without turning.
                if (cursormove.X < -0.9f)
                {
                    if (PlayerOneDisplayGrid[PlayerOneGridIndex] > -1)
                    {
                        pieces[PlayerOneDisplayGrid[PlayerOneGridIndex]].RotateLeftOne();
                        PlayerOneButtonDelay = 250;
                        audiocontroller.PlayLightClick();
                    }
                }
                if (cursormove.X > 0.9f)
                {
                    if (PlayerOneDisplayGrid[PlayerOneGridIndex] > -1)
                    {
                        pieces[PlayerOneDisplayGrid[PlayerOneGridIndex]].RotateRightOne();
                        PlayerOneButtonDelay = 250;
                        audiocontroller.PlayLightClick(); 
                    }
                }
                // A (or Enter) tries to place the piece. On success the game is saved before the
                // lists are rebuilt and completion is checked, so each save includes the newly
                // placed piece. The right trigger (or the A key) is only checked when A was not
                // pressed, so one update places at most once.
                if (IsKeyDown(playeronecontroller, Buttons.A, Keys.Enter))
                {
                    if (CheckClickPoint(PlayerOneCursorPosition))
                    {
                        audiocontroller.PlayHeavyClick();
                        //SAVE
                        SaveToFile();
                        CreateDisplayGrid();
                        CheckGameCompleted();
                    }
                    else
                    {
                        audiocontroller.PlayNoClick();
                    }
                    PlayerOneButtonDelay = 250;
                }
                else
                {
                    if (IsKeyDown(playeronecontroller, Buttons.RightTrigger, Keys.A))
                    {
                        if (CheckClickPoint(PlayerOneCursorPosition))
                        {
                            audiocontroller.PlayHeavyClick();
                            SaveToFile();
                            CreateDisplayGrid();
                            CheckGameCompleted();
                        }
                        else
                        {
                            audiocontroller.PlayNoClick();
                        }
                        PlayerOneButtonDelay = 250;
                    }
                }
                if (IsKeyDown(playeronecontroller, Buttons.LeftShoulder, Keys.Q))
                {
                    if (PlayerOneDisplayGrid[PlayerOneGridIndex] > -1)
                    {
                        pieces[PlayerOneDisplayGrid[PlayerOneGridIndex]].RotateLeftOne();
                        PlayerOneButtonDelay = 250;
                        audiocontroller.PlayLightClick();                        
                    }
                }
                if (IsKeyDown(playeronecontroller, Buttons.RightShoulder, Keys.E))
                {
                    if (PlayerOneDisplayGrid[PlayerOneGridIndex] > -1)
                    {
                        pieces[PlayerOneDisplayGrid[PlayerOneGridIndex]].RotateRightOne();
                        PlayerOneButtonDelay = 250;
                        audiocontroller.PlayLightClick(); 
                    }
                }
                // Holding Y or the left trigger (Space) switches to the demo view, and
                // CheckDemoInput ends it on release.
                if (IsKeyDown(playeronecontroller, Buttons.Y, Keys.Space))
                {
                    playstate = 3;
                }
                if (IsKeyDown(playeronecontroller, Buttons.LeftTrigger, Keys.Space))
                {
                    playstate = 3;
                }
            }
            else
            {
                PlayerOneButtonDelay = PlayerOneButtonDelay - timems;
                if (PlayerOneButtonDelay < 0)
                {
                    PlayerOneButtonDelay = 0;
                }
            }

            // Start or Escape opens the quit screen; this check is outside the button delay,
            // unlike the actions above.
            if (IsKeyDown(playeronecontroller, Buttons.Start, Keys.Escape))
            {
                playstate = 2;
            }
            if (playertwoenabled)
            {
                CheckPlayerTwoInput(timems,audiocontroller);
            }
        }

        /// <summary>
        /// Player two's counterpart of the play input, using the per-player Two rotations and
        /// CheckClickPointTwo. Here the Start check sits inside the button-delay branch, so it
        /// waits for the delay like the other actions.
        /// </summary>
        private void CheckPlayerTwoInput(int timems,AudioManager audiocontroller)
        {
            if (IsKeyDown(playertwocontroller, Buttons.LeftStick, Keys.O))
            {
                playertwothumstickreverse = true;
            }
            else
            {
                if (IsKeyDown(playertwocontroller, Buttons.RightStick, Keys.P))
                {
                    playertwothumstickreverse = false;
                }
            }

            Vector2 cursormove = GetControllerMoveRight(playertwocontroller);
            PlayerTwoCursorPosition.X += cursormove.X;
            PlayerTwoCursorPosition.Y += cursormove.Y;
            if (PlayerTwoCursorPosition.X < viewwindow.Left)
            { PlayerTwoCursorPosition.X = viewwindow.Left; }
            if (PlayerTwoCursorPosition.X > viewwindow.Right)
            { PlayerTwoCursorPosition.X = viewwindow.Right; }
            if (PlayerTwoCursorPosition.Y < viewwindow.Top)
            { PlayerTwoCursorPosition.Y = viewwindow.Top; }
            if (PlayerTwoCursorPosition.Y > viewwindow.Bottom)
            { PlayerTwoCursorPosition.Y = viewwindow.Bottom; }

            if (PlayerTwoButtonDelay == 0)
            {
                cursormove = GetControllerMoveLeft(playertwocontroller);
                if (cursormove.Y < -0.5f)
                {
                    if (PlayerTwoGridOffset > -2)
                    {
                        PlayerTwoGridOffset -= 1;
                        CreateDisplayGrid();
                        PlayerTwoButtonDelay = 250;
                    }
                }
                if (cursormove.Y > 0.5f)
                {
                    if (PlayerTwoGridOffset < PlayerTwoGridSize - 3)
                    {
                        PlayerTwoGridOffset += 1;
                        CreateDisplayGrid();
                        PlayerTwoButtonDelay = 250;
                    }
                }
                if (cursormove.X < -0.9f)
                {
                    if (PlayerTwoDisplayGrid[PlayerTwoGridIndex] > -1)
                    {
                        pieces[PlayerTwoDisplayGrid[PlayerTwoGridIndex]].RotateLeftTwo();
                        PlayerTwoButtonDelay = 250;
                        audiocontroller.PlayLightClick(); 
                    }
                }
                if (cursormove.X > 0.9f)
                {
                    if (PlayerTwoDisplayGrid[PlayerTwoGridIndex] > -1)
                    {
                        pieces[PlayerTwoDisplayGrid[PlayerTwoGridIndex]].RotateRightTwo();
                        PlayerTwoButtonDelay = 250;
                        audiocontroller.PlayLightClick(); 
                    }
                }
                // Player two places with their controller's A button or the A key; the
                // right-trigger branch is also mapped to the A key.
                if (IsKeyDown(playertwocontroller, Buttons.A, Keys.A))
                {
                    if (CheckClickPointTwo(PlayerTwoCursorPosition))
                    {
                        audiocontroller.PlayHeavyClick();
                        SaveToFile();
                        CreateDisplayGrid();
                        CheckGameCompleted();
                    }
                    else
                    {
                        audiocontroller.PlayNoClick();
                    }
                    PlayerTwoButtonDelay = 250;
                }
                else
                {
                    if (IsKeyDown(playertwocontroller, Buttons.RightTrigger, Keys.A))
                    {
                        if (CheckClickPointTwo(PlayerTwoCursorPosition))
                        {
                            audiocontroller.PlayHeavyClick();
                            SaveToFile();
                            CreateDisplayGrid();
                            CheckGameCompleted();
                        }
                        else
                        {
                            audiocontroller.PlayNoClick();
                        }
                        PlayerTwoButtonDelay = 250;
                    }
                }
                if (IsKeyDown(playertwocontroller, Buttons.LeftShoulder, Keys.Q))
                {
                    if (PlayerTwoDisplayGrid[PlayerTwoGridIndex] > -1)
                    {
                        pieces[PlayerTwoDisplayGrid[PlayerTwoGridIndex]].RotateLeftTwo();
                        PlayerTwoButtonDelay = 250;
                        audiocontroller.PlayLightClick(); 
                    }
                }
                if (IsKeyDown(playertwocontroller, Buttons.RightShoulder, Keys.E))
                {
                    if (PlayerTwoDisplayGrid[PlayerTwoGridIndex] > -1)
                    {
                        pieces[PlayerTwoDisplayGrid[PlayerTwoGridIndex]].RotateRightTwo();
                        PlayerTwoButtonDelay = 250;
                        audiocontroller.PlayLightClick(); 
                    }
                }
                if (IsKeyDown(playertwocontroller, Buttons.Y, Keys.Space))
                {
                    playstate = 3;
                }
                if (IsKeyDown(playertwocontroller, Buttons.LeftTrigger, Keys.Space))
                {
                    playstate = 3;
                }
                if (IsKeyDown(playertwocontroller, Buttons.Start, Keys.Escape))
                {
                    playstate = 2;
                }
            }
            else
            {
                PlayerTwoButtonDelay = PlayerTwoButtonDelay - timems;
                if (PlayerTwoButtonDelay < 0)
                {
                    PlayerTwoButtonDelay = 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// Ends the puzzle once every piece is placed. keyboarddelay is set to 1000 ms so the A
        /// press that placed the last piece cannot at once dismiss the completion screen, which
        /// CheckCompleteInput closes on A.
        /// </summary>
        private void CheckGameCompleted()
        {
            int n;
            Boolean alleset;
            alleset = true;
            for (n = 0; n < pieces.Count(); n++)
            {
                if (!pieces[n].Placed)
                {
                    alleset = false;
                    break;
                }
            }
            if (alleset)
            {
                playstate = 1;
                keyboarddelay = 1000;
            }
        }

        /// <summary>
        /// Draws the loading screen in this order: the picture in the board square, a 500 by 100
        /// white bar at (400, 600) filled in yellow by the share of pieces built, the start prompt
        /// once loading ends, and the full-screen loading frame last. With 16 pieces and 8 built,
        /// the yellow part is 250 pixels wide.
        /// </summary>
        private void DrawLoading(SpriteBatch spritebatch)
        {
            Vector2 textsize;
            Rectangle source;
            Rectangle dest;
            source = new Rectangle(0,0,1024,1024);
            spritebatch.Draw(picturetexture, viewwindow, source, Color.White);

            source = new Rectangle(0, 0, 16, 16);
            dest = new Rectangle(400, 600, 500, 100);
            spritebatch.Draw(basecolortexture, dest, source, Color.White);
            float scale = ((float)1 / (JigsawSize*JigsawSize))*loadpieceindex;
            dest = new Rectangle(400, 600, (int)(500 * scale), 100);
            spritebatch.Draw(basecolortexture, dest, source, Color.Yellow);

            if (!loading)
            {                
                textsize = loadingfont.MeasureString("Press A To Begin");
                spritebatch.DrawString(loadingfont, "Press A To Begin", new Vector2(640 - (textsize.X / 2), 625 - (textsize.Y / 2)), Color.Black);                
            }
            source = new Rectangle(0, 0, 1280, 720);
            dest = new Rectangle(0, 0, 1280, 720);
            spritebatch.Draw(loadleveltexture, dest, source, Color.White);
        }

        /// <summary>
        /// Only after the last piece is built does A or Enter from player one start play in
        /// playstate 0.
        /// </summary>
        private void CheckLoadingInput(AudioManager audiocontroller)
        {
            if (!loading)
            {
                if (IsKeyDown(playeronecontroller, Buttons.A, Keys.Enter))
                {
                    playstate = 0;
                    audiocontroller.PlayHeavyClick();
                }
            }

        }

        /// <summary>
        /// Writes the whole piece array, the elapsed time and the picture name to savefilename; it
        /// runs after each successful placement.
        /// </summary>
        private void SaveToFile()
        {
            savefile.SetSaveData(pieces);
            savefile.SetHeaderData(timeexp, imagefilename);
            savefile.SaveData(savefilename);
        }

        /// <summary>
        /// Resumes a saved game. SaveFile.LoadData fills pieces, time, picture name and date
        /// through ref parameters, and if it returns false this method does nothing more. On
        /// success the picture is loaded and reformatted, the lists and cursors are reset as in
        /// Reset, and playstate 5 makes DoGameUpdate rebuild the piece textures with
        /// DoLoadPhaseFromFile.
        /// </summary>
        public Boolean LoadFromFile(ContentManager content,GraphicsDevice gdevice, string savefile, StorageContainer storagedevice)
        {
            graphicsdevice = gdevice;
            PlayerTwoButtonDelay = 500;
            savefilename = savefile;
            this.savefile = new SaveFile();
            this.savefile.SDevice = storagedevice;
            if (this.savefile.LoadData(savefile, ref pieces, ref timeexp, ref imagefilename, ref datelastplayed))
            {
                picturetexture = content.Load<Texture2D>(imagefilename);
                //Reformat the 4:3 or 3:4 textures for loading this way. This also helps creation
                picturetexture = FormatMainPicture(picturetexture);
                
                // base.Reset runs only after the load has succeeded, so a failed load leaves the
                // base state as it was.
                base.Reset();

                PlayerOneGridIndex = 2;
                PlayerTwoGridIndex = 2;

                PlayerOneGridOffset = -2;
                PlayerTwoGridOffset = -2;

                // Pieces per side is recovered as the square root of the stored count, so 25
                // stored pieces give 5 per side; the count must be a perfect square, as Reset
                // makes it.
                piecesize = (int)Math.Sqrt(pieces.Count());
                loadposx = 0;
                loadposy = 0;
                loading = true;
                JigsawSize = piecesize;
                loadpieceindex = 0;
                loadrighttag = 0;

                int w = 1024 / piecesize;
                int h = 1024 / piecesize;
                playstate = 5;

                JigsawTileSize = w;
                //20% of tile borders aren't displayed on the original so figure this out to start in the left corner.
                viewoffset = new Vector2(w * 0.2f, h * 0.2f);

                //reset the players positions
                PlayerOneCursorPosition = new Vector2(640f, 360f);
                PlayerTwoCursorPosition = new Vector2(640f, 360f);   
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the music volume and a hint for changing it, centred on x 100, after what the base
        /// quit screen draws. The "##0" format shows, for example, 75 as "75%" and 0 as "0%".
        /// </summary>
        protected override void DrawQuitScreen(SpriteBatch spritebatch,AudioManager audio)
        {
            base.DrawQuitScreen(spritebatch,audio);
            Vector2 textsize;
            textsize = timefont.MeasureString("Music Volume");
            spritebatch.DrawString(timefont, "Music Volume", new Vector2(100-(textsize.X/2),580), new Color(33,154, 0));
            textsize = timefont.MeasureString(audio.Volume.ToString("##0")+"%");
            spritebatch.DrawString(timefont, audio.Volume.ToString("##0") + "%", new Vector2(100 - (textsize.X / 2), 600), new Color(33,154, 0));

            textsize = timefont.MeasureString("DPad Left/Right");
            spritebatch.DrawString(timefont, "DPad Left/Right", new Vector2(100 - (textsize.X / 2), 620), new Color(33,154, 0));
            textsize = timefont.MeasureString("To Change");
            spritebatch.DrawString(timefont, "To Change", new Vector2(100 - (textsize.X / 2), 640), new Color(33,154, 0));

        }
    }
}
