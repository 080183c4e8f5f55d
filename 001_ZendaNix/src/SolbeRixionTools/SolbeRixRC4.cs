/*
 * Plain RC4 with no discarded keystream and hex text as the outer form. Encrypt converts source
 * and key with Encoding.Default, runs RC4, and returns uppercase hex chars followed by a '\0'.
 * Decrypt takes an even-length hex char array back to bytes, runs the same RC4, and returns the
 * result plus one extra zero byte. Each RC4 call rebuilds the 256-byte box from the key, so calls
 * share no state. The helpers report success as -1 and failure as 0, and the public methods turn
 * failure into null.
 */
using System;
using System.Text;

namespace SolbeRixionTools{
	// ---------------------------------------------------------------
	// RC4加密解密算法，有串、数组加密解密方式
	// ---------------------------------------------------------------
	internal class SolbeRixRC4
	{
		private int m_nBOXLen = 256;

		public SolbeRixRC4()
		{

		}
		// ---------------------------------------------------------------
		/// <summary>
		/// 加密char型字符(char[], char[]), 16進數表示的加密字符
		/// </summary>
		/// <param name="szSource">加密字符</param>
		/// <param name="szPassWord">密鑰字符</param>
		/// <returns>加密結果，出錯返回null</returns>
		// ---------------------------------------------------------------
		public char[] Encrypt(char[] szSource, char[] szPassWord)
		{
			if (szSource == null || szPassWord == null) { return null; }

			var data = new byte[Encoding.Default.GetByteCount(szSource)];
			var data_len = 0;

			var source = Encoding.Default.GetBytes(szSource);
			var pass = Encoding.Default.GetBytes(szPassWord);
			var ret = RC4(source, source.Length, pass, szPassWord.Length, ref data, ref data_len);
			if (ret == 0)
			{
				// 出錯
				return null;
			}
			// The hex array has data_len * 2 + 1 chars, the last being '\0', so 3 encrypted bytes
			// become 7 chars.
			var test = ByteToHex(data, data_len);
			return test;
		}
		// ---------------------------------------------------------------
		/// <summary>
		/// 解密char型字符(char[] source, char[] password)
		/// </summary>
		/// <param name="szSource">解密字符（要求是16进制）</param>
		/// <param name="szPassWord">密钥</param>
		/// <returns>解密结果byte[]（若转成string，要注意去掉最后多余的空字符）</returns>
		// ---------------------------------------------------------------
		public byte[] Decrypt(char[] szSource, char[] szPassWord)
		{
			if (szSource == null) { return null; }
			if (szSource.Length % 2 != 0) { return null; }
			if (szPassWord == null) { return null; }

			// 注意这里获得原始加密的byte[]时要求char[]长度是偶数才行
			var data = HexToByte(szSource);

			// One byte longer than the decrypted data: RC4 writes only the first szSource.Length /
			// 2 bytes. For example, 8 hex chars give a 5-byte result whose last byte stays 0.
			var outdata = new byte[szSource.Length / 2 + 1];
			var outLen = 0;
			var password = Encoding.Default.GetBytes(szPassWord);
			var ret = RC4(data, szSource.Length / 2, password, szPassWord.Length, ref outdata, ref outLen);
			if (ret == 0) { return null; }
			return outdata;
		}

		public char[] DecryptToCharArray(char[] szSource, char[] szPassWord)
		{
			byte[] data = Decrypt(szSource, szPassWord);
			if (data == null) { return null; }
			// The extra zero byte from Decrypt is kept, so the char array ends with a '\0'.
			char[] outData = Encoding.Default.GetChars(data);
			return outData;
		}

		public string DecryptToString(char[] szSource, char[] szPassWord)
		{
			byte[] data = Decrypt(szSource, szPassWord);
			// Length - 1 leaves out the extra zero byte that Decrypt appends.
			string outData = Encoding.Default.GetString(data, 0, data.Length - 1);
			return outData;
		}

