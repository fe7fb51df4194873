using System;
using System.Linq;

namespace Jigsaw
{
    /// <summary>
    /// Holds one game's progress as a serializable structure and writes it to, or reads it from,
    /// the storage container set through SDevice.
    /// </summary>
    public class SaveFile
    {
        JigsawSaveFileStructure storeddata;

        long timeexp;

        // Only set if writing to, or reading from the save device
        Microsoft.Xna.Framework.Storage.StorageContainer sdevice;
        public Microsoft.Xna.Framework.Storage.StorageContainer SDevice { set { sdevice = value; } }

        public long GameTime
        {
            get { return timeexp; }
            set { timeexp = value; }
        }

        /// <summary>
        /// Saves the game data to the selected device
        /// </summary>
        /// <param name="filename">Chosen filename</param>
        public void SaveData(string filename)
        {
            // With no container set, saving silently does nothing.
            if (sdevice == null)
                return;

            // The ".dat" extension is added here, so callers pass the bare picture name; the same
            // name always maps to the same file, one save per picture.
            filename += ".dat";

            System.IO.Stream stream = null;

            // If it exists already, delete it!
            try
            {
                // Deleting first lets the file be opened with CreateNew, which would fail if the
                // file were still there.
                if (sdevice.FileExists(filename))
                    sdevice.DeleteFile(filename);

                // Create a new file
                stream = sdevice.OpenFile(filename, System.IO.FileMode.CreateNew);

                System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(JigsawSaveFileStructure));

                // A failure here is swallowed by the catch below, so the caller never learns the
                // save failed.
                x.Serialize(stream, storeddata);

                // Close the file
                stream.Close();
            }
            catch
            {
                // Couldn't open or save the file - too bad :)
                if (stream != null)
                    stream.Close();
                return;
            }
        }

        /// <summary>
        /// Loads the game from the chosen device
        /// </summary>
        /// <param name="filename">Chosen filename</param>
        /// <returns>True if loaded correctly, false if file doesn't exist, or incompatible version</returns>
        public bool LoadData(string filename, ref JigsawPiece[] rtnJigsawpieces, ref long timeexp, ref string imagefilename, ref string datelastplayed)
        {
            // Every failure path returns false and leaves the ref arguments as the caller passed
            // them, except where the failure happens part way through copying.
            if (sdevice == null)
                return false;

            filename += ".dat";
            System.IO.Stream stream = null;

            try
            {
                if (sdevice.FileExists(filename))
                {
                    stream = sdevice.OpenFile(filename, System.IO.FileMode.Open);

                    System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(JigsawSaveFileStructure));

                    // Any malformed or incompatible file throws here and lands in the catch,
                    // giving false.
                    JigsawSaveFileStructure tmp = (JigsawSaveFileStructure)x.Deserialize(stream);

                    // Stop referencing the serialized object
                    x = null;

                    // Close the file
                    stream.Close();

                    // Copy the data over
                    timeexp = tmp.header.timeexp;
                    imagefilename = tmp.header.imagefilename;
                    datelastplayed = tmp.header.Date;

                    // Load the pieces up
                    rtnJigsawpieces = new JigsawPiece[tmp.pieces.Count()];

                    // Pieces are copied one by one into a fresh array, so the returned array has
                    // the same length as the saved list.
                    for (int a = 0; a < tmp.pieces.Count(); a++)
                        rtnJigsawpieces[a] = tmp.pieces[a].GetJigsawPiece();
                }
                else
                    return false;
            }
            catch
            {
                // Some error occurred with this process
                if (stream != null)
                    stream.Close();
                return false;
            }

            return true;
        }

        // Converts the pieces array into an array for serialization
        public void SetSaveData(JigsawPiece[] pieces)
        {
            // Enumerate through them all
            storeddata.pieces = new JigsawPieceFile[pieces.Count()];

            // One JigsawPieceFile per piece, in the same order, so loading rebuilds the pieces at
            // the same indexes.
            for (int a = 0; a < pieces.Count(); a++)
            {
                storeddata.pieces[a] = new JigsawPieceFile();
                storeddata.pieces[a].SetValue(pieces[a]);
            }
        }

        // Sets the last game time played, and the image file offered
        public void SetHeaderData(long timeexp, string imagefilename)
        {
            storeddata.header.SetData(timeexp, imagefilename);
        }
    }
}
