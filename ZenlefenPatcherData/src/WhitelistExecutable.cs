/*
 * Describes an allowed executable by filename, version and optional length and memory ranges. Its
 * properties can be set only through the constructor.
 */
namespace Zenlefen.Patcher.Data
{
    [System.Serializable]
    public class WhitelistExecutable
    {
        public string Filename { get; private set; }
        public long? MinLength { get; private set; }
        public long? MaxLength { get; private set; }
        public string Version { get; private set; }
        public long? MinMemory { get; private set; }
        public long? MaxMemory { get; private set; }

        public WhitelistExecutable(string _filename, long? _minLength, long? _maxLength, string _version, long? _minMemory, long? _maxMemory)
        {
            // A null or empty string becomes null and any other is lowercased, e.g. "Game.EXE"
            // becomes "game.exe", so callers must lowercase names before comparing them.
            Filename = string.IsNullOrEmpty(_filename) ? null : _filename.ToLower();
            // A null bound leaves that end of the range open; the constructor does not check that
            // a min is at most its max.
            MinLength = _minLength;
            MaxLength = _maxLength;
            Version = string.IsNullOrEmpty(_version) ? null : _version.ToLower();
            MinMemory = _minMemory;
            MaxMemory = _maxMemory;
        }
    }
}