		// ---------------------------------------------------------------
		/// <summary>
		/// RC4 編碼／解碼函數
		/// </summary>
		/// <param name="aInData">輸入串</param>
		/// <param name="data_len">輸入串長度</param>
		/// <param name="aKey">密鑰</param>
		/// <param name="key_len">密鑰長度</param>
		/// <param name="aOutData">輸出串（空間要足夠大）</param>
		/// <param name="out_len">輸出串長度</param>
		/// <returns>-1成功，0失敗</returns>
		// ---------------------------------------------------------------
		private int RC4(byte[] aInData, int data_len,
						byte[] aKey, int key_len,
						ref byte[] aOutData, ref int out_len)
		{
			// aOutData must hold at least data_len bytes; both callers size it from the input
			// length.
			if (aInData == null || aKey == null || aOutData == null) { return 0; }

			byte[] box = new byte[m_nBOXLen];

			if (GetKey(aKey, (uint)key_len, ref box) == 0) { return 0; }
			// 實際運算部分

			Int32 x = 0;
			Int32 y = 0;
			for (var i = 0; i < data_len; i++)
			{
				// x walks 1…255, 0 and y accumulates box[x]. After the swap, the keystream byte is
				// box[(box[x] + box[y]) % 256]. Byte values are widened to int, so the sums never
				// overflow before the modulo.
				x = (x + 1) % m_nBOXLen;
				y = (box[x] + y) % m_nBOXLen;
				swap_byte(ref box[x], ref box[y]);
				var xIndex = box[x];
				var yIndex = box[y];
				aOutData[i] = (byte)(aInData[i] ^ box[(xIndex + yIndex) % m_nBOXLen]);
			}
			out_len = data_len;
			return -1;
		}
		// ---------------------------------------------------------------
		/// <summary>
		/// 打亂密鑰（256字節）
		/// </summary>
		/// <param name="pass">密鑰</param>
		/// <param name="pass_len">密鑰長度</param>
		/// <param name="aOut">256字節密鑰</param>
		/// <returns>-1成功，0失敗</returns>
		// ---------------------------------------------------------------
		private int GetKey(byte[] pass, uint pass_len, ref byte[] aOut)
		{
			if (pass == null || aOut == null) { return 0; }

			int i = 0;
			// 256位作為交換區
			for (; i < m_nBOXLen; i++)
			{
				aOut[i] = (byte)i;
			}
			// 將256作為密鑰交換區，先寫上0~255,然後根據密鑰對要交換的字符進行換位置運算
			int j = 0;
			for (i = 0; i < m_nBOXLen; i++)
			{
				// Key bytes cycle through i % pass_len; a pass_len of 0 would throw
				// DivideByZeroException here.
				j = (pass[i % pass_len] + aOut[i] + j) % m_nBOXLen;
				swap_byte(ref aOut[i], ref aOut[j]);
			}
			return -1;
		}
		private static void swap_byte(ref byte a, ref byte b)
		{
			byte c = a;
			a = b;
			b = c;
		}

		/// <summary>
		/// 字节数组转换成16进制字符
		/// </summary>
		public char[] ByteToHex(byte[] vByte, int vLen)
		{
			char[] mHex = new char[vLen * 2 + 1];
			int x;
			for (uint i = 0; i < vLen; i++)
			{
				x = vByte[i] / 16;
				// Adds 48 ('0') for 0–9 and 55 for 10–15, so 10 maps to 'A'. For example, byte
				// 0x3C gives 60 / 16 = 3 → '3' and 60 % 16 = 12 → 'C'.
				mHex[i * 2] = (char)(x + (x > 9 ? 55 : 48));
				x = vByte[i] % 16;
				mHex[i * 2 + 1] = (char)(x + (x > 9 ? 55 : 48));
			}
			mHex[vLen * 2] = (char)0;
			return mHex;
		}
		/// <summary>
		/// 16进制字符转换成字节数组
		/// </summary>
		public byte[] HexToByte(char[] szHex)
		{
			int Len_Of_Hex = szHex.Length;
			byte[] pBuf = new byte[Len_Of_Hex / 2];

			int i, j;

			for (i = 0; i < Len_Of_Hex / 2; i++)
			{
				// Mirrors ByteToHex: for "4F", j = '4' − 48 = 4 and k = 'F' − 55 = 15, so the byte
				// is 4 * 16 + 15 = 79. Any result of 16 or more means an invalid digit, and the
				// method returns null.
				j = szHex[i * 2] - (szHex[i * 2] >= 'A' ? 55 : 48);
				if (j >= 16) { return null; }

				int k = szHex[i * 2 + 1] - (szHex[i * 2 + 1] < 'A' ? 48 : 55);
				if (k >= 16) { return null; }

				pBuf[i] = (byte)(j * 16 + k);
			}

			return pBuf;
		}

	}

}
