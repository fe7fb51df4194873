/*
 * Holds one GamerServicesManager in a static field so all code in the Jigsaw namespace reaches the
 * same instance.
 */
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
    public static class GamerServices
    {
        /// <summary>
        /// Starts null and stays null until some code assigns it.
        /// </summary>
        public static GamerServicesManager gamerservices;
    }
}
