/*
 * Implements the RC4 stream cipher with a precomputed state. A constructor runs the key schedule
 * and discards DropCount keystream bytes, 0x0300 when none is given. Each Encrypt or Decrypt call
 * then XORs its input with keystream generated from a copy of that stored state. The stored state
 * never advances, so every call starts at the same keystream position: encrypting and decrypting
 * are the same operation, and calls give the same result in any order. String overloads use ASCII
 * unless an Encoding is passed.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SolbeRixionTools {
	internal class CRC4Encryption
	{
		private uint BaseI;		// CRC4算法所用的全局位置变量
		private uint BaseJ;		// CRC4算法所用的全局位置变量
		private byte[] S = new byte[256];		// CRC4算法所用的缓冲区

		public CRC4Encryption(string Key, uint DropCount)
		{
			Init(Encoding.ASCII.GetBytes(Key), DropCount);
		}

		public CRC4Encryption(string Key)
		{
			Init(Encoding.ASCII.GetBytes(Key), 0x0300);
		}

		public CRC4Encryption(string Key, Encoding Encoding, uint DropCount)
		{
			Init(Encoding.GetBytes(Key), DropCount);
		}

		public CRC4Encryption(string Key, Encoding Encoding)
		{
			Init(Encoding.GetBytes(Key), 0x0300);
		}

		public CRC4Encryption(byte[] Key, uint DropCount)
		{
			Init(Key, DropCount);
		}

		public CRC4Encryption(byte[] Key)
		{
			Init(Key, 0x0300);
		}

		// 交换数组内指定位置的两个值
		private static void swap(byte[] S, uint x, uint y)
		{
			byte temp = S[x];
			S[x] = S[y];
			S[y] = temp;
		}

		// CRC4算法的核心函数
		private static byte rc4_output(byte[] S, ref uint i, ref uint j)
		{
			// i steps 1, 2, …, 255, 0 and j accumulates S[i]; & 0xFF keeps both in 0–255, the same
			// as modulo 256.
			i = (i + 1) & 0xFF;
			j = (j + S[i]) & 0xFF;
			swap(S, i, j);
			return S[(S[i] + S[j]) & 0xFF];
		}

		// CRC4算法初始化
		private void Init(byte[] Key, uint DropCount)
		{
			for (BaseI = 0; BaseI < 0x100; BaseI++)
			{
				S[BaseI] = (byte)BaseI;
			}

			for (BaseI = 0, BaseJ = 0; BaseI < 0x100; BaseI++)
			{
				// Key bytes repeat cyclically across the 256 steps, so a 5-byte key is used as
				// key[0..4] over and over. An empty key throws DivideByZeroException at the
				// modulo.
				BaseJ = (BaseJ + Key[BaseI % Key.Length] + S[BaseI]) & 0xFF;
				swap(S, BaseI, BaseJ);
			}


			BaseI = 0;
			BaseJ = 0;
			for (uint K = 0; K < DropCount; K++)
			{
				rc4_output(S, ref BaseI, ref BaseJ);
			}
		}

		// 实际信息加解密的子函数
		private byte[] Crypt(byte[] Input)
		{
			byte[] TmpS = new byte[S.Length];
			S.CopyTo(TmpS, 0);
			uint TmpI = BaseI, TmpJ = BaseJ;
			byte[] Output = new byte[Input.Length];
			int Idx = 0;
			foreach (byte V in Input)
			{
				Output[Idx++] = (byte)(V ^ rc4_output(TmpS, ref TmpI, ref TmpJ));
			}

			return Output;
		}

		// 加密函数
		// 返回的数组中是二进制数据
		public byte[] Encrypt(string Input)
		{
			return Encrypt(Input, Encoding.ASCII);
		}

		public byte[] Encrypt(string Input, Encoding Encoding)
		{
			return Crypt(Encoding.GetBytes(Input));
		}

		public byte[] Encrypt(byte[] Input)
		{
			return Crypt(Input);
		}

		// 解密函数
		public string DecryptString(byte[] Input)
		{
			return DecryptString(Input, Encoding.ASCII);
		}

		public string DecryptString(byte[] Input, Encoding Encoding)
		{
			return Encoding.GetString(Crypt(Input));
		}
		public byte[] Decrypt(byte[] Input)
		{
			return Crypt(Input);
		}

	}
}
