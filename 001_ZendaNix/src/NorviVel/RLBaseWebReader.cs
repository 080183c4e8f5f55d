using UnityEngine;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace NorviVel
{
	/// <summary>
	/// This class is the base class of .rl file web reader.
	/// It provides several basic functions of reading two or more bytes.
	/// You can use the functions to get nessary informations for your usage.
	/// </summary>
	internal class RLBaseWebReader
	{
		/// <summary>
		/// Values read back from the file header by CheckFile. The version fields without
		/// "ReadBack" are the highest versions this reader accepts.
		/// </summary>
		protected string m_sReadBackHeader;
		protected uint m_uReadBackBVersion;
		protected uint m_uReadBackSVersion;
		protected byte m_nProductID;
		/// <summary>
		/// Read cursor into m_aData. Every Read* call advances it by the size it consumed.
		/// </summary>
		private int m_nPointer = 0;
		
		protected WWW m_kReader = null;
		protected Stream m_kStream = null;
		protected byte[] m_aData = null;
		protected string m_kFilePath = "";
		protected string m_sFilePath;
		protected string m_kFileName = "";
		protected string m_sHeaderName = "BaseFile";
		protected string m_sErrorMessage = "";
		protected bool m_bLoaclFile = false;
		protected int m_nHeaderLength = 9;
		protected int m_nPNLength = 3;
		protected uint m_uBVersion = 1;
		protected uint m_uSVersion = 0;
		protected bool bc = false;
		protected bool m_bLeftSys = false;
		protected bool m_bChangeUnit = true;
		/// <summary>
		/// Scale applied when units are changed. For example, a stored 250 becomes 2.5.
		/// </summary>
		protected float m_fUnit = 0.01f;
		protected bool m_bisDone = false; // internal loading is finish, it does not include prcoss data
		protected bool m_bisLoading = false; // detect if the reader is loading
		protected bool m_bChekStatus = false; 

		
		/// <summary>
		/// Reused scratch values. They are structs, so callers get copies and a later read does not
		/// change an earlier result.
		/// </summary>
		Vector2 m_kV2Temp = new Vector2(0, 0);
		Vector3 m_kV3Temp = new Vector3(0, 0, 0);
		Vector4 m_kV4Temp = new Vector4(0, 0, 0, 0);
		Quaternion m_kQutTemp = new Quaternion(0, 0, 0, 0);
		Matrix4x4 m_kM4Temp = new Matrix4x4();

		float m_fDownloadTime;

		/// <summary>
		/// Initialized reader with file.
		/// </summary>
		/// <param name="aInput">File input.</param>
		protected void InitializeReader(byte[] aInput)
		{
			m_aData = aInput;
			m_nPointer = 0;
		}
		
		/// <summary>
		/// Initialized reader with web file.
		/// </summary>
		/// <param name="wReader">File input.</param>
		protected void InitializeReader(WWW wReader)
		{
			m_kReader = wReader;
			m_aData = m_kReader.bytes;		
			m_nPointer = 0;
		}

		/// <summary>
		/// Check .rl file is exist
		/// </summary>
		/// <param name="sPath">input the file . path</param>
		/// <param name="sInfo">output info</param>
		/// <returns></returns>
		public bool CheckFileExists(string sPath, ref string sInfo)
		{
			try
			{
				m_kReader = new WWW(sPath);
				while (!m_kReader.isDone) { }
				if (!string.IsNullOrEmpty(m_kReader.error))
				{
					sInfo = m_kReader.error;
					Debug.Log(sInfo);
					m_kReader = null;
					return false;
				}
				sInfo = "OK";
				return true;
			}
			catch (Exception e)
			{
				Debug.Log(e.Message);
				sInfo = e.Message;
				return false;
			}
			finally
			{
				m_kReader = null;
			}
		}

		/// <summary>
		/// Loads the file.
		/// </summary>
		/// <param name="sFilePath">S file path.</param>
		public IEnumerator LoadFile(string sFilePath)
		{
			// m_bisDone becomes true once the download ends, even on error. Check ErrorMessage
			// before using the data.
			m_bisDone = false;
			m_bisLoading = true;
			m_sFilePath = sFilePath;
			m_kReader = new WWW(sFilePath);
			yield return m_kReader;

			try
			{
				if (!string.IsNullOrEmpty(m_kReader.error))
				{
					m_sErrorMessage = m_kReader.error;
					Debug.Log("CBaseReader : " + m_kReader.error);
				}
				else
				{
					m_aData = m_kReader.bytes;
				}
				
			}
			catch (Exception e)
			{
				Debug.Log(e.Message);
				if (m_kReader.error != string.Empty)
				{
					Debug.Log("DownLaod Error :" + m_kReader.error);
				}
			}
			finally
			{
				// The cursor is reset before StartProcess, so subclasses always parse from byte 0.
				m_nPointer = 0;
				m_bisDone = true;
				m_bisLoading = false;
				if (string.IsNullOrEmpty(m_kReader.error))
				{
					m_kFileName = Path.GetFileNameWithoutExtension(m_sFilePath);
					StartProcess();
				}
			}
		}

		/// <summary>
		/// Loads the file.
		/// </summary>
		public void LoadStream(string sFilePath)
		{
			m_bisDone = false;
			m_bisLoading = true;
			m_kFilePath = sFilePath;
			try
			{
				HttpWebRequest kWR = (HttpWebRequest)WebRequest.Create(m_kFilePath);
				kWR.Method = "GET";
				kWR.ContentType = "application/x-www-form-urlencoded";
				
				HttpWebResponse kWebResp = (HttpWebResponse)kWR.GetResponse();
				m_kStream = kWebResp.GetResponseStream();
				
				long lLength = kWebResp.ContentLength;
				long lSize = 0;
				byte[] aBuffer = new Byte[lLength];
				while (lSize < lLength)
				{
					int nRead = m_kStream.Read(aBuffer, (int)lSize, (int)(lLength - lSize));
					if (nRead == 0)
					{
						throw new EndOfStreamException();
					}
					lSize += nRead;
				}
				m_kStream.Close();
				m_aData = aBuffer;
				m_nPointer = 0;
				m_kFileName = Path.GetFileNameWithoutExtension(m_kFilePath);
				StartProcess();
			}
			catch (Exception e)
			{
				m_sErrorMessage = e.Message;
				Debug.LogError(e.Message);
				if (m_kStream != null)
				{
					m_kStream.Close();
				}
			}
			m_bisDone = true;
			m_bisLoading = false;
		}
		
		/// <summary>
		/// Loads from file.
		/// </summary>
		/// <param name="aInput">File input.</param>
		public bool LoadFile(byte[] aInput)
		{
			// The cursor is reset before the empty check, so a rejected input still leaves the
			// reader at position 0 with the new array.
			isLoading = false;
			m_aData = aInput;
			m_nPointer = 0;

			if (aInput == null || aInput.Length == 0)
			{
				return false;
			}

			try
			{
				StartProcess();
				return true;
			}
			catch (Exception e)
			{
				Debug.Log(e.Message);
				return false;
			}
		}

		protected virtual void StartProcess()
		{
			
		}
		
		/// <summary>
		/// Dispose the current data.
		/// </summary>
		public virtual void Dispose()
		{
			m_kReader = null;
			m_aData = null;
			m_sErrorMessage = null;
		}
		
		/// <summary>
		/// Close the reader.
		/// </summary>
		protected void CloseReader()
		{
			m_kReader = null;
			m_aData = null;
			m_sErrorMessage = null;
		}

		/// <summary>
		/// Checks the data.
		/// </summary>
		/// <returns><c>true</c>, if data was checked, <c>false</c> otherwise.</returns>
		protected bool CheckData()
		{
			if (m_aData == null)
			{
				if(!m_kReader.texture)
				{
					return false;	
				}
				else
				{
					return true;
				}
			}
				
			return true;
		}

		/// <summary>
		/// Checks the file.
		/// </summary>
		protected bool CheckFile()
		{
			
			// The header layout is 9 chars, two 4-byte versions and one product byte, 18 bytes in
			// all. The cursor is left just after it.
			m_sReadBackHeader = new string(ReadChars(m_nHeaderLength));
			m_uReadBackBVersion = ReadUint32();
			m_uReadBackSVersion = ReadUint32();
			m_nProductID = ReadByte();

			if (m_sReadBackHeader != m_sHeaderName)
			{
				Debug.Log("This File is not "+m_sHeaderName);
				m_bChekStatus = false;	
				return m_bChekStatus;
			}

			// Only a newer major version is rejected. Older ones, and any minor version, pass.
			if(m_uReadBackBVersion > m_uBVersion)
			{
				Debug.Log("This "+ m_sHeaderName + " version not correct ! ");
				m_bChekStatus = false;	
				return m_bChekStatus;
			}
			m_bChekStatus = true;	
			return m_bChekStatus;
		}

		/// <summary>
		/// Determines whether there enough bytes for reading
		/// </summary>
		/// <param name="nLen">length</param>
		/// <returns><c>true</c> if there enough bytes for reading; otherwise, <c>false</c></returns>
		private bool CheckFileLength(int nLen)
		{
			int nLength = m_aData.Length;
			if (nLength - m_nPointer < nLen)
			{
				Debug.LogError("CBaseReader: Exceeds data length");
				return false;
			}

			return true;
		}
		/// <summary>
		/// Get the current position in the file.
		/// </summary>
		/// <returns>Current position.</returns>
		protected int GetCurrentPos()
		{
			return m_nPointer;
		}
		
		/// <summary>
		/// Read the boolean from the data.
		/// </summary>
		/// <returns>Boolean data.</returns>
		protected bool ReadBoolean()
		{
			// Any nonzero byte reads as true.
			bool bData = BitConverter.ToBoolean(m_aData, m_nPointer);
			++m_nPointer;
			return bData;
		}		
		/// <summary>
		/// Read the byte from the data.
		/// </summary>
		/// <returns>Byte data.</returns>
		protected byte ReadByte()
		{
			byte nByte = m_aData[m_nPointer];
			++m_nPointer;
			return nByte;
		}
		
		
		/// <summary>
		/// Read the bytes from the data.
		/// </summary>
		/// <param name="nByte">Byte.</param>
		/// <returns>Bytes data.</returns>
		protected byte[] ReadBytes(int nByte)
		{			
			// if length not enough, return null
			if (!CheckFileLength(nByte))
			{
				return null;
			}

			byte[] aData = new byte[nByte];
			Array.Copy(m_aData, m_nPointer, aData, 0, nByte);
			m_nPointer += nByte;
	
			return aData;
		}
		/// <summary>
		/// Peeks the char.
		/// </summary>
		/// <returns>The char.</returns>
		protected int PeekChar()
		{
			char cData = Convert.ToChar(m_aData[m_nPointer]);
			return cData;
		}
		/// <summary>
		/// Read the character from the data.
		/// </summary>
		/// <returns>Character data.</returns>
		protected char ReadChar()
		{
			// Each byte maps straight to one char, so only single-byte text decodes as written.
			char cData = Convert.ToChar(m_aData[m_nPointer]);
			++m_nPointer;
			return cData;
		}
		
		/// <summary>
		/// Read the characters from the data.
		/// </summary>
		/// <param name="iLen">Length.</param>
		/// <returns>Characters data.</returns>
		protected char[] ReadChars(int iLen)
		{			
			// if length not enough, return null
			if (!CheckFileLength(iLen))
			{
				return null;
			}

			char[] aCharDatas = new char[iLen];
			for (int i = 0; i < iLen; i++)
			{
				aCharDatas[i] = ReadChar();
			}

			return aCharDatas;
		}

		protected string ReadString()
		{
			// The field is 32 bytes read as ReadChar reads them; the '\0' padding after the text is dropped.
			string sString = new string(ReadChars(32)).TrimEnd('\0');
			return sString;
		}
		/// <summary>
		/// Read the int without sign from the data.
		/// </summary>
		/// <returns>Int 16 data.</returns>
		protected short ReadInt16()
		{
			// BitConverter uses the machine's byte order, so the file layout must match the
			// running platform's endianness.
			short iData = BitConverter.ToInt16(m_aData, m_nPointer);
			m_nPointer += 2;
			return iData;
		}

		protected ushort ReadUInt16()
		{
			UInt16 iwData = BitConverter.ToUInt16(m_aData, m_nPointer);
			m_nPointer += 2;
			return iwData;
		}
	
		/// <summary>
		/// Read the int from the data.
		/// </summary>
		/// <returns>Int data.</returns>
		protected int ReadInt32()
		{
			int iData = BitConverter.ToInt32(m_aData, m_nPointer);
			m_nPointer += 4;
			return iData;
		}

		protected uint ReadUint32()
		{
			UInt32 iData = BitConverter.ToUInt32(m_aData, m_nPointer);
			m_nPointer += 4;
			return iData;
		}

		protected int[] ReadInt32Array(int nSize)
		{
			int[] aData = new int[nSize];
			for (int i = 0; i < nSize; i++)
			{
				aData[i] = ReadInt32();
			}

			return aData;
		}
		
		
		/// <summary>
		/// Read the float from the data.
		/// </summary>
		/// <returns>Float data.</returns>
		protected float ReadFloat()
		{
			float fData = BitConverter.ToSingle(m_aData, m_nPointer);
			m_nPointer += 4;
			return fData;
		}
	
		/// <summary>
		/// Read the 2 dimensions vector from the data.
		/// </summary>
		/// <returns>Vector2 data.</returns>
		protected Vector2 ReadVector2f()
		{
			float fData1 = ReadFloat();
			float fData2 = ReadFloat();
			m_kV2Temp.Set(fData1, fData2);
			return m_kV2Temp;
		}
		

		/// <summary>
		/// Read the 3 dimensions vector from the data.
		/// </summary>
		/// <returns>Vector3 data.</returns>
		protected Vector3 ReadVector3f()
		{
			float fData1 = ReadFloat();
			float fData2 = ReadFloat();
			float fData3 = ReadFloat();
			m_kV3Temp.Set(fData1, fData2, fData3);
			return m_kV3Temp;
		}

		/// <summary>
		/// Without a left-handed source, x is mirrored before scaling. For example, (1,2,3) with
		/// units changed gives (-0.01, 0.02, 0.03).
		/// </summary>
		protected Vector3 ReadVector3f(bool bLeftSys, bool bChangeUnit)
		{
			Vector3 kV3 = ReadVector3f();
			float fUnit = 1;
			if (!bLeftSys)
			{
				kV3.x = -kV3.x;
			}
			if (bChangeUnit)
			{
				fUnit = m_fUnit;
			}
			kV3 = new Vector3(kV3.x * fUnit, kV3.y * fUnit, kV3.z * fUnit);
			return kV3;
		}

		protected Vector3 ReadScale()
		{
			float fData1 = ReadFloat();
			float fData2 = ReadFloat();
			float fData3 = ReadFloat();
			m_kV3Temp.Set(fData1, fData2, fData3);
			return m_kV3Temp;
		}
		

		/// <summary>
		/// Read the quaternion from the data.
		/// </summary>
		/// <returns>Vector4 data.</returns>
		protected Vector4 ReadVector4f()
		{
			float fData1 = ReadFloat();
			float fData2 = ReadFloat();
			float fData3 = ReadFloat();
			float fData4 = ReadFloat();
			m_kV4Temp.Set(fData1, fData2, fData3, fData4);
			return m_kV4Temp;
		}

		protected Vector4 ReadVector4f(bool bChangeUnit)
		{
			float fUnit = 1;
			if (bChangeUnit)
			{
				fUnit = m_fUnit;
			}
			float fData1 = ReadFloat() * fUnit;
			float fData2 = ReadFloat() * fUnit;
			float fData3 = ReadFloat() * fUnit;
			float fData4 = ReadFloat() * fUnit;
			m_kV4Temp.Set(fData1, fData2, fData3, fData4);
			return m_kV4Temp;
		}
		

		/// <summary>
		/// Read the quaternion from the data.
		/// </summary>
		/// <returns>Quaternion data.</returns>
		protected Quaternion ReadQuaternion()
		{
			float fData1 = ReadFloat();
			float fData2 = ReadFloat();
			float fData3 = ReadFloat();
			float fData4 = ReadFloat();
			m_kQutTemp.Set(fData1, fData2, fData3, fData4);
			return m_kQutTemp;
		}

		/// <summary>
		/// Pairs with the x mirror in ReadVector3f. Negating y and z keeps rotations consistent
		/// with mirrored positions.
		/// </summary>
		protected Quaternion ReadQuaternion(bool bLeftSys)
		{
			Quaternion kRet = ReadQuaternion();
			Quaternion kFromConvert = kRet;
			if (!bLeftSys)
			{
				kFromConvert = ConvertToLeftSystem(kRet);
			}
			return kFromConvert;
		}
		
		/// <summary>
		/// Read the 4x4 matrix from the data.
		/// </summary>
		/// <returns>Matrix4x4 data.</returns>
		protected Matrix4x4 ReadMatrix4x4()
		{
			for (int i = 0; i < 4; ++i)
			{
				Vector4 kV4 = ReadVector4f();
				m_kM4Temp.SetRow(i, kV4);
			}
			// Row 3 holds the translation, so only it is unit-scaled. Rotation and scale entries
			// keep their values.
			m_kM4Temp[3, 0] *= m_fUnit;
			m_kM4Temp[3, 1] *= m_fUnit;
			m_kM4Temp[3, 2] *= m_fUnit;
			return m_kM4Temp;
		}

		/// <summary>
		/// Reads 60 bytes in order: rotation (16), position (12), scale (12), scale-orientation
		/// quaternion (16), uniform factor (4).
		/// </summary>
		protected Matrix4x4 ReadRTSUDMatrix(bool bLeftSys, bool bChangUnit)
		{
			Matrix4x4 kMatrix = Matrix4x4.identity;
			
			Quaternion kR = ReadQuaternion(bLeftSys);
			Vector3 kP = ReadVector3f(bLeftSys, bChangUnit);
			Vector3 kS = ReadScale();
			Quaternion kQ = ReadQuaternion(bLeftSys);
			float fFactor = ReadFloat();

			Matrix4x4 kMatrixQ = ToRotationMatrix(kQ);
			// Builds Qᵀ · (S·f) · Q · R, which applies scale along the Q axes and then rotation R.
			// Reordering these products changes the result.
			kMatrix = kMatrix * kMatrixQ.transpose;
			AccuScale(ref kMatrix, kS * fFactor);
			kMatrix = kMatrix * kMatrixQ; 
			kMatrix = kMatrix * ToRotationMatrix(kR);
			
			// The translation is written last into row 3, after the products, so scaling never
			// touches it.
			kMatrix[3, 0] = kP.x;
			kMatrix[3, 1] = kP.y;
			kMatrix[3, 2] = kP.z;
			return kMatrix;
		}
		
		/// <summary>
		/// Read the texture from the data.
		/// </summary>
		/// <returns>Texture data.</returns>
		protected Texture2D ReadTexture()
		{
			Texture2D kTexture = null;
			if(m_kReader!= null)
			{
				kTexture = m_kReader.texture;
			}
						
			kTexture.filterMode = FilterMode.Bilinear;
			kTexture.wrapMode = TextureWrapMode.Clamp;
			kTexture.Apply();
			
			return kTexture;
		}

		/// <summary>
		/// nPos may equal the data length, which places the cursor at the end with nothing left to
		/// read.
		/// </summary>
		protected bool Seek(int nPos)
		{
			 if (nPos < 0 || nPos > m_aData.Length)
			 { 
			 	return false;  
			 } 
            
			m_nPointer = nPos;
			return true;

		}


		/// <summary>
		/// Accumulate  Scale
		/// </summary>
		/// <param name="mSrc"></param>
		/// <param name="vScale"></param>
		public void AccuScale(ref Matrix4x4 mSrc, Vector3 vScale)
		{
			// Scales column j by vScale[j] in every row, including translation row 3.
			mSrc[0, 0] *= vScale[0];
			mSrc[0, 1] *= vScale[1];
			mSrc[0, 2] *= vScale[2];

			mSrc[1, 0] *= vScale[0];
			mSrc[1, 1] *= vScale[1];
			mSrc[1, 2] *= vScale[2];

			mSrc[2, 0] *= vScale[0];
			mSrc[2, 1] *= vScale[1];
			mSrc[2, 2] *= vScale[2];

			mSrc[3, 0] *= vScale[0];
			mSrc[3, 1] *= vScale[1];
			mSrc[3, 2] *= vScale[2];

		}

		/// <summary>
		/// Convert Quternion unit to Matrix
		/// </summary>
		/// <param name="kSource"></param>
		public Matrix4x4 ToRotationMatrix(Quaternion kSource)
		{
			// Builds the transposed layout used by the row-vector convention here. For example,
			// (0,0,0,1) gives the identity matrix.
			Matrix4x4 kMatrix = Matrix4x4.identity;
			float x = 2.0f * kSource.x;
			float y = 2.0f * kSource.y;
			float z = 2.0f * kSource.z;
			float hx = x * kSource.w;
			float hy = y * kSource.w;
			float hz = z * kSource.w;
			float l1 = x * kSource.x;
			float l2 = y * kSource.x;
			float l3 = z * kSource.x;
			float l4 = y * kSource.y;
			float l5 = z * kSource.y;
			float l6 = z * kSource.z;
			kMatrix[0, 0] = (float)(1.0 - (l4 + l6));
			kMatrix[1, 0] = l2 - hz;
			kMatrix[2, 0] = l3 + hy;
			kMatrix[0, 1] = l2 + hz;
			kMatrix[1, 1] = (float)(1.0 - (l1 + l6));
			kMatrix[2, 1] = l5 - hx;
			kMatrix[0, 2] = l3 - hy;
			kMatrix[1, 2] = l5 + hx;
			kMatrix[2, 2] = (float)(1.0 - (l1 + l4));
			return kMatrix;
		}

		public Quaternion ConvertToLeftSystem(Quaternion kSource)
		{
			kSource.Set(kSource.x, -kSource.y, -kSource.z, kSource.w);
			return kSource;
		}
		
		/// <summary>
		/// Preprocess position and convert it to YUp.
		/// </summary>
		/// <returns>Vector3 data..</returns>
		private Vector3 PositionToYUpLH(Vector3 vSrc, bool RightHanded, int UpAxis)
		{
			// Convert Position to YUp and LeftHanded
			Vector3 Ret = new Vector3();
			if (!RightHanded)
			{
				switch (UpAxis)
				{
					case 0:
						Ret = new Vector3(vSrc.z, vSrc.x, vSrc.y);
						break;
					case 1:
						Ret = new Vector3(vSrc.x, vSrc.y, vSrc.z);
						break;
					default:
						Ret = new Vector3(vSrc.y, vSrc.z, vSrc.x);
						break;
				}

			}
			else
			{
				switch (UpAxis)
				{
					case 0:
						Ret = new Vector3(-vSrc.z, vSrc.x, vSrc.y);
						break;
					case 1:
						Ret = new Vector3(-vSrc.x, vSrc.y, vSrc.z);
						break;
					default:
						Ret = new Vector3(-vSrc.y, vSrc.z, vSrc.x);
						break;
				}

			}
			return Ret;
		}

		/// <summary>
		/// Preprocess Rotation and convert it to YUp.
		/// </summary>
		/// <returns>Vector3 data.</returns>
		private Vector3 RotationToYUpLH(Vector3 v, bool RightHanded, int UpAxis)
		{
			// Convert Rotation to YUp and LeftHanded
			Vector3 Ret = new Vector3();
			if (!RightHanded)
			{
				switch (UpAxis)
				{
					case 0:
						Ret = new Vector3(v.z, v.x, v.y);
						break;
					case 1:
						Ret = new Vector3(v.x, v.y, v.z);
						break;
					default:
						Ret = new Vector3(v.y, v.z, v.x);
						break;
				}

			}
			else
			{
				switch (UpAxis)
				{
					case 0:
						Ret = new Vector3(v.z, -v.x, -v.y);
						break;
					case 1:
						Ret = new Vector3(v.x, -v.y, -v.z);
						break;
					default:
						Ret = new Vector3(v.y, -v.z, -v.x);
						break;
				}

			}
			return Ret;
		}

		/// <summary>
		/// Preprocess Scale and convert it to YUp.
		/// </summary>
		/// <returns>Vector3 data..</returns>
		private Vector3 ConvertScaleToYUpLH(Vector3 v, bool RightHanded, int UpAxis)
		{
			// Convert Scale to YUp
			Vector3 Ret = new Vector3();
			// Scale has no handedness sign. It only permutes axes so that UpAxis becomes Y.
			switch (UpAxis)
			{
				case 0:
					Ret = new Vector3(v.z, v.x, v.y);
					break;
				case 1:
					Ret = new Vector3(v.x, v.y, v.z);
					break;
				default:
					Ret = new Vector3(v.y, v.z, v.x);
					break;
			}
			return Ret;
		}

		public byte GetProductID()
		{
			return m_nProductID;
		}
		
		public string FilePath
		{
			get
			{
				return m_kFilePath;
			}
			set
			{
				this.m_kFilePath = value;
			}
		}
		
		public bool LeftSystem
		{
			get
			{
				return m_bLeftSys;
			}
			set
			{
				this.m_bLeftSys = value;
			}
		}
	
		public string FileName
		{
			get
			{
				return m_kFileName;
			}
		}
		
		public int CurPos
		{
			get
			{
				return m_nPointer;
			}
		}

		protected bool EndFlag
		{
			get
			{
				if (m_aData != null)
				{
					// True when the cursor is on the last byte, not past it.
					if (m_nPointer == (m_aData.Length - 1))
					{
						return true;
					}
				}
				return false;
			}
		}

		public float Progress
		{
			get
			{
				// Reports 0 to 100. With no web reader, it returns 100.
				if(m_kReader != null)
				{
					return m_kReader.progress * 100;
				}
				return 100;
			}
		}

		/// <summary>
		/// Detect loading is done, but process data may not be done yet
		/// </summary>
		public virtual bool isDone
		{
			get
			{
				return m_bisDone;
			}
			set
			{
				m_bisDone = value;
			}
		}

		/// <summary>
		/// Detect loading 
		/// </summary>
		public virtual bool isLoading
		{
			get
			{
				return m_bisLoading;
			}
			set
			{
				m_bisLoading = value;
			}
		}

		public virtual String ErrorMessage
		{
			get
			{
				return m_sErrorMessage;
			}
		}
	}
}
