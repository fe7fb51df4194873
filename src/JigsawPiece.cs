using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Jigsaw
{
    /// <summary>
    /// A puzzle piece with two separate rotation counters, each stepping in quarter turns from 0 to
    /// 3.
    /// </summary>
    public class JigsawPiece
    {
        /*
         * This is a puzzle piece which has 3 sockets at most and probably includes at least a flat side
         */

        // The texture image of the piece
        private Texture2D mytexture;

        //The position of the piece, where it is being dragged to
        private Vector2 pos;

        //Visibility controller, whether the piece is visible or not
        private bool visible;

        //The joining sockets this piece has Top(X), Right(Y), Bottom (Z), Left(W)
        private Vector4 join;

        //Is this piece in its correct position or being dragged
        private bool placed;

        //Holds which direction the piece is currently facing
        private int RotatedOne;
        /// <summary>
        /// Second facing kept apart from RotatedOne; both are set to the same value by CreatePiece
        /// and SetupRotation.
        /// </summary>
        private int RotatedTwo;

        //Holds which type of piece it is
        private int piecetype;

        /// <summary>
        /// Disposes the texture when collected, so a texture shared between pieces would be
        /// disposed under the others.
        /// </summary>
        ~JigsawPiece()
        {
            //Free unmanaged resources pieces have
            if (mytexture != null)
            {
                mytexture.Dispose();
                mytexture = null;
            }
        }

        public Vector4 Sockets
        {
            get { return join; }
            set { join = value; }
        }

        public Rectangle Source
        {
            get
            {
                // Throws if read before a texture is set.
                return new Rectangle(0, 0, mytexture.Width, mytexture.Height);
            }
        }

        public Texture2D MyTexture
        {
            get { return mytexture; }
            set { mytexture = value; }
        }

        public Vector2 Position
        {
            get { return pos; }
            set { pos = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public bool Placed
        {
            get { return placed; }
            set { placed = value; }
        }

        /// <summary>
        /// Any value outside 0 to 2 reports 270, so an out-of-range value passed to SetupRotation
        /// still reads as a quarter turn.
        /// </summary>
        public int GetRotationDegreesOne
        {
            get
            {
                switch (RotatedOne)
                {
                    case 0:
                        return 0;
                    case 1:
                        return 90;
                    case 2:
                        return 180;
                    default:
                        return 270;
                }
            }
        }

        public int GetRotationDegreesTwo
        {
            get
            {
                switch (RotatedTwo)
                {
                    case 0:
                        return 0;
                    case 1:
                        return 90;
                    case 2:
                        return 180;
                    default:
                        return 270;
                }
            }
        }

        public int TypeOfPiece
        {
            get { return piecetype; }
            set { piecetype = value; }
        }

        public void RotateRightOne()
        {
            // Wraps 3 back to 0 so the counter stays inside the four facings.
            RotatedOne++;
            if (RotatedOne > 3)
            {
                RotatedOne = 0;
            }
        }

        public void RotateLeftOne()
        {
            RotatedOne--;
            if (RotatedOne < 0)
            {
                RotatedOne = 3;
            }
        }

        public void RotateRightTwo()
        {
            RotatedTwo++;
            if (RotatedTwo > 3)
            {
                RotatedTwo = 0;
            }
        }

        public void RotateLeftTwo()
        {
            RotatedTwo--;
            if (RotatedTwo < 0)
            {
                RotatedTwo = 3;
            }
        }

        public void CreatePiece(Texture2D mytexture, Vector2 position, Vector4 joins, int rotation)
        {
            this.mytexture = mytexture;
            pos = position;
            join = joins;
            placed = false;
            RotatedOne = rotation;
            RotatedTwo = rotation;
            // Must follow the join assignment, as the type is derived from the sockets just
            // stored.
            GetPieceType();
        }

        /// <summary>
        /// Sets both facings without checking the range.
        /// </summary>
        public void SetupRotation(int rotation)
        {
            RotatedOne = rotation;
            RotatedTwo = rotation;
        }

        /// <summary>
        /// Counts sides whose socket value is exactly 0; for example joins (0,1,0,-1) have two such
        /// sides and give type 0.
        /// </summary>
        private void GetPieceType()
        {
            //Count the sides without a socket to determine the type of piece
            int flatsides = 0;
            if (join.X == 0f)
            {
                flatsides++;
            }
            if (join.Y == 0f)
            {
                flatsides++;
            }
            if (join.Z == 0f)
            {
                flatsides++;
            }
            if (join.W == 0f)
            {
                flatsides++;
            }
            //Check sockets total to determine type of piece
            switch (flatsides)
            {
                case 0:
                    //No side without a socket
                    piecetype = 2;
                    break;
                case 1:
                    //One side without a socket
                    piecetype = 1;
                    break;
                default:
                    //Two or more sides without a socket
                    piecetype = 0;
                    break;
            }
        }
    }
}
