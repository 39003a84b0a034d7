/*
 * Reads and writes level packs: compact little-endian binary files of sliding-block puzzle levels.
 * A pack starts with a 16-bit level count and one 32-bit offset per level, followed by the levels
 * themselves. Each level stores its size, its blocks and its solution moves, with two 4-bit values
 * packed into each byte. Get loads one level from a Unity text asset by following the offset
 * table. NewLevel turns an editor Level into a LevelInfo, and Set writes an array of LevelInfo
 * into a new pack file laid out for Get to read.
 */
using System;
using System.IO;
using UnityEngine;
using LevelLoader;

namespace LevelLoader
{
    public sealed class PackInfo
    {
        public enum BlocInfoColor : int
        {
            ColorUndefined = 0,     // Undef
            ColorYellow = 1,        // Yellow
            ColorOrange = 2,        // Orange
            ColorRed = 3,           // Red
            ColorPurple = 4,        // Purple
            ColorSkyBlue = 5,       // SkyBlue
            ColorDarkBlue = 6,      // DarkBlue
        };

        public enum BlocInfoType : int
        {
            FreeBloc = 0,           // Free
            LockedVBloc = 1,        // Vertical
            LockedHBloc = 2,        // Horizontal
            LockedVHBloc = 3,       // VerticalHorizontal
        };

        // Byte array read/write

        private sealed class ByteArrayReader
        {
            private byte[] _d = null;
            private int _p = 0;
            public ByteArrayReader(byte[] b) { _d = b; }
            public void Skip(int p) { _p += p; }
            public byte ReadInt8() { byte v = _d[_p]; _p++; return v; }
            /// <summary>
            /// Bytes are little-endian, so the low byte comes first; the result is cast to short,
            /// so values above 32767 come back negative.
            /// </summary>
            public short ReadInt16() { int v = _d[_p] | _d[_p + 1] << 8; _p += 2; return (short)v; }
            public int ReadInt32() { int v = _d[_p] | _d[_p + 1] << 8 | _d[_p + 2] << 16 | _d[_p + 3] << 24; _p += 4; return v; }
        }

        private sealed class ByteArrayWriter
        {
            private byte[] _d = null;
            private int _c = 0;
            private int _p = 0;
            public ByteArrayWriter() { _p = 0; _c = 1024; _d = new byte[_c]; }
            /// <summary>
            /// When the buffer is full it grows by 1024 bytes and the written bytes are copied
            /// over, so any number of writes fits.
            /// </summary>
            public void WriteInt8(byte v) { if (_p >= _c) { _c += 1024; byte[] d = new byte[_c]; Array.Copy(_d, d, _p); _d = d; } _d[_p] = v; _p++; }
            public void WriteInt16(short v) { WriteInt8((byte)(v & 0xFF)); WriteInt8((byte)((v >> 8) & 0xFF)); }
            public void WriteInt32(int v) { WriteInt8((byte)(v & 0xFF)); WriteInt8((byte)((v >> 8) & 0xFF)); WriteInt8((byte)((v >> 16) & 0xFF)); WriteInt8((byte)((v >> 24) & 0xFF)); }
            /// <summary>
            /// Returns only the bytes written so far, not the spare capacity.
            /// </summary>
            public byte[] ToByteArray() { byte[] r = new byte[_p]; Array.Copy(_d, r, _p); return r; }
        }

        // Read packs

        public sealed class LevelInfo
        {
            public int i;
            public int w;
            public int h;
            public BlocInfo[] b;
            public MoveInfo[] m;
        }

        public sealed class MoveInfo
        {
            public int ax;
            public int ay;
            public int bx;
            public int by;
        }

        public sealed class BlocInfo
        {
            public int x;
            public int y;
            public int w;
            public int h;
            public BlocInfoColor c;
            public BlocInfoType t;
        }

        /// <summary>
        /// Maps 128..255 to -128..-1; values below 128 pass through unchanged.
        /// </summary>
        private static int ToSByte(int v) { return (v > 127) ? (v - 256) : (v); }

		public static LevelInfo Get(int pIndex, string pAssetName)
		{
			// read all data
			TextAsset ta = (TextAsset)Resources.Load(pAssetName, typeof(TextAsset));
			if (ta == null) 					return null;
			byte[] bytes = ta.bytes;
			if (bytes == null)					return null;
			// init reader
			ByteArrayReader br = new ByteArrayReader(bytes);
			LevelInfo li = new LevelInfo();
			// reading level count
            int levelCount = br.ReadInt16();
            // An index outside the stored count gives null rather than reading past the table.
            if ((pIndex < 0) || (pIndex >= levelCount))					return null;
			// goto level
			br.Skip(pIndex * 4);
			// level offset
			br.Skip( br.ReadInt32() );
			// level meta
			int fh = br.ReadInt8();
			// Width is in the low nibble and height in the high nibble, so each is 0..15.
			li.w = (fh & 0x0F);
			li.h = (fh & 0xF0) >> 4;
			// level blocs
			int nB = br.ReadInt8();
			li.b = new BlocInfo[nB];
			for (int i = 0; i < nB; i++)
			{
				BlocInfo bi = new BlocInfo();
				
                int xy = br.ReadInt8();
                int wh = br.ReadInt8();
                // Low nibble of this byte is the color, high nibble the lock type.
                int ct = br.ReadInt8();
				
				bi.x = (xy & 0x0F);
				bi.y = (xy & 0xF0) >> 4;
				bi.w = (wh & 0x0F);
				bi.h = (wh & 0xF0) >> 4;
				bi.c = (BlocInfoColor)((ct & 0x0F));
				bi.t = (BlocInfoType)((ct & 0xF0) >> 4);
				li.b[i] = bi;
			}
			// level moves
			int nM = br.ReadInt8();
			li.m = new MoveInfo[nM];
			for (int i = 0; i < nM; i++)
			{
				MoveInfo mi = new MoveInfo();
				
                int f = br.ReadInt8();
                int t = br.ReadInt8();
				
				// Each move stores the from cell in one byte and the to cell in the next, x in the
				// low nibble and y in the high one.
				mi.ax = ToSByte((f & 0x0F));
				mi.ay = ToSByte((f & 0xF0) >> 4);
				mi.bx = ToSByte((t & 0x0F));
				mi.by = ToSByte((t & 0xF0) >> 4);
				li.m[i] = mi;
			}
			// return lvl
			li.i = pIndex;
			return li;
		}

