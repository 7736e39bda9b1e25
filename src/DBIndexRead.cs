/*
 * Loads a whole index file into memory and turns a 1-based entry number into a byte offset and
 * size within the data it indexes. The constructor reads the header once into the size fields.
 * Every lookup then goes through IndexOffset(int, out int) to find the entry's 32-entry block and
 * its position in that block. It reads the block's 32-bit base and adds the packed sizes of the
 * earlier entries, using the 8-, 12- or 16-bit summing routine.
 */
namespace ValteTia {
    internal partial class DBIndexRead : BaseClass {
        public int IndexSize;
        private int IndexEntrySizePrimary;
        private int IndexEntrySizeSecondary;
        private int IndexBlockSize;
        private int IndexTokenBlockSize;
        public byte[] DBIndex;
        private TIndexTokenType FIndexTokenType;
        private const int BitsPerByte = 8;
        private const int IndexEntriesPerBlock = 32;
        private const int IndexBit32Size = 4;
        /// <summary>
        /// Every field is a byte or a byte array, so the record has no padding and lies exactly
        /// over the first bytes of the file. The 4-byte arrays are turned into ints by
        /// Common.ToInt32.
        /// </summary>
        private unsafe struct TIndexHeaderRecord {
            public byte IndexTokenType;
            public byte IndexEntrySizePrimary;
            public byte IndexEntrySizeSecondary;
            // Must know structure size for Record version 
            public fixed byte IndexSizeVersion7[2];
            public fixed byte IndexBlockSize[4];
            public fixed byte IndexSize[4];
        } // TIndexHeaderRecord
        public enum TIndexTokenType : byte {
            txNormal = 0,       // file size  < 65K
            txLarge = 1,        // file size  < 1MB
            txHuge = 2          // file size > 1MB
        }

        private string DatabasePath;

        public DBIndexRead(string FilePath) {
            DatabasePath = FilePath;
            DBIndex = IO.ReadFileIntoMemory(FilePath, 0);
            ProcessIndexHeader(DBIndex);
        }

        protected override void Dispose(bool Disposing) {
            if (!Disposed) {
                DBIndex = null; DatabasePath=null;
            }
            Disposed = true;
        }

        public new static void FreeAndNull(ref DBIndexRead Object) {
            if (Object != null) Object.Dispose(); Object = null;
        }

        public TIndexTokenType IndexTokenType { get { return FIndexTokenType; } }

        unsafe private void ProcessIndexHeader(byte[] Index) {
            fixed (byte* p = Index) {
                TIndexHeaderRecord* Header = (TIndexHeaderRecord*)p;
                FIndexTokenType = (TIndexTokenType)Header->IndexTokenType;
                IndexEntrySizePrimary = Header->IndexEntrySizePrimary;
                IndexEntrySizeSecondary = Header->IndexEntrySizeSecondary;
                IndexBlockSize = Common.ToInt32(Header->IndexBlockSize);
                IndexSize = Common.ToInt32(Header->IndexSize);
            }
        }

        /// <summary>
        /// A block holds one stream after another, each a 32-bit base offset followed by 32 sizes
        /// of EntrySize bits; the secondary stream starts after the primary one. The entry's
        /// offset is the base plus the sizes before it.
        /// </summary>
        unsafe private int IndexOffset(int Index, int EntrySize, int EntryOffset, out int Size) {
            int Entry;
            int Offset = IndexOffset(Index, out Entry);
            // Skips the primary stream to reach the secondary one: its 4-byte base plus 32 entries
            // of EntryOffset bits each. A 12-bit primary stream moves the pointer 4 + 12*32/8 = 52
            // bytes.
            if (EntryOffset != 0) Offset += IndexBit32Size + EntryOffset * IndexEntriesPerBlock / BitsPerByte;
            fixed (byte* p = &DBIndex[Offset]) {
                int Base = Common.ToInt32(p);
                switch (EntrySize) {
                    case 8: return Base + SumIndex08(Entry, p + IndexBit32Size, out Size);
                    case 12: return Base + SumIndex12(Entry, p + IndexBit32Size, out Size);
                    // Any width other than 8 and 12, not just 16, is read as 16-bit sizes.
                    default: return Base + SumIndex16(Entry, p + IndexBit32Size, out Size);
                }
            }
        }

        // Offset & Size will point to next entry, if Index is zero 
        public int IndexOffset(int Index, out int IndexOffsetValue) {
            // Block 0 holds the header, so numbers map from block 1 on. Index 1 gives block 1,
            // entry 0. Index 32 gives block 1, entry 31. Index 33 gives (32/32+1) = block 2, entry
            // 0.
            int Offset = ((--Index) / IndexEntriesPerBlock + 1) * IndexBlockSize;
            IndexOffsetValue = Index % IndexEntriesPerBlock;
            return Offset;
        }

        public int IndexOffsetPrimary(int Index, out int Size) {
            return IndexOffset(Index, IndexEntrySizePrimary, 0, out Size);
        }

        public int IndexOffsetSecondary(int Index, out int Size) {
            if (IndexEntrySizeSecondary == 0) Debug.SignalError("DBIndexRead: No Secondary Index:", DatabasePath);
            return IndexOffset(Index, IndexEntrySizeSecondary, IndexEntrySizePrimary, out Size);
        }

        unsafe private int SumIndex08(int n, byte* p, out int Size) {
            int Result = 0; int Offset = 0;
            // Runs n+1 times and adds each size only after the next one is read. The result is
            // therefore the sum of entries 0..n-1, and Size is entry n: sizes 5,7,9 with n = 2
            // give 12 and Size 9.
            while (n-- >= 0) {
                Result += Offset; Offset = *p++;
            }
            Size = Offset; return Result;
        }

        unsafe private int SumIndex12(int n, byte* p, out int Size) {
            int Result = 0; int Offset = 0;
            while (n-- >= 0) {
                // Two 12-bit sizes share three bytes: bytes 0x10,0x32,0x04 give 0x10+(0x2<<8) =
                // 528, then 3+(0x04<<4) = 67. The mid-loop break stops after the first size of a
                // pair when n runs out.
                Result += Offset; Offset = ((*p) + ((*(p + 1) & 0x0F) << 8));
                if (n-- < 0) break;
                Result += Offset; Offset = (((*(p + 1) & 0xF0) >> 4) + (*(p + 2) << 4));
                p += 3;
            }
            Size = Offset; return Result;
        }

        unsafe private int SumIndex16(int n, byte* p, out int Size) {
            int Result = 0; int Offset = 0;
            while (n-- >= 0) {
                // Each size is two bytes, low byte first.
                Result += Offset; Offset = (*(p) + (*(p + 1) << 8));
                p += 2;
            }
            Size = Offset; return Result;
        }
    } // DBIndexRead
}
