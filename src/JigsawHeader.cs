/*
 * Plain all-public structs describing a saved puzzle: a header with a long time value, the save
 * date and the picture name, and one record per piece. Piece records copy a JigsawPiece's
 * position, placed flag, four socket values and type into ints and back, so any fractional part is
 * cut off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Jigsaw
{
    public struct JigsawHeader
    {
        public long timeexp;
        public string Date;
        public string imagefilename;

        public void SetData(long timeexp, string imagefilename)
        {
            this.timeexp = timeexp;
            // Holds the local date at midnight formatted by the current culture, so the stored
            // text depends on the machine's settings.
            Date = System.DateTime.Now.Date.ToString();
            this.imagefilename = imagefilename;
        }
    }

    public struct JigsawPieceFile
    {
        public bool placed;
        public int posx;
        public int posy;
        public int joinx;
        public int joiny;
        public int joinz;
        public int joinw;

        public int piecetype;

        /// <summary>
        /// The int casts truncate toward zero, so a piece at 12.7, 3.9 is stored as 12, 3.
        /// </summary>
        public void SetValue(JigsawPiece piece)
        {
            posx = (int)piece.Position.X;
            posy = (int)piece.Position.Y;
            placed = piece.Placed;
            joinx = (int)piece.Sockets.X;
            joiny = (int)piece.Sockets.Y;
            joinz = (int)piece.Sockets.Z;
            joinw = (int)piece.Sockets.W;
            piecetype = piece.TypeOfPiece;
        }

        public JigsawPiece GetJigsawPiece()
        {
            JigsawPiece jpiece = new JigsawPiece();
            jpiece.Position = new Vector2(posx, posy);
            jpiece.Placed = placed;
            jpiece.TypeOfPiece = piecetype;
            jpiece.Sockets = new Vector4(joinx, joiny, joinz, joinw);

            return jpiece;
        }
    }
}
