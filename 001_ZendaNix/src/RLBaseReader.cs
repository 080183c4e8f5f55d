/*
 * Wraps a BinaryReader over a read-only FileStream and offers typed reads of primitives, vectors,
 * quaternions and matrices, plus conversions toward a left-handed system. The call order is
 * InitializeReader to open, CheckFile to consume and check the header, Read methods in the file's
 * own order, then CloseReader. Subclasses set m_sHeaderName, m_iHeaderLength and the expected
 * versions before CheckFile runs, and m_fUnit scales translations when a unit change is requested.
 */
using UnityEngine;
using System.IO;

internal class RLBaseReader
{

    protected FileStream m_kFileStream;
    protected BinaryReader m_kReader;
    protected string m_sFilePath;

    /// <summary>
    /// Has no initializer, so it is 0 unless a subclass sets it.
    /// </summary>
    protected uint m_uiSVersion;
    protected bool m_bYup = false;
    protected bool m_bLeftSys = false;

    /// <summary>
    /// Header values read back by CheckFile, kept for later inspection by subclasses.
    /// </summary>
    protected string m_sReadBackHeader;
    protected uint m_uiReadBackBVersion;
    protected uint m_uiReadBackSVersion;

    protected string m_sHeaderName = "BaseFile";
    protected int m_iHeaderLength = 8;
    protected uint m_uiBVersion = 1;
    protected bool m_bChekStatus;
    protected bool m_bChangeUnit = true;
    /// <summary>
    /// Factor applied by ReadTranslation and ReadVector4f(true); for example, 250 becomes 2.5.
    /// </summary>
    protected float m_fUnit = 0.01f;

    public bool LeftSystem
    {
        get { return m_bLeftSys; }
        set { m_bLeftSys = value; }
    }

    public RLBaseReader() { }


