using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class BloomFilterTests : IDisposable
    {
        private readonly TempFolder folder = new TempFolder();

        private string dump => Path.Combine(folder.Path, "dump");

        public void Dispose()
        {
            folder.Dispose();
        }

        private static readonly string[] Names = { "malware.example", "phish.example", "bad.example" };

        [Fact]
        public void FiltersFromDumpsAndBloomFilesHoldTheirEntries()
        {
            File.WriteAllLines(dump, Names.Select(n => "  " + n));
            IBloomFilter<string>[] filters = { StringBloomFilter.CreateBloomFilter(dump, 3, 1024), StringBloomFilter.CreateFilter(dump, 3, 1024) };
            foreach (var filter in filters)
            {
                Assert.All(Names, n => Assert.True(filter.Test(n)));
                Assert.False(filter.Test("good.example"));
            }

            // A bloom file: 2-byte value, then key count and bit count big-endian, then the bits.
            const uint bits = 1024;
            var table = new byte[bits / 8 + 1];
            foreach (var index in Names.SelectMany(n => new StringBloomFilter(bits, 3, bits).CreateHashes(n)))
            {
                table[index / 8] |= (byte)(1 << (index % 8));
            }

            File.WriteAllBytes(dump, new byte[] { 0, 1, 0, 0, 0, 3, 0, 0, 4, 0 }.Concat(table).ToArray());
            var fromFile = StringBloomFilter.CreateFilterFromBloomFile(dump);
            Assert.All(Names, n => Assert.True(fromFile.Test(n)));
            Assert.False(fromFile.Test("good.example"));

            Assert.True(new StaticBloomFilter(true).Test("anything"));
            Assert.False(new StaticBloomFilter(false).Test("anything"));
        }

        [Fact]
        public void AddReportsWhetherEveryBitWasAlreadySet()
        {
            var filter = new StringBloomFilter(1024, 3, 1024);
            Assert.False(filter.Add("a.example"));
            Assert.True(filter.Add("a.example"));
        }
    }
}
