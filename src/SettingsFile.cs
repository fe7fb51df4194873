/*
 * Keeps the player's fastest puzzle times and screen scale in memory and writes them as XML to a
 * storage container. The container is supplied from outside through SDevice; while it is null,
 * saving does nothing and loading fails. InitialiseSettings creates the default data. LoadData
 * replaces the data with the saved file, and each new record or scale change is saved at once
 * under the name "settings".
 */
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

namespace Jigsaw
{
	public class SettingsFile
	{
		private SettingsFileStructure storeddata;

		private StorageContainer sdevice = null;

		public StorageContainer SDevice
		{
			get { return sdevice; }

			set { sdevice = value; }
		}

		/// <summary>
		/// The setter only changes memory; unlike SetNewScreenScale, it does not save.
		/// </summary>
		public float SizeMod
		{
			get { return storeddata.screenMod; }
			set { storeddata.screenMod = value; }
		}

		/// <summary>
		/// A time is stored when there is no record yet (zero) or it is smaller than the stored one.
		/// Difficulty values outside 1 to 3 fall to Easy. The index must be within the 21 entries
		/// created by InitialiseSettings.
		/// </summary>
		public bool CheckAndSetFastestTime(int index, int difficulty, int timems)
		{

			switch (difficulty)
			{
				default:
					// Example: with Easy stored as 90000, a time of 85000 replaces it and returns
					// true, while 95000 returns false.
					if (storeddata.fastesttimes[index].Easy == 0 || timems < storeddata.fastesttimes[index].Easy)
					{
						storeddata.fastesttimes[index].Easy = timems;
						SaveData("settings");
						return true;
					}
					break;
				case 1:
					if (storeddata.fastesttimes[index].Medium == 0 || timems < storeddata.fastesttimes[index].Medium)
					{
						storeddata.fastesttimes[index].Medium = timems;
						SaveData("settings");
						return true;
					}
					break;
				case 2:
					if (storeddata.fastesttimes[index].Hard == 0 || timems < storeddata.fastesttimes[index].Hard)
					{
						storeddata.fastesttimes[index].Hard = timems;
						SaveData("settings");
						return true;
					}
					break;
				case 3:
					if (storeddata.fastesttimes[index].Expert == 0 || timems < storeddata.fastesttimes[index].Expert)
					{
						storeddata.fastesttimes[index].Expert = timems;
						SaveData("settings");
						return true;
					}
					break;
			}

			return false;
		}

		public void SetNewScreenScale(float newscale)
		{
			storeddata.screenMod = newscale;
			SaveData("settings");
		}

		public void SaveData(string filename)
		{
			if (sdevice == null)
			{
				return;
			}

			filename = filename + ".dat";
			Stream saveStream = null;

			try
			{
				// The old file is deleted first because FileMode.CreateNew throws if the file
				// already exists.
				if (sdevice.FileExists(filename))
				{
					sdevice.DeleteFile(filename);
				}
				saveStream = sdevice.OpenFile(filename, FileMode.CreateNew);

				XmlSerializer serializer = new XmlSerializer(typeof(SettingsFileStructure));

				serializer.Serialize(saveStream, storeddata);

				saveStream.Close();
			}
			catch
			{
				if (saveStream != null)
				{
					saveStream.Close();
				}
			}
		}

		public bool LoadData(string filename)
		{
			if (sdevice == null)
			{
				return false;
			}

			filename = filename + ".dat";
			Stream recoverstream = null;
			try
			{
				if (sdevice.FileExists(filename))
				{
					recoverstream = sdevice.OpenFile(filename, FileMode.Open);
					XmlSerializer serializer = new XmlSerializer(typeof(SettingsFileStructure));
					// The stored data is replaced only when Deserialize returns; a failure keeps
					// the previous values and returns false.
					storeddata = (SettingsFileStructure)serializer.Deserialize(recoverstream);
					serializer = null;
					recoverstream.Close();
				}
				else
				{
					return false;
				}
			}
			catch
			{
				if (recoverstream != null)
				{
					recoverstream.Close();
				}
				return false;
			}

			return true;
		}

		public void InitialiseSettings()
		{
			// Gives 21 fastest-time entries, the range CheckAndSetFastestTime indexes into.
			storeddata.fastesttimes = new FastestTimeSettingsStrucure[21];
			storeddata.screenMod = 1.0f;
		}
	}
}
