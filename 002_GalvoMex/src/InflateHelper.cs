/*
 * Decodes a DEFLATE compressed stream and writes the result to another stream; CopyStream pulls
 * decoded bytes in 4096-byte chunks through Inflater.Read until it returns 0. Read alternates
 * between ReadBlockHeader, which parses a block header and selects stored, fixed or dynamic
 * Huffman tables, and ReadBlockData, which fills the caller's buffer. Every decoded byte is also
 * appended to an OutputWindow so later length/distance matches can copy from the history. A match
 * that does not fit in the caller's buffer is kept in copy_remaining and copy_distance and
 * finished on the next call.
 */
using System;
using System.IO;

internal sealed partial class InflateHelper
{
	public static void CopyStream(Stream input, Stream output)
	{
		byte[] buffer = new byte[4096];
		Inflater inflater = new Inflater(input);
		int read;
		while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
		{
			output.Write(buffer, 0, read);
		}
	}

	public sealed partial class Inflater
	{
		BitReader bits;
		HuffmanTables tables;
		bool last_block;
		int stored_remaining;
		long block_start_offset;
		long block_end_offset;
		bool stream_end_reached;
		int copy_remaining;
		bool block_done;
		OutputWindow window = new OutputWindow(32769);
		/// <summary>
		/// A value of -1 means no block is active, so Read must parse a header before decoding more
		/// data.
		/// </summary>
		int block_type = -1;
		int copy_distance = -1;

		public Inflater(Stream stream)
		{
			this.bits = new BitReader(stream);
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException();
			if (count == 0 || this.stream_end_reached)
				return 0;

			int bytes_read = 0;
			while (bytes_read < count)
			{
				// ReadBlockHeader returns false only once the final block has already been read,
				// so the end flag is set after that block's data is used up.
				while (this.block_type < 0 && !this.stream_end_reached)
				{
					this.stream_end_reached = !this.ReadBlockHeader();
				}
				if (this.stream_end_reached)
					break;

				// A result of 0 means the current block has nothing left: a stored block with
				// stored_remaining at 0, or a Huffman block whose end-of-block symbol was already
				// read.
				int transfer = this.ReadBlockData(buffer, offset + bytes_read, count - bytes_read);
				if (transfer > 0)
				{
					bytes_read += transfer;
				}
				else
				{
					// block exhausted, a new header follows
					this.block_type = -1;
				}
			}
			return bytes_read;
		}

		bool ReadBlockHeader()
		{
			if (this.last_block)
			{
				// we're not expecting another block header
				return false;
			}

			this.block_start_offset = this.bits.Position;

			// read meta data
			this.last_block = this.bits.ReadBits(1) > 0;
			this.block_type = this.bits.ReadBits(2);

			GridPosition[] lit_lengths;
			GridPosition[] dist_lengths;
			switch (this.block_type)
			{
				case 0:
					{
						// stored data
						this.bits.AlignToByte();
						// For example, a length of 5 must be followed by 0xFFFA.
						int len = this.bits.ReadBits(16);
						int ones_comp_len = this.bits.ReadBits(16);
						// The second 16-bit field must be the one's complement of the length.
						if (ones_comp_len != (~len & 0xFFFF))
						{
							throw new InvalidOperationException();
						}
						this.stored_remaining = len;
						this.tables = null;
						// Setting block_done keeps the Huffman branch from running; the stored
						// branch is driven only by stored_remaining.
						this.block_done = true;
					}
					break;
				case 1:
					// fixed codes
					lit_lengths = DeflateTables.FixedLiteralCodes;
					dist_lengths = DeflateTables.FixedDistanceCodes;
					this.stored_remaining = 0;
					this.tables = DeflateTables.FixedTables;
					this.block_done = false;
					break;
				case 2:
					// dynamic codes
					this.ReadDynamicCodes(this.bits, out lit_lengths, out dist_lengths);
					this.stored_remaining = 0;
					this.tables = DeflateTables.BuildTables(lit_lengths, dist_lengths);
					this.block_done = false;
					break;
				default:
					throw new InvalidOperationException();
			}

			this.block_end_offset = this.bits.Position;
			return true;
		}

