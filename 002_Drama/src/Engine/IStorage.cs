using System;

namespace Engine
{
    /// <summary>
    /// A store that values can be saved to and loaded from.
    /// </summary>
    public interface IStorage
    {
        /// <summary>
        /// Loads must read values back in the same order and types they were saved.
        /// </summary>
        void Save(int val);
        void Save(char val);
        void Save(long val);
        void Save(bool val);
        void Save(float val);
        void Save(double val);
        void Save(string val);
        void Save(DateTime val);

        void Load(out int val);
        void Load(out char val);
        void Load(out long val);
        void Load(out bool val);
        void Load(out float val);
        void Load(out double val);
        void Load(out string val);
        void Load(out DateTime val);
    }
}