    /// <summary>
    /// Opens with FileShare.Read so other readers can open the file as well; a UnityException is
    /// logged and leaves m_kReader unset, while other exception types propagate to the caller.
    /// </summary>
    protected void InitializeReader(string sFilePath)
    {
        try
        {
            m_kFileStream = File.Open(sFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            m_kReader = new BinaryReader(m_kFileStream);
        }
        catch (UnityException e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Requires a prior successful InitializeReader, since both fields are dereferenced.
    /// </summary>
    protected void CloseReader()
    {
        m_kFileStream.Close();
        m_kReader.Close();
    }

    /// <summary>
    /// Reads the name and both version words before comparing, so the stream is past the header
    /// even when the check fails. The version test compares sums: with expected 1 and 1, a file
    /// with 2 and 0 passes (2 ≤ 2) but one with 1 and 2 fails (3 &gt; 2).
    /// </summary>
    protected bool CheckFile()
    {
        m_sReadBackHeader = new string(m_kReader.ReadChars(m_iHeaderLength));
        m_uiReadBackBVersion = m_kReader.ReadUInt32();
        m_uiReadBackSVersion = m_kReader.ReadUInt32();

        if (m_sReadBackHeader != m_sHeaderName)
        {
            Debug.Log("This File is not " + m_sHeaderName);
            m_bChekStatus = false;
            return m_bChekStatus;
        }
        else if (m_uiReadBackBVersion + m_uiReadBackSVersion > m_uiBVersion + m_uiSVersion)
        {
            Debug.Log("This " + m_sHeaderName + " version not correct ! ");
            m_bChekStatus = false;
            return m_bChekStatus;
        }
        m_bChekStatus = true;
        return m_bChekStatus;

    }

    protected bool ReadBoolean()
    {
        return m_kReader.ReadBoolean();
    }

    /// <summary>
    /// Returns -1 at end of stream and does not advance the position.
    /// </summary>
    protected int PeekChar()
    {
        return m_kReader.PeekChar();
    }

    protected byte ReadByte()
    {
        return m_kReader.ReadByte();
    }

    protected char ReadChar()
    {
        return m_kReader.ReadChar();
    }

    protected char[] ReadChars(int iLen)
    {
        return m_kReader.ReadChars(iLen);
    }

    protected int ReadInt32()
    {
        return m_kReader.ReadInt32();
    }

    protected uint ReadUint32()
    {
        return m_kReader.ReadUInt32();
    }

    protected float ReadFloat()
    {
        return m_kReader.ReadSingle();
    }

    protected Vector2 ReadVector2f()
    {
        float x = m_kReader.ReadSingle();
        float y = m_kReader.ReadSingle();
        Vector2 kTraslation = new Vector2(x, y);
        return kTraslation;
    }

    protected Vector3 ReadVector3f()
    {
        float x = m_kReader.ReadSingle();
        float y = m_kReader.ReadSingle();
        float z = m_kReader.ReadSingle();
        Vector3 kTransform = new Vector3(x, y, z);
        return kTransform;
    }

    //XYZ  in some case need to change to left coordinate system
    protected Vector3 ReadTranslation(bool bLeftSys, bool bChangeUnit)
    {
        Vector3 kTransform = ReadVector3f();
        float fChangeUnit = 1;

        if (!bLeftSys)
        {
            kTransform.x = -(kTransform.x);
        }
        if (bChangeUnit)
        {
            fChangeUnit = m_fUnit;
        }

        kTransform.x *= fChangeUnit;
        kTransform.y *= fChangeUnit;
        kTransform.z *= fChangeUnit;
        return kTransform;
    }


    protected Vector4 ReadVector4f()
    {
        float x = m_kReader.ReadSingle();
        float y = m_kReader.ReadSingle();
        float z = m_kReader.ReadSingle();
        float w = m_kReader.ReadSingle();
        Vector4 kTransform = new Vector4(x, y, z, w);
        return kTransform;
    }

    /// <summary>
    /// All four components, including w, are multiplied by the unit factor.
    /// </summary>
    protected Vector4 ReadVector4f(bool bChangeUnit)
    {
        float fUnit = 1;
        if (bChangeUnit)
        {
            fUnit = m_fUnit;
        }
        float x = m_kReader.ReadSingle() * fUnit;
        float y = m_kReader.ReadSingle() * fUnit;
        float z = m_kReader.ReadSingle() * fUnit;
        float w = m_kReader.ReadSingle() * fUnit;
        Vector4 kTransform = new Vector4(x, y, z, w);
        return kTransform;
    }
    protected Quaternion ReadQuaternion()
    {
        float x = m_kReader.ReadSingle();
        float y = m_kReader.ReadSingle();
        float z = m_kReader.ReadSingle();
        float w = m_kReader.ReadSingle();
        Quaternion kQuaternion = new Quaternion(x, y, z, w);
        return kQuaternion;
    }

    protected Quaternion ReadQuaternion(bool bLeftSys)
    {
        Quaternion kQuaternion = ReadQuaternion();

        if (!bLeftSys)
        {
            kQuaternion = ConvertToLeftSystem(kQuaternion);
        }

        return kQuaternion;
    }


    /// <summary>
    /// Each group of four floats fills one row, so the file stores the matrix row by row.
    /// </summary>
    protected Matrix4x4 ReadMatrix4x4()
    {
        Matrix4x4 kMatrix = new Matrix4x4();

        for (int i = 0; i < 4; i++)
        {
            Vector4 kVector4 = ReadVector4f();
            kMatrix.SetRow(i, kVector4);
        }
        return kMatrix;
    }

    /// <summary>
    /// Reads 15 floats in fixed order: up quaternion, translation, down scale, down quaternion,
    /// down factor. It builds Dᵀ·S·D·U, a scale by kDnScale × fDn about the down rotation's axes
    /// followed by the up rotation, then writes the translation into row 3 to match
    /// ToRotationMatrix's row-vector layout.
    /// </summary>
    protected Matrix4x4 ReadRTSUDMatrix(bool bLeftSys, bool bChangUnit)
    {
        Matrix4x4 kMatrix = Matrix4x4.identity;
        Quaternion kUpQuaternion = this.ReadQuaternion();
        Vector3 kTranslation = this.ReadTranslation(bLeftSys, bChangUnit);
        Vector3 kDnScale = this.ReadVector3f();
        Quaternion kDnQuaternion = this.ReadQuaternion();
        float fDn = m_kReader.ReadSingle();
       
        // The translation was already mirrored inside ReadTranslation, so only the two rotations
        // are converted here.
        if (!bLeftSys)
        {
            kUpQuaternion = ConvertToLeftSystem(kUpQuaternion);
            kDnQuaternion = ConvertToLeftSystem(kDnQuaternion);
        }

        //Down
        Matrix4x4 kDnRotationMatrix = ToRotationMatrix(kDnQuaternion);
        kMatrix *= Matrix4x4.Transpose(kDnRotationMatrix);
        kMatrix *= Matrix4x4.TRS(Vector3.zero, Quaternion.identity, kDnScale * fDn);
        kMatrix *= kDnRotationMatrix;

        //Up
        kMatrix *= ToRotationMatrix(kUpQuaternion);
        kMatrix[3, 0] = kTranslation.x;
        kMatrix[3, 1] = kTranslation.y;
        kMatrix[3, 2] = kTranslation.z;

        return kMatrix;
    }

    /// <summary>
    /// Builds the rotation of a quaternion transposed relative to Unity's column-vector matrices,
    /// for row vectors (for example, [1,0] holds 2xy − 2wz); row and column 3 stay identity.
    /// </summary>
    public Matrix4x4 ToRotationMatrix(Quaternion kSource)
    {
        Matrix4x4 kMatrix = Matrix4x4.identity;

        float xAxis = 2.0f * kSource.x;
        float yAxis = 2.0f * kSource.y;
        float zAxis = 2.0f * kSource.z;

        float wxAxis = xAxis * kSource.w;
        float wyAxis = yAxis * kSource.w;
        float wzAxis = zAxis * kSource.w;
        float xxAxis = xAxis * kSource.x;
        float yxAxis = yAxis * kSource.x;
        float zxAxis = zAxis * kSource.x;
        float yyAxis = yAxis * kSource.y;
        float zyAxis = zAxis * kSource.y;
        float zzAxis = zAxis * kSource.z;

        kMatrix[0, 0] = (float)(1.0 - (yyAxis + zzAxis));
        kMatrix[1, 0] = yxAxis - wzAxis;
        kMatrix[2, 0] = zxAxis + wyAxis;
        kMatrix[0, 1] = yxAxis + wzAxis;
        kMatrix[1, 1] = (float)(1.0 - (xxAxis + zzAxis));
        kMatrix[2, 1] = zyAxis - wxAxis;
        kMatrix[0, 2] = zxAxis - wyAxis;
        kMatrix[1, 2] = zyAxis + wxAxis;
        kMatrix[2, 2] = (float)(1.0 - (xxAxis + yyAxis));
        return kMatrix;
    }
    /// <summary>
    /// Mirrors by negating the Y and Z Euler angles through eulerAngles and Quaternion.Euler; for
    /// example, (10, 30, 40) becomes (10, −30, −40).
    /// </summary>
    public Quaternion ConvertToLeftSystem(Quaternion kSource)
    {
        float x = kSource.eulerAngles.x;
        float y = kSource.eulerAngles.y;
        float z = kSource.eulerAngles.z;
        float _y = -y;
        float _z = -z;
        kSource = Quaternion.Euler(new Vector3(x, _y, _z));
        return kSource;
    }

    /// <summary>
    /// UpAxis 0 and 1 pick fixed component orders and any other value takes the third; the
    /// right-handed case negates the first output, so UpAxis 2 with (1,2,3) gives (−2,3,1).
    /// </summary>
    private Vector3 PositionToYUpLH(Vector3 v, bool RightHanded, int UpAxis)
    {
        Vector3 _V = new Vector3();

        if (!RightHanded)
        {
            _V = (UpAxis == 0) ? new Vector3(v.z, v.x, v.y) : ((UpAxis == 1) ? new Vector3(v.x, v.y, v.z) : new Vector3(v.y, v.z, v.x));
        }
        else
        {
            _V = (UpAxis == 0) ? new Vector3(-v.z, v.x, v.y) : ((UpAxis == 1) ? new Vector3(-v.x, v.y, v.z) : new Vector3(-v.y, v.z, v.x));
        }
        return _V;
    }

    /// <summary>
    /// Same orders as PositionToYUpLH, but the right-handed case negates the last two outputs
    /// instead; for example, UpAxis 1 with (1,2,3) gives (1,−2,−3).
    /// </summary>
    private Vector3 RotationToYUpLH(Vector3 v, bool RightHanded, int UpAxis)
    {
        Vector3 _R = new Vector3();

        if (!RightHanded)
        {
            _R = (UpAxis == 0) ? new Vector3(v.z, v.x, v.y) : ((UpAxis == 1) ? new Vector3(v.x, v.y, v.z) : new Vector3(v.y, v.z, v.x));
        }
        else
        {
            _R = (UpAxis == 0) ? new Vector3(v.z, -v.x, -v.y) : ((UpAxis == 1) ? new Vector3(v.x, -v.y, -v.z) : new Vector3(v.y, -v.z, -v.x));
        }

        return _R;
    }

    /// <summary>
    /// Only reorders components; RightHanded has no effect on scale.
    /// </summary>
    private Vector3 ConvertScaleToYUpLH(Vector3 v, bool RightHanded, int UpAxis)
    {
        Vector3 _s = new Vector3();

        _s = (UpAxis == 0) ? new Vector3(v.z, v.x, v.y) : ((UpAxis == 1) ? new Vector3(v.x, v.y, v.z) : new Vector3(v.y, v.z, v.x));

        return _s;
    }

}
