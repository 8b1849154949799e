/*
 * Pairs a known-folder GUID with a display name; both are set only in the constructor.
 */
namespace Belrabex.Utilities
{
    using System;

    public class KnownFolderID
    {
        public Guid ID { get; private set; }
        public string Name { get; private set; }

        public KnownFolderID(Guid id, string name)
        {
            ID = id;
            Name = name;
        }
    }
}
