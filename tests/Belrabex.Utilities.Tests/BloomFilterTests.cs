/*
 * Checks the string bloom filters built from a text dump, from a hand-built bloom file, and as
 * constant filters. It also checks that Add reports whether a value was already present. Each test
 * instance owns a temporary folder and deletes it in Dispose, so the dump file never outlives its
 * test.
 */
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
            // Each name is written with two leading spaces. The lookups below pass only if the
            // dump reader trims them off.
            File.WriteAllLines(dump, Names.Select(n => "  " + n));
            // Both factories read the same dump with 3 hash functions and 1024 bits, and each must
            // hold every name.
            IBloomFilter<string>[] filters = { StringBloomFilter.CreateBloomFilter(dump, 3, 1024), StringBloomFilter.CreateFilter(dump, 3, 1024) };
            foreach (var filter in filters)
            {
                Assert.All(Names, n => Assert.True(filter.Test(n)));
                Assert.False(filter.Test("good.example"));
            }

            // A bloom file: 2-byte value, then key count (3) and bit count (64) big-endian, then
            // 64/8+1 bytes of bits. The bits were worked out outside the library (python3): the
            // names set bits (djb2 + n*ELF) mod 64 for n = 1..3, e.g. malware.example sets 45, 18, 55.
            var table = new byte[] { 0x20, 0x08, 0x24, 0x04, 0x00, 0x20, 0x81, 0x00, 0x00 };
            File.WriteAllBytes(dump, new byte[] { 0, 1, 0, 0, 0, 3, 0, 0, 0, 64 }.Concat(table).ToArray());
            var fromFile = StringBloomFilter.CreateFilterFromBloomFile(dump);
            Assert.All(Names, n => Assert.True(fromFile.Test(n)));
            // "malware.exampl" checks that a prefix of a stored name does not match.
            Assert.All(new[] { "good.example", "safe.example", "malware.exampl" }, n => Assert.False(fromFile.Test(n)));

            Assert.True(new StaticBloomFilter(true).Test("anything"));
            Assert.False(new StaticBloomFilter(false).Test("anything"));
        }

        [Fact]
        public void AddReportsWhetherEveryBitWasAlreadySet()
        {
            var filter = new StringBloomFilter(1024, 3, 1024);
            // The first Add sets at least one new bit and so returns false. The second finds every
            // bit already set and returns true.
            Assert.False(filter.Add("a.example"));
            Assert.True(filter.Add("a.example"));
        }
    }
}
