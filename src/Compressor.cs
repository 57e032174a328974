/*
 * Turns pixel arrays into compact byte arrays and back: 12-bit samples in short arrays, 8-bit grey
 * in byte arrays and 32-bit ARGB in uint arrays. Below quality 100 the pixels are written into a
 * reused GDI+ Bitmap and encoded as JPEG, or as PNG for an opaque ARGB call. At quality 100 the
 * byte and ARGB paths instead gzip the raw bytes behind a 4-byte length. The decode call needs the
 * same quality, since 100 selects the gzip branch, and the same width and height. Most returned
 * arrays are fields reused by the next call, and DeCompressByte's is a static shared by all
 * instances, so a caller that keeps a result copies it first.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;

namespace Zalvevex.WIF
{
    public class Compressor
    {
        //bu class RawImagelerinin kaydedilme/okunmasinda kullanilan bir sınıftır.
        //Genel olarak I16 ve ARGB formatindaki verilerin Byte dizisine serilestirilmesi ve 
        //tam aksi işlemleri yapar.

        //Imaj kaydedilmesi için gerekli sınıflar
        #region Image Saving / Retrieving
        private Bitmap _Bmp;
        /// <summary>
        /// Returned by both GetCompBytes and CompressLossLess and reallocated only when the output
        /// size changes, so each compression overwrites the array handed out by the previous one.
        /// </summary>
        private byte[] _Compressed;
        private short[] _DataI16;
        private uint[] _DataArgb;
        /// <summary>
        /// Staging buffer for stride-padded 24bpp rows, shared by the two 24bpp Compress overloads
        /// and by DeCompressByte.
        /// </summary>
        private byte[] _Data;
        /// <summary>
        /// Static, so every Compressor instance decodes into and returns this same array from
        /// DeCompressByte.
        /// </summary>
        static byte[] DeCompressByte_dataByte; //31.05.2016 StaticLocalVar - Performance
        /// <summary>
        /// Static scratch array that each ConvertToByteArr fills and returns, and so the input that
        /// every typed CompressLossLess gzips.
        /// </summary>
        private static byte[] buffer;
        /// <summary>
        /// Encoder format for the next GetCompBytes call; the ARGB Compress can switch it to PNG,
        /// and GetCompBytes resets it to JPEG after every encode.
        /// </summary>
        ImageFormat _ImgSaveFormat = ImageFormat.Jpeg;

        /// <summary>
        /// Stores each sample split over two channels of a 24bpp bitmap and always encodes it
        /// through GetCompBytes; unlike the other overloads there is no quality-100 gzip branch,
        /// matching DeCompressI16.
        /// </summary>
        public byte[] Compress(short[] dataI16, int width, int height, short _imageQuality)
        {
            int bytesPerPixel = 3;
            // The bitmap is kept across calls and replaced, after disposing the old one, only when
            // its size or pixel format differs from the request.
            if (_Bmp == null || _Bmp.Width != width || _Bmp.Height != height ||
                _Bmp.PixelFormat != PixelFormat.Format24bppRgb)
            {
                if (_Bmp != null)
                    _Bmp.Dispose();
                _Bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            }

            BitmapData bmData = _Bmp.LockBits(new Rectangle(0, 0, _Bmp.Width, _Bmp.Height), ImageLockMode.WriteOnly, _Bmp.PixelFormat);
            try
            {
                // Rows are padded to Stride, a multiple of 4 bytes: width 10 gives 30 pixel bytes
                // and a Stride of 32, so the buffer holds Stride times height bytes.
                if (_Data == null || _Data.Length != bmData.Stride * height)
                    _Data = new byte[bmData.Stride * height];
                int pos = 0;
                for (int i = 0; i < height; i++)
                {
                    // Only samples 0 to 4095 survive: the byte cast drops bits above 11, so 0x1ABC
                    // is stored as 0xAB and 0x0C and reads back as 0x0ABC; a lossy JPEG encode can
                    // also change the stored bytes.
                    for (int j = 0; j < width; j++)
                    {
                        // The first byte of each 3-byte pixel holds bits 4 to 11 of the sample
                        // and the second its bits 0 to 3, so 0x0ABC becomes 0xAB and 0x0C, as
                        // DeCompressI16 reads them back. The third is 0.
                        _Data[pos + bytesPerPixel * j] = (byte)(dataI16[i * width + j] >> 4);
                        _Data[pos + bytesPerPixel * j + 1] = (byte)(dataI16[i * width + j] & 0xF);
                        _Data[pos + bytesPerPixel * j + 2] = 0;
                    }
                    // Advancing by Stride rather than width times 3 skips the row padding, keeping
                    // each row aligned with the bitmap's memory layout.
                    pos += bmData.Stride;
                }
                // The whole buffer, padding included, is copied into the locked bitmap in one
                // call.
                System.Runtime.InteropServices.Marshal.Copy(_Data, 0, bmData.Scan0, _Data.Length);
            }
            finally
            {
                // UnlockBits runs in finally so the bitmap is released even if filling fails;
                // otherwise the reused bitmap could not be locked again by a later call.
                _Bmp.UnlockBits(bmData);
            }

            return GetCompBytes(_Bmp, _imageQuality);
        }
        public byte[] Compress(byte[] dataByte, int width, int height, short _imageQuality)
        {
            // At quality 100 no bitmap is used: the raw bytes are gzipped, and DeCompressByte
            // reverses this only when it is also given 100.
            if (_imageQuality == 100)
                return CompressLossLess(dataByte);


            int bytesPerPixel = 3;
            if (_Bmp == null || _Bmp.Width != width || _Bmp.Height != height || _Bmp.PixelFormat != PixelFormat.Format24bppRgb)
            {
                if (_Bmp != null)
                    _Bmp.Dispose();
                _Bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            }

            BitmapData bmData = _Bmp.LockBits(new Rectangle(0, 0, _Bmp.Width, _Bmp.Height), ImageLockMode.WriteOnly, _Bmp.PixelFormat);
            try
            {
                if (_Data == null || _Data.Length != bmData.Stride * height)
                    _Data = new byte[bmData.Stride * height];
                int pos = 0;
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // The grey value goes into all three channels; DeCompressByte reads back
                        // only the first byte of each pixel.
                        var byteVal = dataByte[i * width + j];
                        var imgPos = pos + bytesPerPixel * j;
                        _Data[imgPos] = byteVal;
                        _Data[imgPos+1] = byteVal;
                        _Data[imgPos+2] = byteVal;
                    }
                    pos += bmData.Stride;
                }
                System.Runtime.InteropServices.Marshal.Copy(_Data, 0, bmData.Scan0, _Data.Length);
            }
            finally
            {
                _Bmp.UnlockBits(bmData);
            }

            return GetCompBytes(_Bmp, _imageQuality);
        }
        public byte[] Compress(uint[] dataArgb, int width, int height, short _imageQuality, bool IsColorwashOpaque)
        {
            if (_imageQuality == 100)
                return CompressLossLess(dataArgb);

            if (_Bmp == null || _Bmp.Width != width || _Bmp.Height != height ||
                _Bmp.PixelFormat != PixelFormat.Format32bppArgb)
            {
                if (_Bmp != null)
                    _Bmp.Dispose();
                _Bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            }

            BitmapData bmData = _Bmp.LockBits(new Rectangle(0, 0, _Bmp.Width, _Bmp.Height), ImageLockMode.WriteOnly, _Bmp.PixelFormat);
            try
            {
                // No stride loop is needed: a 32bpp row is width times 4 bytes, already a multiple
                // of 4, so Stride equals that and the rows are contiguous; the count passed is
                // width times height.
                SysUtils.ArrayCopy(dataArgb, bmData.Scan0, _Bmp.Width * _Bmp.Height);
            }
            finally
            {
                _Bmp.UnlockBits(bmData);
            }
            // PNG applies to this encode only, because GetCompBytes sets the format back to JPEG
            // afterwards.
            if (IsColorwashOpaque) //Isi Haritası Zeminleri Dolu geliosa
                _ImgSaveFormat = ImageFormat.Png;
            return GetCompBytes(_Bmp, _imageQuality);
        }

        /// <summary>
        /// Encodes the bitmap with the current _ImgSaveFormat codec and a single Quality parameter,
        /// then copies the stream into _Compressed, which is the array returned.
        /// </summary>
        public byte[] GetCompBytes(Bitmap bmp, short _imageQuality)
        {
            //Bitmap istenen kaliteye gore ziplenip byte[] olarak döndürülüyor
            ImageCodecInfo jgpEncoder = GetEncoder(_ImgSaveFormat);
            System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
            EncoderParameters myEncoderParameters = new EncoderParameters(1);
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, (long)_imageQuality);
            myEncoderParameters.Param[0] = myEncoderParameter;
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, jgpEncoder, myEncoderParameters);
            // Resetting here makes PNG a one-shot choice, made by the caller just before this
            // call.
            _ImgSaveFormat = ImageFormat.Jpeg;
            ms.Position = 0;

            // MemoryStream.Read returns everything asked for while data remains, so one read fills
            // the array sized to the stream length.
            if (_Compressed == null || _Compressed.Length != ms.Length)
                _Compressed = new byte[ms.Length];

            ms.Read(_Compressed, 0, _Compressed.Length);
            return _Compressed;
        }

        /// <summary>
        /// The MemoryStream is left open because a Bitmap built from a stream reads from that
        /// stream for its whole lifetime.
        /// </summary>
        public Bitmap DeCompress2Bitmap(byte[] zip, short _imageQuality)
        {
            //ziplenmiş bir image üzerinde değişiklik yapmak isteyenler için
            //bu methodu çağırıyorlar ve elimizde bir Image olarak kalıyor.
            //_imageQuality==100 ise de sorun yaşamiyoruz.
            MemoryStream ms = new MemoryStream();
            ms.Write(zip, 0, zip.Length);
            ms.Position = 0;
            return new Bitmap(ms);
        }
        /// <summary>
        /// Rebuilds 12-bit samples from the first two bytes of each 3-byte pixel; it always decodes
        /// an image, since Compress for short arrays never gzips.
        /// </summary>
        public short[] DeCompressI16(byte[] zip, int width, int height, short _imageQuality)
        {
            int bytesPerPixel = 3;
            Bitmap _Bmp = DeCompress2Bitmap(zip, _imageQuality);
            BitmapData bmData = _Bmp.LockBits(new Rectangle(0, 0, _Bmp.Width, _Bmp.Height), ImageLockMode.ReadOnly, _Bmp.PixelFormat);
            try
            {
                // Sized from Stride and the caller's height, so that height must not exceed the
                // image's.
                var pixelColorArr = new byte[bmData.Stride * height];
                System.Runtime.InteropServices.Marshal.Copy(bmData.Scan0, pixelColorArr, 0, pixelColorArr.Length);

                // The output is sized from the bitmap's dimensions while the loops use the
                // caller's width and height, so these must equal the encoded size.
                if (_DataI16 == null || _DataI16.Length != _Bmp.Width * _Bmp.Height)
                    _DataI16 = new short[_Bmp.Width * _Bmp.Height];
                int pos = 0;
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        var pos1 = pos + bytesPerPixel * j;
                        // Shift binds tighter than OR, and AND tighter than OR, so bytes 0xAB and
                        // 0x0C give 0xAB0 | 0xC = 0x0ABC.
                        _DataI16[i * width + j] = (short)(pixelColorArr[pos1] << 4 | pixelColorArr[pos1 + 1]&0xF);
                    }
                    pos += bmData.Stride;
                }
            }
            finally
            {
                // The decoded bitmap is created per call, so it is unlocked and then disposed
                // here, unlike the reused _Bmp.
                _Bmp.UnlockBits(bmData);
                _Bmp.Dispose();
            }
            return _DataI16;
        }
        public byte[] DeCompressByte(byte[] zip, int width, int height, short _imageQuality)
        {
            if (_imageQuality == 100)
            {
                // The gzip path writes into the static array through ref, reallocating it only
                // when the stored length differs.
                DeCompressLossLess(zip, ref DeCompressByte_dataByte);
                return DeCompressByte_dataByte;
            }

            int bytesPerPixel = 3;
            Bitmap _Bmp = DeCompress2Bitmap(zip, _imageQuality);
            // Requesting Format24bppRgb makes GDI+ hand over 3-byte pixels whatever format the
            // decoder produced, which the loop's bytesPerPixel relies on.
            BitmapData bmData = _Bmp.LockBits(new Rectangle(0, 0, _Bmp.Width, _Bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            try
            {
                if (_Data == null || _Data.Length != bmData.Stride * height)
                    _Data = new byte[bmData.Stride * height];
                System.Runtime.InteropServices.Marshal.Copy(bmData.Scan0, _Data, 0, _Data.Length);

                if (DeCompressByte_dataByte == null || DeCompressByte_dataByte.Length != _Bmp.Width * _Bmp.Height)
                    DeCompressByte_dataByte = new byte[_Bmp.Width * _Bmp.Height];
                int pos = 0;
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // Taking one channel is enough, since Compress wrote the same grey value
                        // to all three; after a lossy JPEG encode the channels may differ
                        // slightly.
                        DeCompressByte_dataByte[i * width + j] = _Data[pos + bytesPerPixel*j];
                    }
                    pos += bmData.Stride;
                }
            }
            finally
            {
                _Bmp.UnlockBits(bmData);
                _Bmp.Dispose();
            }

            return DeCompressByte_dataByte;
        }
        public uint[] DeCompressArgb(byte[] zip, int width, int height, short _imageQuality)
        {
            // At quality 100 the result is arrU32 from the gzip path, not _DataArgb.
            if (_imageQuality == 100)
                return DeCompressLossLessU32(zip);

            Bitmap _Bmp = DeCompress2Bitmap(zip, _imageQuality);
            // Locking as Format32bppArgb yields 4 bytes per pixel in the layout the uint array
            // expects, with rows contiguous as in Compress.
            BitmapData bmData = _Bmp.LockBits(new Rectangle(0, 0, _Bmp.Width, _Bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                if (_DataArgb == null || _DataArgb.Length != _Bmp.Width * _Bmp.Height)
                    _DataArgb = new uint[_Bmp.Width * _Bmp.Height];
                // The array is pinned so its address cannot move while raw memory is copied, four
                // bytes per uint.
                var pinnedArr = System.Runtime.InteropServices.GCHandle.Alloc(_DataArgb, System.Runtime.InteropServices.GCHandleType.Pinned);
                var pinedPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(_DataArgb, 0);
                SysUtils.MemCopy(pinedPointer, bmData.Scan0, _DataArgb.Length * 4);
                pinnedArr.Free();
            }
            finally
            {
                _Bmp.UnlockBits(bmData);
                _Bmp.Dispose();
            }
            return _DataArgb;
        }

        #endregion
        #region Helpers
        /// <summary>
        /// Returns the first codec from GetImageDecoders whose FormatID equals the format's Guid,
        /// or null when none matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
                if (codec.FormatID == format.Guid)
                    return codec;

            return null;
        }
        #endregion
        #region LossLess
        /// <summary>
        /// Output layout is 4 bytes holding the uncompressed length, then the gzip stream: 1000
        /// input bytes compressing to 120 give a 124-byte result with 1000 in the first four. Null
        /// input gives null.
        /// </summary>
        public byte[] CompressLossLess(byte[] inputBuffer)
        {
            if (inputBuffer == null) return null;

            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so closing the GZipStream does not close the MemoryStream that is
            // read afterwards.
            GZipStream gzip = new GZipStream(ms, CompressionMode.Compress, true);
            gzip.Write(inputBuffer, 0, inputBuffer.Length);
            gzip.Close();//Close() disposing gzip;
            // Closing first matters: gzip writes its last block and footer only then, so ms.Length
            // taken before Close would be short.
            ms.Position = 0;

            if (_Compressed == null || _Compressed.Length != ms.Length + 4)
                _Compressed = new byte[ms.Length + 4];

            //ilk basa ilk 4 byte iceriginin uzunlugunu gomuyoruz.
            ms.Read(_Compressed, 4, (int)ms.Length);
            // BitConverter uses the machine's byte order, so BitConverter.ToInt32 reads the prefix
            // back correctly on a machine of the same order.
            Buffer.BlockCopy(BitConverter.GetBytes(inputBuffer.Length), 0, _Compressed, 0, 4);
            return _Compressed;
        }
        /// <summary>
        /// Decompresses into the caller's array, replacing it only when its length differs from the
        /// 4-byte prefix, so an array of the right size is refilled in place.
        /// </summary>
        public void DeCompressLossLess(byte[] zip, ref byte[] deCompBuf)
        {
            if (zip == null) return;

            var countOfData = BitConverter.ToInt32(zip, 0);
            MemoryStream ms = new MemoryStream();
            ms.Write(zip, 4, zip.Length-4);  //İlk 4 byte uzunluk
            ms.Position = 0;
            GZipStream gzip = new GZipStream(ms, CompressionMode.Decompress);

            if (deCompBuf == null || deCompBuf.Length != countOfData)
                deCompBuf = new byte[countOfData];
            
            int totalRead = 0, readCount;
            // GZipStream.Read can return fewer bytes than asked, so reading repeats until the
            // buffer is full or the stream ends; if it ends early, the tail keeps its previous
            // contents.
            while (totalRead < deCompBuf.Length && (readCount = gzip.Read(deCompBuf, totalRead, deCompBuf.Length - totalRead)) > 0)
                totalRead += readCount;
        }
        /// <summary>
        /// Works like the ref overload but fills the decompressedBuffer field, which the typed
        /// DeCompressLossLess methods then convert.
        /// </summary>
        public byte[] DeCompressLossLess(byte[] zip)
        {
            if (zip == null) return null;

            var countOfData = BitConverter.ToInt32(zip, 0);
            MemoryStream ms = new MemoryStream();
            ms.Write(zip, 4, zip.Length - 4);  //İlk 4 byte uzunluk
            ms.Position = 0;
            GZipStream gzip = new GZipStream(ms, CompressionMode.Decompress);
            if (decompressedBuffer == null || decompressedBuffer.Length != countOfData)
                decompressedBuffer = new byte[countOfData];

            int totalRead = 0, readCount;
            while (totalRead < decompressedBuffer.Length && (readCount = gzip.Read(decompressedBuffer, totalRead, decompressedBuffer.Length - totalRead)) > 0)
                totalRead += readCount;

            return decompressedBuffer;
        }

        #region Conversion
        /// <summary>
        /// The typed overloads serialize the array's memory bytes into the static buffer and gzip
        /// them, so the prefix records the byte count, not the element count.
        /// </summary>
        public byte[] CompressLossLess(uint[] dataU32)
        {
            byte[] inputBuffer = ConvertToByteArr(dataU32);
            return CompressLossLess(inputBuffer);
        }
        public byte[] CompressLossLess(short[] dataI16)
        {
            byte[] inputBuffer = ConvertToByteArr(dataI16);
            return CompressLossLess(inputBuffer);
        }
        public byte[] CompressLossLess(int[] dataI32)
        {
            byte[] inputBuffer = ConvertToByteArr(dataI32);
            return CompressLossLess(inputBuffer);
        }
        public byte[] CompressLossLess(float[] dataF32)
        {
            byte[] inputBuffer = ConvertToByteArr(dataF32);
            return CompressLossLess(inputBuffer);
        }
        public byte[] CompressLossLess(ulong[] dataU64)
        {
            byte[] inputBuffer = ConvertToByteArr(dataU64);
            return CompressLossLess(inputBuffer);
        }

        /// <summary>
        /// Reused by DeCompressLossLess(byte[]); arrays returned from it hold their values only
        /// until the next decompression on this instance.
        /// </summary>
        byte[] decompressedBuffer;
        
        /// <summary>
        /// Each pairs with the CompressLossLess overload of the same element type, since the stream
        /// holds raw bytes with no type marker.
        /// </summary>
        public uint[] DeCompressLossLessU32(byte[] zip) { return ConvertToU32Arr(DeCompressLossLess(zip)); }
        public int[] DeCompressLossLessI32(byte[] zip) { return ConvertToI32Arr(DeCompressLossLess(zip)); }
        public short[] DeCompressLossLessI16(byte[] zip) { return ConvertToI16Arr(DeCompressLossLess(zip)); }
        public float[] DeCompressLossLessF32(byte[] zip){ return ConvertToF32Arr(DeCompressLossLess(zip)); }
        public ulong[] DeCompressLossLessU64(byte[] zip){ return ConvertToU64Arr(DeCompressLossLess(zip)); }

        /// <summary>
        /// Pins the destination buffer and fills it through SysUtils.ArrayCopy, passing
        /// dataU32.Length as the count.
        /// </summary>
        private byte[] ConvertToByteArr(uint[] dataU32)
        {
            if (dataU32 == null)
                return null;
            
            var byteSize = sizeof(uint) * dataU32.Length;
            if (buffer == null || buffer.Length != byteSize)
                buffer = new byte[byteSize];
            var pinnedArr = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinedPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0);
            SysUtils.ArrayCopy(dataU32, pinedPointer, dataU32.Length);

            if (pinnedArr.IsAllocated)
                pinnedArr.Free();
            return buffer;
        }
        /// <summary>
        /// The int, short, float and long versions pin the source array and copy byteSize bytes
        /// from its address with Marshal.Copy, so bytes come out in memory order.
        /// </summary>
        private byte[] ConvertToByteArr(int[] dataI32)
        {
            if (dataI32 == null)
                return null;

            var byteSize = sizeof(int) * dataI32.Length;
            var pinnedArr = System.Runtime.InteropServices.GCHandle.Alloc(dataI32, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinedPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(dataI32, 0);
            if (buffer == null || buffer.Length != byteSize)
                buffer = new byte[byteSize];
            System.Runtime.InteropServices.Marshal.Copy(pinedPointer, buffer, 0, byteSize);

            if (pinnedArr.IsAllocated)
                pinnedArr.Free();
            return buffer;
        }
        private byte[] ConvertToByteArr(short[] dataI16)
        {
            if (dataI16 == null)
                return null;

            var byteSize = sizeof(short) * dataI16.Length;
            var pinnedArr = System.Runtime.InteropServices.GCHandle.Alloc(dataI16, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinedPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(dataI16, 0);
            if (buffer == null || buffer.Length != byteSize)
                buffer = new byte[byteSize];
            System.Runtime.InteropServices.Marshal.Copy(pinedPointer, buffer, 0, byteSize);

            if (pinnedArr.IsAllocated)
                pinnedArr.Free();
            return buffer;
        }
        private byte[] ConvertToByteArr(float[] dataF32)
        {
            if (dataF32 == null)
                return null;

            var byteSize = sizeof(float) * dataF32.Length;
            var pinnedArr = System.Runtime.InteropServices.GCHandle.Alloc(dataF32, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinedPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(dataF32, 0);
            if (buffer == null || buffer.Length != byteSize)
                buffer = new byte[byteSize];
            System.Runtime.InteropServices.Marshal.Copy(pinedPointer, buffer, 0, byteSize);

            if (pinnedArr.IsAllocated)
                pinnedArr.Free();
            return buffer;
        }
        /// <summary>
        /// Pins both arrays so MemCopy can work on fixed addresses; both handles are freed after
        /// the copy.
        /// </summary>
        private byte[] ConvertToByteArr(ulong[] dataU64)
        {
            if (dataU64 == null)
                return null;

            var pinnedArr = System.Runtime.InteropServices.GCHandle.Alloc(dataU64, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinedPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(dataU64, 0);
            var byteSize = sizeof(ulong) * dataU64.Length;
            if (buffer == null || buffer.Length != byteSize)
                buffer = new byte[byteSize];
            var pinnedBufArr = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinnedBufPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0);
            SysUtils.MemCopy(pinnedBufPointer, pinedPointer, byteSize);

            pinnedArr.Free();
            pinnedBufArr.Free();

            return buffer;
        }
        private byte[] ConvertToByteArr(long[] dataI64)
        {
            if (dataI64 == null)
                return null;

            var byteSize = sizeof(long) * dataI64.Length;
            var pinnedArr = System.Runtime.InteropServices.GCHandle.Alloc(dataI64, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinedPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(dataI64, 0);
            if (buffer == null || buffer.Length != byteSize)
                buffer = new byte[byteSize];
            System.Runtime.InteropServices.Marshal.Copy(pinedPointer, buffer, 0, byteSize);

            if (pinnedArr.IsAllocated)
                pinnedArr.Free();
            return buffer;
        }

        uint[] arrU32;
        /// <summary>
        /// Sizes the result from the byte count and copies all decompressed bytes into the pinned
        /// result array with MemCopy.
        /// </summary>
        private uint[] ConvertToU32Arr(byte[] decompressedBuffer)
        {
            if (decompressedBuffer == null)
                return null;
            var pinnedBufArr = System.Runtime.InteropServices.GCHandle.Alloc(decompressedBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinnedBufPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(decompressedBuffer, 0);
            // Length rounds away from zero: 8 bytes give 2 elements, and 10 bytes give 2.5,
            // rounded to 3.
            var length = (int)Math.Round((decompressedBuffer.Length / (double)sizeof(uint)), MidpointRounding.AwayFromZero);
            if (arrU32 == null || arrU32.Length != length)
                arrU32 = new uint[length];
            var pinnedRetArr = System.Runtime.InteropServices.GCHandle.Alloc(arrU32, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinnedRetPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(arrU32, 0);
            SysUtils.MemCopy(pinnedRetPointer, pinnedBufPointer, decompressedBuffer.Length);
            pinnedBufArr.Free();
            pinnedRetArr.Free();
            return arrU32;
        }
        int[] arrI32;
        private int[] ConvertToI32Arr(byte[] decompressedBuffer)
        {
            if (decompressedBuffer == null)
                return null;
            var length = (int)Math.Round((decompressedBuffer.Length / (double)sizeof(int)), MidpointRounding.AwayFromZero);
            var pinnedBufArr = System.Runtime.InteropServices.GCHandle.Alloc(decompressedBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinnedBufPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(decompressedBuffer, 0);
            if (arrI32 == null || arrI32.Length != length)
                arrI32 = new int[length];
            // Marshal.Copy counts in elements, so length ints, four bytes each, are read from the
            // pinned buffer.
            System.Runtime.InteropServices.Marshal.Copy(pinnedBufPointer, arrI32, 0, length);
            if (pinnedBufArr.IsAllocated)
                pinnedBufArr.Free();
            return arrI32;
        }

        short[] arrI16;
        private short[] ConvertToI16Arr(byte[] decompressedBuffer)
        {
            if (decompressedBuffer == null)
                return null;
            // Two bytes per short: 6 bytes give 3 elements, written into the reused arrI16 field.
            var length = (int)Math.Round((decompressedBuffer.Length / (double)sizeof(short)), MidpointRounding.AwayFromZero);
            var pinnedBufArr = System.Runtime.InteropServices.GCHandle.Alloc(decompressedBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinnedBufPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(decompressedBuffer, 0);
            if (arrI16 == null || arrI16.Length != length)
                arrI16 = new short[length];
            System.Runtime.InteropServices.Marshal.Copy(pinnedBufPointer, arrI16, 0, length);
            if (pinnedBufArr.IsAllocated)
                pinnedBufArr.Free();
            return arrI16;
        }

        long[] arrI64;
        float[] arrFloat;
        private float[] ConvertToF32Arr(byte[] decompressedBuffer)
        {
            if (decompressedBuffer == null)
                return null;
            var length = (int)Math.Round((decompressedBuffer.Length / (double)sizeof(float)), MidpointRounding.AwayFromZero);
            var pinnedBufArr = System.Runtime.InteropServices.GCHandle.Alloc(decompressedBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinnedBufPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(decompressedBuffer, 0);
            if (arrFloat == null || arrFloat.Length != length)
                arrFloat = new float[length];
            System.Runtime.InteropServices.Marshal.Copy(pinnedBufPointer, arrFloat, 0, length);
            if (pinnedBufArr.IsAllocated)
                pinnedBufArr.Free();
            return arrFloat;
        }

        ulong[] arrU64;
        /// <summary>
        /// Same pinning and MemCopy scheme as ConvertToU32Arr, with eight bytes per element.
        /// </summary>
        private ulong[] ConvertToU64Arr(byte[] decompressedBuffer)
        {
            if (decompressedBuffer == null)
                return null;
            var pinnedBufArr = System.Runtime.InteropServices.GCHandle.Alloc(decompressedBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinnedBufPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(decompressedBuffer, 0);
            var length = (int)Math.Round((decompressedBuffer.Length / (double)sizeof(ulong)), MidpointRounding.AwayFromZero);
            if (arrU64 == null || arrU64.Length != length)
                arrU64 = new ulong[length];
            var pinnedRetArr = System.Runtime.InteropServices.GCHandle.Alloc(arrU64, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinnedRetPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(arrU64, 0);
            SysUtils.MemCopy(pinnedRetPointer, pinnedBufPointer, decompressedBuffer.Length);
            pinnedBufArr.Free();
            pinnedRetArr.Free();
            return arrU64;
        }
        private long[] ConvertToI64Arr(byte[] decompressedBuffer)
        {
            if (decompressedBuffer == null)
                return null;
            var length = (int)Math.Round((decompressedBuffer.Length / (double)sizeof(long)), MidpointRounding.AwayFromZero);
            var pinnedBufArr = System.Runtime.InteropServices.GCHandle.Alloc(decompressedBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            var pinnedBufPointer = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(decompressedBuffer, 0);
            if (arrI64 == null || arrI64.Length != length)
                arrI64 = new long[length];
            System.Runtime.InteropServices.Marshal.Copy(pinnedBufPointer, arrI64, 0, length);
            if (pinnedBufArr.IsAllocated)
                pinnedBufArr.Free();
            return arrI64;
        }
        #endregion
        #endregion
    }
}