		int ReadBlockData(byte[] buffer, int offset, int count)
		{
			int start = offset;
			if (this.block_type == 0)
			{
				// stored data block
				if (this.stored_remaining > 0)
				{
					// With count 10 and 4 stored bytes left, 4 bytes are copied and the next call
					// returns 0, ending the block.
					int transfer = Math.Min(count, this.stored_remaining);
					this.bits.ReadBytes(buffer, offset, transfer);
					// Stored bytes go into the window too, because later blocks may refer back to
					// them.
					this.window.Write(buffer, offset, transfer);
					this.stored_remaining -= transfer;
					count -= transfer;
					offset += transfer;
				}
			}
			else if (!this.block_done)
			{
				// huffman data block
				if (this.copy_remaining > 0)
				{
					// A match left over from the previous call is finished before any new symbol
					// is decoded.
					this.CopyMatch(buffer, ref offset, ref count);
				}
				while (count > 0)
				{
					int symbol = DecodeSymbol(this.bits, this.tables.LiteralTree);
					this.block_done = symbol == 256;
					if (this.block_done)
					{
						// end of block
						break;
					}
					if (symbol < 256)
					{
						buffer[offset++] = (byte)symbol;
						this.window.WriteByte((byte)symbol);
						count--;
					}
					else if (symbol <= 285)
					{
						// read the length and offset code
						int length = ReadLength(this.bits, symbol);
						int distance = ReadDistance(this.bits, this.tables.DistanceTree);
						// A distance reaching back before the first decoded byte is rejected.
						if (distance > this.window.BytesWritten)
						{
							throw new InvalidOperationException();
						}
						this.copy_distance = distance;
						this.copy_remaining = length;
						this.CopyMatch(buffer, ref offset, ref count);
					}
					else
					{
						throw new InvalidOperationException();
					}
				}
			}

			this.block_end_offset = this.bits.Position;
			return offset - start;
		}

		void CopyMatch(byte[] buffer, ref int offset, ref int count)
		{
			// The chunk is at most copy_distance bytes because a match may overlap its own output:
			// distance 1, length 5 repeats one byte five times, and distance 3, length 7 copies 3,
			// 3, then 1 byte.
			int length = Math.Min(this.copy_remaining, count);
			byte[] chunk = this.window.GetLastBytes(this.copy_distance, Math.Min(length, this.copy_distance));
			// count and copy_remaining are reduced up front, so any part of the match beyond count
			// stays pending for the next Read.
			count -= length;
			this.copy_remaining -= length;
			while (length > chunk.Length)
			{
				Array.Copy(chunk, 0, buffer, offset, chunk.Length);
				offset += chunk.Length;
				length -= chunk.Length;
				this.window.Write(chunk, 0, chunk.Length);
			}
			Array.Copy(chunk, 0, buffer, offset, length);
			offset += length;
			this.window.Write(chunk, 0, length);
		}

		/// <summary>
		/// Returns true only if count bytes were discarded, and false if the stream ended first.
		/// </summary>
		public bool Skip(int count)
		{
			byte[] buffer = new byte[1024];
			int read;
			while (count > 0 && (read = this.Read(buffer, 0, Math.Min(1024, count))) > 0)
			{
				count -= read;
			}
			return count <= 0;
		}

		/// <summary>
		/// Reads and discards everything up to the end of the stream.
		/// </summary>
		public void Drain()
		{
			byte[] buffer = new byte[1024];
			while (this.Read(buffer, 0, 1024) > 0)
			{
			}
		}

		static int DecodeSymbol(BitReader bits, HuffmanNode node)
		{
			// Huffman codes are read MSB to LSB, one bit per tree level
			while (node != null && !node.IsLeaf)
			{
				node = bits.ReadBits(1) > 0 ? node.One : node.Zero;
			}
			// if we fell off the tree then it is incomplete
			if (node == null)
			{
				throw new InvalidOperationException();
			}
			return node.Symbol;
		}

		static int ReadLength(BitReader bits, int symbol)
		{
			int length;
			int extra_bits;
			// The symbol gives a base length and a count of extra bits, and the value of those
			// bits is added to the base.
			DeflateTables.GetLengthBase(symbol, out length, out extra_bits);
			if (extra_bits > 0)
			{
				return length + bits.ReadBits(extra_bits);
			}
			return length;
		}

		static int ReadDistance(BitReader bits, HuffmanNode tree)
		{
			int symbol = DecodeSymbol(bits, tree);
			int distance;
			int extra_bits;
			DeflateTables.GetDistanceBase(symbol, out distance, out extra_bits);
			return distance + (extra_bits > 0 ? bits.ReadBits(extra_bits) : 0);
		}
	}
}
