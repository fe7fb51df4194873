using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace Jigsaw
{
    /// <summary>
    /// JigsawSaveFileStructure contains the header of a saved puzzle and its jigsaw pieces.
    /// </summary>
    public struct JigsawSaveFileStructure
    {
        /// <summary>
        /// A struct copy shares the pieces array, since arrays are reference types, so copies of
        /// this header-plus-pieces pair see the same pieces.
        /// </summary>
        public JigsawHeader header;
        /// <summary>
        /// Defaults to null in a new struct; code must allocate it before use.
        /// </summary>
        public JigsawPieceFile[] pieces;
    }
}
