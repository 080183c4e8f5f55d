/*
 * Converts between Dictionary objects and parallel arrays that Unity's serializer can store. Each
 * wrapper's constructor splits a dictionary into a key array and a value array in matching order.
 * The static methods of CConvertToDictionary rebuild a dictionary by pairing index i of both
 * arrays. CIntArr and CFloatArr hold one array each, so an array of arrays can be stored as an
 * array of objects, and CArrIntArr2Array unwraps them. A round trip builds the wrapper from a
 * dictionary, serializes and deserializes it, then calls the matching converter.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
// 组件结构
namespace ZendaNix
{
    // 字典转换用的类
    class CConvertToDictionary
    {
        public CConvertToDictionary() { }
        
        // 位移用字典
        public static Dictionary<int, Vector3> CDIntV32Dictionary(CDTwoArrayIntV3 kMap)
        {
            // Pairs key[i] with ValueTerm[i] for every index up to lenth. The count comes from the
            // key array, so the value array must be at least as long. A repeated key makes Add
            // throw ArgumentException.
            Dictionary<int, Vector3> kDic = new Dictionary<int, Vector3>();
            int[] key = kMap.key;
            Vector3[] Value = kMap.ValueTerm;
            for (int i = 0; i < kMap.lenth; i++)
            {
                kDic.Add(key[i], Value[i]);
            }
            return kDic;
        }
        // 位移属性转换用字典
        public static Dictionary<int, int> CDIntInt2Dictionary(CDTwoArrayIntInt kMap)
        {
            // Same pairing as the Vector3 version, so a duplicate key stops the rebuild with an
            // exception.
            Dictionary<int, int> kDic = new Dictionary<int, int>();
            int[] key = kMap.key;
            int[] Value = kMap.ValueTerm;
            for (int i = 0; i < kMap.lenth; i++)
            {
                kDic.Add(key[i], Value[i]);
            }
            return kDic;
        }
        // Goal 标签索引字典
        public static Dictionary<string, int> CDStringInt2Dictionary(CDTwoArrayStringInt kMap)
        {
            // String keys use the default comparer, so "Goal" and "goal" stay separate entries. A
            // null key makes Add throw ArgumentNullException.
            Dictionary<string, int> kDic = new Dictionary<string, int>();
            string[] key = kMap.key;
            int[] Value = kMap.ValueTerm;
            for (int i = 0; i < kMap.lenth; i++)
            {
                kDic.Add(key[i], Value[i]);
            }
            return kDic;
        }
        // 位置移动 
        public static Dictionary<uint, int> CDIntInt2UDictionary(CDTwoArrayIntInt kMap)
        {
            Dictionary<uint, int> kDic = new Dictionary<uint, int>();
            // Keys are converted into a separate uint array before any entry is added.
            // Convert.ToUInt32 throws OverflowException on negative input, so a stored key of -1
            // fails the whole conversion instead of becoming 4294967295.
            uint[] key = new uint[kMap.lenth];
            int[] Key = kMap.key;
            // Conv int -> uint
            for (int i = 0; i < kMap.lenth; i++)
            {
                key[i] = Convert.ToUInt32(Key[i]);
            }

            int[] Value = kMap.ValueTerm;
            for (int i = 0; i < kMap.lenth; i++)
            {
                kDic.Add(key[i], Value[i]);
            }
            return kDic;
        }
        // 非monobeh传址信息用字典
        public static Dictionary<int, float[]> CDIntFloatArr2Dictionary(CDIntFloatArr kMap)
        {
            // The dictionary receives each wrapper's own float[], not a copy. Edits made through
            // the dictionary therefore also change the wrapper's arrays.
            Dictionary<int, float[]> kDic = new Dictionary<int, float[]>();
            int[] key = kMap.key;
            CFloatArr[] Value = kMap.ValueTerm;
            for (int i = 0; i < kMap.lenth; i++)
            {
                kDic.Add(key[i], Value[i].farr); 
            }
            return kDic;
        }

        // 序列化
        public static System.Array[] CArrIntArr2Array(CArrIntArr kArrMap)
        {
            // The loop runs to the stored Lenth field, not to the length of GetIntArr. Each slot
            // gets the inner int[] typed as System.Array.
            System.Array[] kArray = new System.Array[kArrMap.Lenth];
            CIntArr[] carr = kArrMap.GetIntArr;
            for (int i = 0; i < kArrMap.Lenth; i++)
            {
                kArray[i] = carr[i].iarr;
            }
            return kArray;
        }
    }
    [System.Serializable]
    // Dictionary cannot serialize by unity.It can make two arrays.
    // 双索引队列
    class CDTwoArrayIntInt
    {
        public CDTwoArrayIntInt() { }
        /// <summary>
        /// A Dictionary enumerates its Keys and Values in the same order, so m_aKey[i] and
        /// m_aValue[i] form one original pair. For example, {5:2, 7:9} gives keys [5,7] and values
        /// [2,9].
        /// </summary>
        public CDTwoArrayIntInt(Dictionary<int,int> kDmap)
        {
            m_aKey = new int[kDmap.Count];
            m_aValue = new int[kDmap.Count];
            kDmap.Keys.CopyTo(m_aKey,0);
            kDmap.Values.CopyTo(m_aValue,0);
        }
        [SerializeField]
        private int[] m_aKey;
        public int[] key
        { 
            get { return m_aKey; }
            set { m_aKey = value; }
        }
        [SerializeField]
        private int[] m_aValue;
        public int[] ValueTerm
        {
            get{return m_aValue;}
            set{m_aValue =value;}
        }
        /// <summary>
        /// Reads the key array only. After the parameterless constructor it is null until key is
        /// set, so reading lenth then throws NullReferenceException.
        /// </summary>
        public int lenth { get { return m_aKey.Length; } }
    }
    [System.Serializable]
    // Dictionary cannot serialize by unity.It can make two arrays.
    public class CDTwoArrayIntV3
    {
        public CDTwoArrayIntV3() { }
        /// <summary>
        /// Copies keys and Vector3 values in the dictionary's enumeration order. Vector3 is a
        /// struct, so the value array holds copies of the vectors.
        /// </summary>
        public CDTwoArrayIntV3(Dictionary<int, Vector3> kDmap)
        {
            m_aKey = new int[kDmap.Count];
            m_aValue = new Vector3[kDmap.Count];
            kDmap.Keys.CopyTo(m_aKey, 0);
            kDmap.Values.CopyTo(m_aValue, 0);
        }
        [SerializeField]
        private int[] m_aKey;
        public int[] key
        { 
            get { return m_aKey; }
            set { m_aKey = value; }
        }
        [SerializeField]
        private Vector3[] m_aValue;
        public Vector3[] ValueTerm
        {
            get { return m_aValue; }
            set { m_aValue = value; }
        }
        public int lenth { get { return m_aKey.Length; } }
    }
    [System.Serializable]
    // Dictionary cannot serialize by unity.It can make two arrays.
    public class CDTwoArrayStringInt
    {
        public CDTwoArrayStringInt() { }
        /// <summary>
        /// Same split as the int version. Since dictionary keys are unique, the key array never
        /// holds duplicates when built here.
        /// </summary>
        public CDTwoArrayStringInt(Dictionary<string, int> kDmap)
        {
            m_aKey = new string[kDmap.Count];
            m_aValue = new int[kDmap.Count];
            kDmap.Keys.CopyTo(m_aKey, 0);
            kDmap.Values.CopyTo(m_aValue, 0);
        }
        [SerializeField]
        private string[] m_aKey;
        public string[] key
        {
            get { return m_aKey; }
            set { m_aKey = value; }
        }
        [SerializeField]
        private int[] m_aValue;
        public int[] ValueTerm
        {
            get { return m_aValue; }
            set { m_aValue = value; }
        }
        public int lenth { get { return m_aKey.Length; } }
    }
    [System.Serializable]
    // Dictionary cannot serialize by unity.It can make two arrays.
    // 序列化用的 CIntArr 数列
    public class CArrIntArr
    {
        [SerializeField]
        private CIntArr[] m_aIntarr;
        [SerializeField]
        private int m_Lenth = -1;
        /// <summary>
        /// Each element is cast with "as int[]". An element of another array type becomes a null
        /// iarr instead of throwing. m_Lenth is set from the input length, replacing the default of
        /// -1.
        /// </summary>
        public CArrIntArr(Array[] kArr)
        {
            // 初始化数列
            m_aIntarr = new CIntArr[kArr.Length];
            m_Lenth = kArr.Length;
            for (int i = 0; i < kArr.Length; i++)
            {
                int[] arr = kArr[i] as int[];

                // 初始化后输入int数值
                m_aIntarr[i] = new CIntArr();
                m_aIntarr[i].iarr = arr;
            }
        }
        public CIntArr[] GetIntArr { get { return m_aIntarr; } }
        public int Lenth { get { return m_Lenth; } }
    }
    [System.Serializable]
    // for save file， transform [] to CFloatArr
    public class CFloatArr
    {
        /// <summary>
        /// Holding the array inside an object lets CDIntFloatArr store an array of these objects.
        /// </summary>
        [SerializeField]
        private float[] m_aFarr;
        public CFloatArr() { }
        public float[] farr 
        {
            get { return m_aFarr; }
            set { m_aFarr = value; }
        }
    }
    [System.Serializable]
    // for save file， transform [] to CIntArr
    public class CIntArr
    {
        /// <summary>
        /// Holds one int[] so that CArrIntArr can store a jagged int array as an array of objects.
        /// </summary>
        [SerializeField]
        private int[] m_aIarr;
        public CIntArr() { }
        public int[] iarr
        {
            get { return m_aIarr; }
            set { m_aIarr = value; }
        }
    }
    [System.Serializable]
    // 序列化 Dictionary int->float[] 结构
    public class CDIntFloatArr
    {
        public CDIntFloatArr() { }
        // constructor
        public CDIntFloatArr(Dictionary<int, float[]> kDmap)  //constructor
        {
            // Copies the keys first and then looks up each value by its key. Value order therefore
            // follows key order without relying on how Values enumerates. For {3:[1f], 8:[2f,4f]},
            // index 1 holds key 8 and its two-element array.
            CFloatArr[] kCFloatArr = new CFloatArr[kDmap.Count];
            int[] kkey = new int[kDmap.Count];
            kDmap.Keys.CopyTo(kkey, 0);
            int kCount = 0;
            foreach (int kkeyWord in kkey)
            {
                kCFloatArr[kCount] = new CFloatArr();
                int nValueLength = kDmap[kkeyWord].Length;
                // The wrapper keeps the dictionary's own float[] rather than a copy.
                kCFloatArr[kCount].farr = kDmap[kkeyWord];
                kCount++;
            }
            m_aKey = kkey;
            m_aValue = kCFloatArr;
        }

        [SerializeField]
        private int[] m_aKey;
        public int[] key
        {
            get { return m_aKey; }
            set { m_aKey = value; }
        }
        [SerializeField]
        private CFloatArr[] m_aValue;
        public CFloatArr[] ValueTerm
        {
            get { return m_aValue; }
            set { m_aValue = value; }
        }
        /// <summary>
        /// Counts keys only. The converter also indexes ValueTerm up to this count, so both arrays
        /// must be at least this long.
        /// </summary>
        public int lenth { get { return m_aKey.Length; } }
    }
}
