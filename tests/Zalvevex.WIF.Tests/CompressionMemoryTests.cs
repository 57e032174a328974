/*
 * Round-trips data through the library's Compressor and checks its helpers for native memory,
 * memory maps, GC pressure, binary reading and RAM counting. The lossless tests demand exact
 * equality for every element type. The JPEG image tests allow a per-pixel tolerance, while the PNG
 * and quality 100 paths must be exact. Each test reuses one Compressor, which also checks that a
 * shared buffer leaves no trace between calls. Unmanaged memory is freed in a finally block.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using Zalvevex.WIF;

namespace Zalvevex.WIF.Tests
{
    public class CompressionMemoryTests
    {
        [Fact]
        public void LosslessRoundTripsEveryType()
        {
            var c = new Compressor();
            var bytes = new byte[] { 0, 1, 255, 7, 7, 7 };
            Assert.Equal(bytes, c.DeCompressLossLess(c.CompressLossLess(bytes)));
            byte[] into = null;
            // The ref overload fills a caller variable that starts out null.
            c.DeCompressLossLess(c.CompressLossLess(bytes), ref into);
            Assert.Equal(bytes, into);
            Assert.Equal(new uint[] { 0, 1, uint.MaxValue }, c.DeCompressLossLessU32(c.CompressLossLess(new uint[] { 0, 1, uint.MaxValue })));
            Assert.Equal(new short[] { -5, 0, short.MaxValue }, c.DeCompressLossLessI16(c.CompressLossLess(new short[] { -5, 0, short.MaxValue })));
            Assert.Equal(new[] { int.MinValue, 3 }, c.DeCompressLossLessI32(c.CompressLossLess(new[] { int.MinValue, 3 })));
            Assert.Equal(new[] { -1.5f, float.Epsilon }, c.DeCompressLossLessF32(c.CompressLossLess(new[] { -1.5f, float.Epsilon })));
            Assert.Equal(new[] { ulong.MaxValue, 9UL }, c.DeCompressLossLessU64(c.CompressLossLess(new[] { ulong.MaxValue, 9UL })));
            // Null input gives null rather than an empty array.
            Assert.Null(c.CompressLossLess((byte[])null));
        }

        /// <summary>
        /// Builds opaque pixels with green 0x80, blue 0x40 and a red ramp: for i = 10 red is 40,
        /// giving 0xFF288040. Since i stays below 64, i*4 always fits in the red byte.
        /// </summary>
        static uint[] Argb(int n)
        {
            return Enumerable.Range(0, n).Select(i => 0xFF000000u | (uint)(i * 4 << 16) | 0x8040u).ToArray();
        }

        /// <summary>
        /// Puts both values in the failure message so a failed tolerance check shows them.
        /// </summary>
        static void Within(int tolerance, int expected, int actual)
        {
            Assert.True(Math.Abs(expected - actual) <= tolerance, expected + " vs " + actual);
        }

        [Fact]
        public void ImagesRoundTripWithinJpegLoss()
        {
            var c = new Compressor();
            short[] i16 = Enumerable.Repeat((short)0x0ABC, 64).ToArray();
            // Tolerances follow the value range: up to 0x40 for 16-bit values, 12 for grey bytes
            // and 24 for the red channel of colour pixels.
            short[] i16Back = c.DeCompressI16(c.Compress(i16, 8, 8, 90), 8, 8, 90);
            foreach (short s in i16Back)
                Within(0x40, 0x0ABC, s);

            byte[] grey = Enumerable.Range(0, 64).Select(i => (byte)(i * 2)).ToArray();
            byte[] greyBack = c.DeCompressByte(c.Compress(grey, 8, 8, 90), 8, 8, 90);
            for (int i = 0; i < 64; i++)
                Within(12, grey[i], greyBack[i]);

            uint[] argb = Argb(64);
            uint[] argbBack = c.DeCompressArgb(c.Compress(argb, 8, 8, 90, false), 8, 8, 90);
            for (int i = 0; i < 64; i++)
                Within(24, (int)(argb[i] >> 16 & 0xFF), (int)(argbBack[i] >> 16 & 0xFF));

            byte[] png = c.Compress(argb, 8, 8, 90, true);
            // A final argument of true selects PNG, whose output starts with the PNG signature and
            // decodes back exactly.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
            Assert.Equal(argb, c.DeCompressArgb(png, 8, 8, 90));
            Assert.Equal(0xFF, c.DeCompress2Bitmap(png, 90).GetPixel(0, 0).A);
        }

        [Fact]
        public void ShortImageKeepsTheLowNibble()
        {
            var c = new Compressor();
            short[] i16 = Enumerable.Repeat((short)0x0ABC, 64).ToArray();
            // JPEG's colour conversion may move the high byte by one even at quality 100.
            foreach (short s in c.DeCompressI16(c.Compress(i16, 8, 8, 100), 8, 8, 100))
            {
                // The low four bits must survive exactly, even where the high byte shifts.
                Assert.Equal(0xC, s & 0xF);
                Within(0x10, 0x0ABC, s);
            }
            // The same image encodes the same after another image has used the shared buffer.
            short[] varied = Enumerable.Range(0, 64).Select(i => (short)(i * 61)).ToArray();
            byte[] before = c.Compress(varied, 8, 8, 90);
            // Compresses a different element type in between, on the same instance.
            c.Compress(Enumerable.Repeat((byte)200, 64).ToArray(), 8, 8, 90);
            Assert.Equal(before, c.Compress(varied, 8, 8, 90));
        }

        [Fact]
        public void Quality100IsLosslessForBytesAndArgb()
        {
            var c = new Compressor();
            byte[] grey = Enumerable.Range(0, 64).Select(i => (byte)(i * 3)).ToArray();
            byte[] zip = c.Compress(grey, 8, 8, 100);
            // The output begins with the element count as a 32-bit integer, here 64.
            Assert.Equal(grey.Length, BitConverter.ToInt32(zip, 0));
            Assert.Equal(grey, c.DeCompressByte(zip, 8, 8, 100));
            uint[] argb = Argb(64);
            Assert.Equal(argb, c.DeCompressArgb(c.Compress(argb, 8, 8, 100, true), 8, 8, 100));
        }

        [Fact]
        public void NativeCopiesSetsAndHashes()
        {
            var src = new uint[] { 1, 2, 0xDEADBEEF, 4 };
            // 16 bytes hold exactly the four uints.
            IntPtr mem = Marshal.AllocHGlobal(16);
            try
            {
                SysUtils.ArrayCopy(src, mem, 4);
                var back = new uint[5];
                // Writes into back from index 1, so back[0] keeps its 0.
                SysUtils.ArrayCopy(mem, back, 1, 4);
                Assert.Equal(new uint[] { 0, 1, 2, 0xDEADBEEF, 4 }, back);
                // Copies two elements starting at src[2], so the first uint in memory becomes
                // 0xDEADBEEF.
                SysUtils.ArrayCopy(src, 2, mem, 2);
                SysUtils.ArrayCopy(mem, back, 0, 1);
                Assert.Equal(0xDEADBEEF, back[0]);
                // Fills all 16 bytes with 0xAB, so each uint reads 0xABABABAB.
                SysUtils.ArraySet(0xAB, mem, 16);
                SysUtils.ArrayCopy(mem, back, 0, 1);
                Assert.Equal(0xABABABABu, back[0]);
                var dst = new byte[4];
                SysUtils.MemSet(mem, 7, 4);
                Marshal.Copy(mem, dst, 0, 4);
                Assert.Equal(new byte[] { 7, 7, 7, 7 }, dst);
            }
            finally
            {
                // Freed in finally so a failed assertion does not leak the block.
                Marshal.FreeHGlobal(mem);
            }
            var shorts = new short[2];
            // Starts at byte 1 and pairs the bytes low byte first: 0x34, 0x12 gives 0x1234, and
            // 0xFF, 0xFF gives -1.
            SysUtils.ArrayCopy(new byte[] { 9, 0x34, 0x12, 0xFF, 0xFF }, 1, shorts, 0, 2);
            Assert.Equal(new short[] { 0x1234, -1 }, shorts);
            var utf16 = new byte[8];
            SysUtils.ArrayCopy("abcd".ToCharArray(), utf16);
            // Four chars fill eight bytes, each char as a low byte then a zero high byte.
            Assert.Equal("61-00-62-00-63-00-64-00", BitConverter.ToString(utf16));
            var tooSmall = new byte[4];
            // A destination shorter than the text needs is left untouched, all zeros.
            SysUtils.ArrayCopy("abcd".ToCharArray(), tooSmall);
            Assert.Equal(new byte[4], tooSmall);

            // Integer arrays hash to the XOR of their elements, 1 ^ 6 = 7; the shorts check that
            // element order makes no difference.
            Assert.Equal(1 ^ 6, SysUtils.ArrayHashCode(new[] { 1, 6 }));
            Assert.Equal(SysUtils.ArrayHashCode(new short[] { 3, 4 }), SysUtils.ArrayHashCode(new short[] { 4, 3 }));
            Assert.NotEqual(SysUtils.ArrayHashCode(new[] { 1f }), SysUtils.ArrayHashCode(new[] { 2f }));
            Assert.NotEqual(SysUtils.ArrayHashCode(new[] { 1.0 }), SysUtils.ArrayHashCode(new[] { 2.0 }));
            // Reinterprets the bits: -1 is all ones, which is uint.MaxValue.
            Assert.Equal(uint.MaxValue, SysUtils.ToU32(-1));
            Assert.Equal(-1, SysUtils.ToI32(uint.MaxValue));
        }

        [Fact]
        public void ArrayWritesIntoACallersMemoryMap()
        {
            string name = "wif" + Guid.NewGuid().ToString("N");
            // The test creates and owns the named map; ArrayWriteMmap only finds it by name and
            // writes 12 bytes, three ints, from offset 0.
            using (var mmf = MemoryMappedFile.CreateNew(name, 64))
            {
                Assert.True(SysUtils.ArrayWriteMmap(new[] { 11, 22, 33 }, 12, name));
                using (var view = mmf.CreateViewAccessor())
                {
                    var back = new int[3];
                    view.ReadArray(0, back, 0, 3);
                    Assert.Equal(new[] { 11, 22, 33 }, back);
                }
            }
            // A name with no map gives false rather than an exception.
            Assert.False(SysUtils.ArrayWriteMmap(new[] { 1 }, 4, name + "missing"));
        }

        [Fact]
        public void HeapPressureRamAndBinReader()
        {
            long before = SysUtils.AccumulatedMemoryPressureBytes;
            SysUtils.InformGcOfUnmanagedMemoryAllocationChange(1 << 20);
            SysUtils.InformGcOfUnmanagedMemoryAllocationChange(-(1 << 19));
            // Changes are netted: +1 MiB then -512 KiB leaves +512 KiB. The next call takes off
            // the rest, so the counter ends where it began.
            Assert.Equal(before + (1 << 19), SysUtils.AccumulatedMemoryPressureBytes);
            SysUtils.InformGcOfUnmanagedMemoryAllocationChange(-(1 << 19));
            // These calls only need to complete without error.
            SysUtils.CleanMemoryHeap();
            SysUtils.CleanMemoryHeapAndFreeVR2Caches();

            var reader = new SysUtils.BinReader(new MemoryStream(new byte[] { 65, 2, 1, 0, 0, 9 }));
            // 65 reads as 'A', then bytes 2, 1, 0, 0 form a little-endian 2 + 1*256 = 258.
            Assert.Equal('A', reader.ReadChar());
            Assert.Equal(258, reader.ReadInt32());
            Assert.Equal(9, reader.ReadByte());
            // A read past the end returns the bytes that were there, and ReadByte finds none.
            var tail = System.Threading.Tasks.Task.Run(() => new SysUtils.BinReader(new MemoryStream(new byte[] { 1, 2 })).Read(new byte[4], 0, 4));
            // The 5 s wait keeps a blocking read from hanging the test run.
            Assert.True(tail.Wait(5000) && tail.Result == 2);
            Assert.Throws<EndOfStreamException>(() => reader.ReadByte());
        }

        [Fact]
        public void RamCountsFromTheSameCounter()
        {
            // Mono reports PagedMemorySize64 as 0, so nothing is added between the two reads.
            var ram = new SysUtils.RAM();
            // Two readings taken close together should differ by less than 2 MB.
            Assert.True(Math.Abs(ram.AddedMB()) < 2);
        }
    }
}
