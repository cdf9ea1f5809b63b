/*
 * Computes SHA-512/256 as a HashAlgorithm, used by ComputeHash for that algorithm. HashCore
 * gathers input into a 128-byte buffer and passes each full block to ProcessBlock, which updates
 * eight 64-bit state words. HashFinal pads the data, appends the 128-bit bit length, processes the
 * last block or blocks and outputs the first four state words big-endian as 32 bytes. Round
 * constants are computed once per type from cube roots, and Initialize resets an instance for
 * reuse.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;

namespace IonConfigTool.Authentication
{
	// SHA-512/256: the SHA-512 compression function with its own initial hash values,
	// with the output truncated to 256 bits.
	// The 80 round constants are derived from cube roots below.
	internal sealed class Sha512_256 : HashAlgorithm
	{
		/// <summary>
		/// Copied into m_State by Initialize at construction and on each reset.
		/// </summary>
		private static readonly ulong[] s_InitialState = new ulong[]
		{
			0x22312194fc2bf72c,
			0x9f555fa3c84c64c2,
			0x2393b86b6f53b151,
			0x963877195940eabd,
			0x96283ee2a88effe3,
			0xbe5e1e2553863992,
			0x2b0199fc2c85b8aa,
			0x0eb72ddc81c52ca2
		};

		/// <summary>
		/// Filled once when the type initializes, before any instance hashes.
		/// </summary>
		private static readonly ulong[] s_K = ComputeRoundConstants();

		private readonly ulong[] m_State = new ulong[8];
		/// <summary>
		/// Holds the bytes of a partial 128-byte block between HashCore calls.
		/// </summary>
		private readonly byte[] m_Buffer = new byte[128];
		private int m_BufferLength;
		/// <summary>
		/// Counts input bytes; HashFinal turns this into the bit length.
		/// </summary>
		private ulong m_TotalBytes;


		public Sha512_256()
		{
			// Setting HashSizeValue makes HashSize report 256 bits.
			HashSizeValue = 256;
			Initialize();
		}


		public override void Initialize()
		{
			Array.Copy(s_InitialState, m_State, 8);
			m_BufferLength = 0;
			m_TotalBytes = 0;
		}


		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			m_TotalBytes += (ulong)cbSize;
			while(cbSize > 0)
			{
				// Copies only enough to fill the buffer, so a large input is processed block by
				// block.
				int toCopy = Math.Min(128 - m_BufferLength, cbSize);
				Buffer.BlockCopy(array, ibStart, m_Buffer, m_BufferLength, toCopy);
				m_BufferLength += toCopy;
				ibStart += toCopy;
				cbSize -= toCopy;

				if(m_BufferLength == 128)
				{
					ProcessBlock(m_Buffer);
					m_BufferLength = 0;
				}
			}
		}


		protected override byte[] HashFinal()
		{
			// 128-bit big-endian bit length
			ulong lowBits = m_TotalBytes << 3;
			// Together with lowBits this is the byte count times 8 as 128 bits; the top three bits
			// shifted out of lowBits land here.
			ulong highBits = m_TotalBytes >> 61;

			// The 0x80 marker byte always fits, because a full buffer was already processed in
			// HashCore.
			m_Buffer[m_BufferLength++] = 0x80;
			// The length needs bytes 112 to 127, so with more than 112 bytes used an extra
			// zero-padded block is processed first. A 3-byte input needs only one block: the
			// marker at 3, zeros, then length 24 at 120.
			if(m_BufferLength > 112)
			{
				Array.Clear(m_Buffer, m_BufferLength, 128 - m_BufferLength);
				ProcessBlock(m_Buffer);
				m_BufferLength = 0;
			}

			Array.Clear(m_Buffer, m_BufferLength, 128 - m_BufferLength);

			WriteBigEndian(highBits, m_Buffer, 112);
			WriteBigEndian(lowBits, m_Buffer, 120);
			ProcessBlock(m_Buffer);

			var result = new byte[32];
			// Only the first four state words (32 bytes) form the result.
			for(int i = 0; i < 4; i++)
				WriteBigEndian(m_State[i], result, i * 8);

			return result;
		}


		private static void WriteBigEndian(ulong value, byte[] destination, int offset)
		{
			for(int i = 0; i < 8; i++)
				destination[offset + i] = (byte)(value >> (56 - 8 * i));
		}


		/// <summary>
		/// The shift counts used here are between 1 and 63.
		/// </summary>
		private static ulong RotateRight(ulong x, int n)
		{
			return (x >> n) | (x << (64 - n));
		}


		private void ProcessBlock(byte[] block)
		{
			// Words are read big-endian, eight bytes each, then expanded to 80 words. All ulong
			// additions rely on wrapping modulo 2^64 in the default unchecked context.
			var schedule = new ulong[80];
			for(int i = 0; i < 16; i++)
			{
				ulong word = 0;
				for(int j = 0; j < 8; j++)
					word = (word << 8) | block[i * 8 + j];
				schedule[i] = word;
			}

			for(int i = 16; i < 80; i++)
			{
				ulong sigma0 = RotateRight(schedule[i - 15], 1) ^ RotateRight(schedule[i - 15], 8) ^ (schedule[i - 15] >> 7);
				ulong sigma1 = RotateRight(schedule[i - 2], 19) ^ RotateRight(schedule[i - 2], 61) ^ (schedule[i - 2] >> 6);
				schedule[i] = schedule[i - 16] + sigma0 + schedule[i - 7] + sigma1;
			}

			ulong a = m_State[0];
			ulong b = m_State[1];
			ulong c = m_State[2];
			ulong d = m_State[3];
			ulong e = m_State[4];
			ulong f = m_State[5];
			ulong g = m_State[6];
			ulong h = m_State[7];

			for(int i = 0; i < 80; i++)
			{
				ulong S1 = RotateRight(e, 14) ^ RotateRight(e, 18) ^ RotateRight(e, 41);
				ulong ch = (e & f) ^ (~e & g);
				ulong temp1 = h + S1 + ch + s_K[i] + schedule[i];

				ulong S0 = RotateRight(a, 28) ^ RotateRight(a, 34) ^ RotateRight(a, 39);
				ulong maj = (a & b) ^ (a & c) ^ (b & c);
				ulong temp2 = S0 + maj;

				h = g;
				g = f;
				f = e;
				e = d + temp1;
				d = c;
				c = b;
				b = a;
				a = temp1 + temp2;
			}

			// The working values are added back into the state, so each block builds on the state
			// left by the previous one.
			m_State[0] += a;
			m_State[1] += b;
			m_State[2] += c;
			m_State[3] += d;
			m_State[4] += e;
			m_State[5] += f;
			m_State[6] += g;
			m_State[7] += h;
		}

		// The first 64 bits of the fractional parts of the cube roots of the first 80 primes (truncated, not rounded).
		// Calls IntegerCubeRoot below to solve the equation x^3 = n * 2^192.
		private static ulong[] ComputeRoundConstants()
		{
			var constants = new ulong[80];

			// find the first 80 primes by trial division
			int found = 0, candidate = 2;
			// Trial division is enough for the few hundred numbers scanned to find 80 primes.
			while(found < 80)
			{
				bool isPrime = true;
				for(int d = 2; d * d <= candidate; d++)
				{
					if(candidate % d == 0)
					{
						isPrime = false;
						break;
					}
				}
				if(isPrime)
				{
					// cbrt(p) * 2^64 = IntegerCubeRoot(p << 192); keep the low 64 bits for the constant
					BigInteger root = IntegerCubeRoot(new BigInteger(candidate) << 192);
					// Masking to 64 bits drops the integer part. For 2, cbrt(2) ≈ 1.26 so the root
					// is about 1.26·2^64, and the mask leaves the 0.26·2^64 fraction.
					constants[found++] = (ulong)(root & ulong.MaxValue);
				}
				candidate++;
			}

			return constants;
		}


		// Integer cube root via binary search; the root lies below 2^70
		private static BigInteger IntegerCubeRoot(BigInteger n)
		{
			BigInteger lo = BigInteger.Zero;
			BigInteger hi = BigInteger.One << 70;
			while(lo < hi)
			{
				// Rounding mid up ensures progress when hi is lo + 1, so the loop ends on the
				// largest value whose cube is at most n.
				BigInteger mid = (lo + hi + 1) >> 1;
				if(mid * mid * mid <= n)
					lo = mid;
				else
					hi = mid - 1;
			}
			return lo;
		}
	}
}
