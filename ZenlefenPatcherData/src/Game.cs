/*
 * Holds a game's ID, name and icon, keeping the icon as PNG bytes so that only IconBytes needs
 * serializing while Icon gives the image form. Converting between bytes and Image goes through a
 * temp file named from the ID, and DeleteAllOldIconFiles clears those files. Hash folds a list of
 * games into one number so that two copies of the list can be compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class Game
    {
        public int ID;
        public string Name;
        public byte[] IconBytes = null;
        /// <summary>
        /// Follows the ShouldSerialize naming pattern, so serializers that honour it skip Icon and
        /// IconBytes carries the data instead.
        /// </summary>
        public bool ShouldSerializeIcon() { return false; }
        private Image _Icon = null;
        #region Icon
        public Image Icon
        {
            get
            {
                // The image is built once and cached. Image.FromFile keeps the temp file open for
                // as long as the image lives.
                if (_Icon == null)
                {
                    if (IconBytes == null)
                        return null;
                    string fn = Path.GetTempPath() + "/" + ID.ToString() + CON_TEMP_FILE;
                    Zenlefen.Utilities.ZenlefenUtils.WriteBytesToFile(fn, IconBytes);
                    _Icon = Image.FromFile(fn);
                }
                return _Icon;
            }
            // A previously loaded _Icon is released, which frees its temp file, and the getter
            // loads the new icon. A null value throws.
            set
            {
                if (_Icon != null && _Icon != value)
                    _Icon.Dispose();
                _Icon = null;
                string fn = Path.GetTempPath() + "/" + ID.ToString() + CON_TEMP_FILE;
                value.Save(fn, System.Drawing.Imaging.ImageFormat.Png);
                IconBytes = Zenlefen.Utilities.ZenlefenUtils.ReadFileBytes(fn);
            }
        }
        private const string CON_TEMP_FILE = "HRLPICON.png";
        public static void DeleteAllOldIconFiles()
        {
            // Matches every file ending in the icon suffix in the temp folder, whatever the game
            // ID. A file still held open by a loaded icon fails to delete and is skipped.
            string[] arrFiles = System.IO.Directory.GetFiles(System.IO.Path.GetTempPath(), "*" + CON_TEMP_FILE);
            foreach (string file in arrFiles)
            {
                try
                {
                    Zenlefen.Utilities.ZenlefenUtils.DeleteFileIgnoreRO(file);
                }
                catch
                {
                    // ok..next
                }
            }
        }
        #endregion

        public static Game FindByID(int id, IEnumerable<Game> games)
        {
            foreach (Game game in games)
            {
                if (game.ID == id)
                    return game;
            }
            return null;
        }

        /// <summary>
        /// Suitable for sync calls that need to confirm the web povides the same content as local, only less risky
        /// </summary>
        public static ulong Hash(IEnumerable<Game> games)
        {
            ulong hash = 1;
            foreach (Game g in games)
            {
                unchecked
                {
                    // (ID << 1) - 1 is always odd, and so is hash | 1, which keeps the product
                    // from collapsing toward zero. For ID 3 and a starting hash of 1 this gives 1
                    // * 5 = 5. Each game's result feeds into the next, so list order changes the
                    // hash, and a null Name throws.
                    hash = (hash | 1) * (ulong)((g.ID << 1) - 1);

                    ulong gameNameHash = 1;
                    for (int j = 0; j < g.Name.Length; j++)
                        gameNameHash *= (g.Name[j] + (ulong)j) | 1;
                    hash ^= gameNameHash;
                    if (g.IconBytes != null)
                    {
                        gameNameHash = 1;
                        for (int j = 0; j < g.IconBytes.Length; j++)
                            gameNameHash *= (g.IconBytes[j] + (ulong)j) | 1;
                        hash ^= gameNameHash;
                    }
                }
            }

            return hash;
        }
    }
}
