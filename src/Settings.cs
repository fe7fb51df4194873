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
    /// FastestTimeSettingsStructure contains a fastest time for each difficulty.
    /// </summary>
    public struct FastestTimeSettingsStrucure
    {
        /// <summary>
        /// Plain long fields default to zero in a new struct, so a zero time may mean no record
        /// yet.
        /// </summary>
        public long Expert;
        public long Hard;
        public long Medium;
        public long Easy;
    }
    /// <summary>
    /// SettingsFileStructure contains a float screenMod value and the FastestTimeSettingsStructure array fastesttimes.
    /// screenMod is a float number used for the size of the window.
    /// fastesttimes is a FastestTimeSettingsStructure array containing the fastest game play times.
    /// </summary>
    public struct SettingsFileStructure
    {
        /// <summary>
        /// Scales the window size, so zero or negative values give no usable window.
        /// </summary>
        public float screenMod;
        /// <summary>
        /// Arrays are reference types, so copying the settings struct still shares one record-times
        /// array.
        /// </summary>
        public FastestTimeSettingsStrucure[] fastesttimes;
    }
    
    
}