        // Build packs

        public static LevelInfo NewLevel(Level l)
        {
            LevelInfo li = new LevelInfo();

            // Level width and height are not set here, so they stay 0 unless the caller assigns
            // them.
            li.b = new BlocInfo[l.ToGenerate.Count];
            for (int i = 0; i < l.ToGenerate.Count; i++)
            {
                li.b[i] = new BlocInfo();
                li.b[i].x = l.ToGenerate[i].x;
                li.b[i].y = l.ToGenerate[i].y;
                li.b[i].w = l.ToGenerate[i].w;
                li.b[i].h = l.ToGenerate[i].h;
                li.b[i].c = (BlocInfoColor)l.ToGenerate[i].color;
                li.b[i].t = BlocInfoType.FreeBloc;
                // Later checks overwrite earlier ones, so locked wins over onlyVertical, which
                // wins over onlyHorizontal. onlyHorizontal maps to LockedVBloc and onlyVertical to
                // LockedHBloc.
                if (l.ToGenerate[i].onlyHorizontal)
                    li.b[i].t = BlocInfoType.LockedVBloc;
                if (l.ToGenerate[i].onlyVertical)
                    li.b[i].t = BlocInfoType.LockedHBloc;
                if (l.ToGenerate[i].locked)
                    li.b[i].t = BlocInfoType.LockedVHBloc;
            }

            li.m = new MoveInfo[l.solution.Count];
            for (int i = 0; i < l.solution.Count; i++)
            {
                li.m[i] = new MoveInfo();
                li.m[i].ax = l.solution[i].from.x;
                li.m[i].ay = l.solution[i].from.y;
                li.m[i].bx = l.solution[i].to.x;
                li.m[i].by = l.solution[i].to.y;
            }
                

            return li;
        }

        private static int ToUByte(int v) { return (v < 0) ? (256 + v) : (v); }

        public static void Set(LevelInfo[] pLevels, string pFileName)
		{
            // pack null
            if (pLevels == null)						
                return;
            // level offsets
            int[] levelOffsets = new int[pLevels.Length];
            // Level data starts right after the offset table, so the first level sits count*4
            // bytes past the count field.
            int currentOffset = (pLevels.Length * 4);
            for (int i = 0; i < pLevels.Length; i++)
            {
                // Each stored value is the distance from the end of its own table entry, matching
                // what Get skips. Example: with two levels, level 0 gets 8 - 4 = 4. If it has one
                // block and one move, it takes 3*1 + 2*1 + 3 = 8 bytes, so level 1 gets 16 - 8 =
                // 8.
                levelOffsets[i] = (currentOffset - (i * 4 + 4));
                LevelInfo li = pLevels[i];
                // Three bytes per block, two per move, plus one each for size, block count and
                // move count. Any change to the bytes written below must be matched here.
                currentOffset += (li.b.Length * 3) + (li.m.Length * 2) + 3;
            }
            // init writer
            ByteArrayWriter bw = new ByteArrayWriter();
            // levels count
            bw.WriteInt16((short)pLevels.Length);
            // levels offsets
            for (int i = 0; i < levelOffsets.Length; i++)
            {
                bw.WriteInt32(levelOffsets[i]);
            }
            // levels
            for (int i = 0; i < pLevels.Length; i++)
            {
                LevelInfo li = pLevels[i];
                // level meta
                bw.WriteInt8((byte)(li.w | (li.h << 4)));
                // level blocs
                bw.WriteInt8((byte)li.b.Length);
                for (int j = 0; j < li.b.Length; j++)
                {
                    BlocInfo bi = li.b[j];
                    bw.WriteInt8((byte)(bi.x | (bi.y << 4)));
                    bw.WriteInt8((byte)(bi.w | (bi.h << 4)));
                    // Color goes in the low nibble and type in the high nibble, the reverse of how
                    // Get splits this byte.
                    bw.WriteInt8((byte)((uint)bi.c | ((uint)bi.t << 4)));
                }
                // level moves
                bw.WriteInt8((byte)li.m.Length);
                for (int j = 0; j < li.m.Length; j++)
                {
                    MoveInfo mi = li.m[j];
                    // Coordinates are packed as nibbles, with from in this byte and to in the
                    // next, matching the order Get reads.
                    bw.WriteInt8((byte)(ToUByte(mi.ax) | (ToUByte(mi.ay) << 4)));
                    bw.WriteInt8((byte)(ToUByte(mi.bx) | (ToUByte(mi.by) << 4)));
                }
            }
            // write file
            FileInfo fi = new FileInfo(pFileName);
            // The whole pack is built in memory first and then written in one call, replacing any
            // older file whole.
            using (FileStream f = fi.Create())
            {
                byte[] d = bw.ToByteArray();
                f.Write(d, 0, d.Length);
            }
        }
    }
}
