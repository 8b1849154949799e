using System;
using Belrabex.Utilities.Storage;
using Microsoft.Win32;

namespace Belrabex.Utilities.Tests
{
    /// <summary>
    /// A registry key of the test's own (under HKCU unless another hive is given), removed with
    /// everything below it on Dispose.
    /// </summary>
    public sealed class TestRegistryKey : IDisposable
    {
        public readonly string Path = @"Software\Belrabex.Utilities.Tests\" + Guid.NewGuid().ToString("N");

        public RegistryKey Key { get; }

        private readonly RegistryKey hive;

        public TestRegistryKey(RegistryKey hive = null)
        {
            this.hive = hive ?? Registry.CurrentUser;
            Key = this.hive.CreateSubKey(Path);
        }

        public IRegistryKey Wrapper => new RegistryWrapper(Key);

        public void Dispose()
        {
            Key.Dispose();
            hive.DeleteSubKeyTree(Path, false);
        }
    }
}
