using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public partial class RandomTable
{
    /// <summary>
    /// Each key names a separate stream of 2048 pre-generated values, with its own cursor in map;
    /// RT_KEY_MAP is the stream that RenewMapping draws from.
    /// </summary>
    public static readonly string RT_KEY_MAP = "SelfMapping";
    public static readonly string RT_KEY_PUSHBLOCK = "PushBlock";
    public static readonly string RT_KEY_AFFECT = "Affect"; //主动，强迫
    public static readonly string RT_KEY_SWAPBLOCK = "SwapBlock";
    public static readonly string RT_KEY_ATTACK = "Attack";
    public static readonly string RT_KEY_HIT = "Hit";
    public static readonly string RT_KEY_MISS = "Miss";
    public static readonly string RT_KEY_TARGET = "Target";
    public static readonly string RT_KEY_STORM = "Storm";
    public static readonly string RT_KEY_CRIT = "Critical";
    public static readonly string RT_KEY_BLOCK = "Block";

    /// <summary>
    /// source and base64 are rebuilt from the input bytes on every RenewTable, and table is the
    /// mixed output that PreRandom reads values from.
    /// </summary>
    public string source = string.Empty;
    public string base64 = string.Empty;
    public byte[] table = new byte[0];
    /// <summary>
    /// Per key, holds the start offset while PreRandom fills that key, then the read cursor into
    /// preRand[key] that Next advances.
    /// </summary>
    public Dictionary<string, int> map = new Dictionary<string, int>();
    public Dictionary<string, int[]> preRand = new Dictionary<string, int[]>();

    /// <summary>
    /// With no argument, the table is seeded from Unity's Application.identifier, so the same app
    /// always gets the same table.
    /// </summary>
    public RandomTable():this(Application.identifier)
    {

    }

    public RandomTable(string source)
    {
        RenewTable(source);
    }

    // Table由字符串生成
    public void RenewTable(string source, int rotate = 0)
    {
        // Encoding.ASCII turns every non-ASCII character into '?' before mixing.
        byte[] bin = Encoding.ASCII.GetBytes(source);
        if(rotate>0)
        {
            bin = RotateRightAndPutTailWithAnyOrder(bin, rotate);
        }
        RenewTable(bin);
    }

    // Table由Bytes生成
    public void RenewTable(byte[] binary)
    {
        // Bytes above 127 show up as '?' in source, while base64 keeps the exact input bytes.
        source = Encoding.ASCII.GetString(binary);
        base64 = System.Convert.ToBase64String(binary);

        map.Clear();
        preRand.Clear();
            
        //一、从初始数组构建信号二数组中的部分信号
        binary = new List<byte>(R4(binary)).ToArray();

        //二、从初始数组构建信号二数组
        List<byte> B2 = new List<byte>();
        List<byte> B = new List<byte>();
        // For m bytes out of R4, R1, R2 and R3 add m-1, m-1 and m-3 bytes; a 256-byte source gives
        // m=1012 and 3031 bytes.
        B.AddRange(R1(binary));
        B.AddRange(R2(binary));
        B.AddRange(R3(binary));
        B2.AddRange(B);
        //三：翻译信号得到最终数据并检查三连。
        List<byte> BF = new List<byte>();
        // S1 and S3 keep the count, but S2 drops the middle byte of an odd count, so 3031 becomes
        // 3030.
        BF.AddRange(S3(S2(S1(B2))));
        // Sources of 345 bytes or more reach 4098 bytes or more here and are cut to 4096.
        if (BF.Count > 1024*4)
        {
            BF.RemoveRange(1024*4, BF.Count - 1024*4);
        }
        //四：最终数组转换成Table
        table = BF.ToArray();
        //五：重置Key向量和Mapping的关系
        RenewMapping();

    }

    //生成随机表，重启游戏会重新生成一个表
    public void RealTable()
    {
        // The modulo brings the server time under int.MaxValue so it can be cast to an int seed.
        System.Random r = new System.Random((int)(GameTime.Instance.ServerUnixForCountDown % int.MaxValue));
        byte[] bs = new byte[256];
        r.NextBytes(bs);
        // Random bytes above 127 turn into '?' in this ASCII round trip, so roughly half the 256
        // bytes become the same value.
        RenewTable(System.Text.Encoding.ASCII.GetString(bs));
    }
    /// <summary>
    /// Shifts left by rotate and fills the tail from the head with i % good; with length 5 and
    /// rotate 2, [a,b,c,d,e] becomes [c,d,e,b,a]. A rotate that is a multiple of the length leaves
    /// good at 0 and returns a plain copy.
    /// </summary>
    private byte[] RotateRightAndPutTailWithAnyOrder(byte[] input, int rotate)
    {
        byte[] output = new byte[input.Length];

        int good = rotate % input.Length;
        for (int i = 0; i < input.Length; i++)
        {
            if (i + good < input.Length)
            {
                output[i] = input[i + good];
            }
            else
            {
                output[i] = input[i % good];
            }
        }
        return output;
    }
    //Table信号
    IEnumerable<byte> R1(byte[] bin)
    {
        for (int i = 0; i < bin.Length - 1; i += 1)
        {
            byte b0 = bin[i];
            byte b1 = bin[i + 1];
            // b0 ^ ~b1 equals the inverted XOR of the two bytes, so equal neighbours give 0xFF.
            yield return (byte)(b0 ^ ~b1);
        }

    }
    static IEnumerable<byte> R2(byte[] bin)
    {
        for (int i = 0; i < bin.Length - 1; i += 1)
        {
            byte b0 = bin[i];
            byte b1 = bin[i + 1];
            // Takes the low nibble of the current byte and the high nibble of the next; 0x12
            // followed by 0x34 gives 0x32.
            yield return (byte)((b0 & 0xF) | (b1 & 0xF0));
        }
    }
    static IEnumerable<byte> R3(byte[] bin)
    {
        for (int i = 0; i < bin.Length - 3; i += 1)
        {
            int b0 = bin[i];
            int b1 = bin[i + 1];
            int b2 = bin[i + 2];
            int b3 = bin[i + 3];
            // Mixes even bits (0x55) of one byte with odd bits (0xAA) of the next, for two pairs,
            // and XORs the results.
            yield return (byte)((b0 & 0x55 | b1 & 0xAA) ^ (b2 & 0x55 | b3 & 0xAA));

        }
    }
    IEnumerable<byte> R4(byte[] bin)
    {
        int result = 0;
        for (int i = 0; i < bin.Length - 3; i += 1)
        {
            int b0 = bin[i];
            int b1 = bin[i + 1];
            int b2 = bin[i + 2];
            int b3 = bin[i + 3];
            result = 0;
            // ~b1 is -(b1+1), so each product is masked to its low 16 bits; b0=2 and b1=0 give
            // 0xFFFE. Two such halves fill one 32-bit value.
            result = ((b0 * ~b1 & 0xFFFF) << 16) | (b2 * ~b3 & 0xFFFF);
            // The four bytes are yielded high byte first.
            yield return (byte)((result & 0xFF000000) >> 24);
            yield return (byte)((result & 0xFF0000) >> 16);
            yield return (byte)((result & 0xFF00) >> 8);
            yield return (byte)(result & 0xFF);
        }
    }

    //翻译信号 X1
    IEnumerable<byte> S1(IEnumerable<byte> bin)
    {
        // Each byte is mixed with the rotated byte before it, so the count stays the same and a
        // change early in the signal carries through the rest.
        byte prev = 0;
        foreach (byte b in bin)
        {
            // The shift and OR rotate the previous output left by one bit; the bytes 0x01 then
            // 0x00 give 0x01 then 0x02.
            prev = (byte)(b ^ ((prev << 1) | (prev >> 7)));
            yield return prev;
        }
    }

    //逆序指定 X2
    IEnumerable<byte> S2(IEnumerable<byte> bin)
    {
        var temp = new List<byte>(bin);
        int half = temp.Count / 2;
        for (int i = 0; i < half; i++)
        {
            byte b0 = temp[i];
            byte b1 = temp[temp.Count - i - 1];
            // Pairs the front and back ends of the list, and even pairs put the back byte first;
            // [a,b,c,d,e] gives e,a,b,d.
            if ((i & 0x1) == 0)
            {
                yield return b1;
                yield return b0;
            }
            else
            {
                yield return b0;
                yield return b1;
            }
        }

    }

    //相邻交换三连字符消除 X5
    IEnumerable<byte> S3(IEnumerable<byte> bin)
    {
        var temp = new List<byte>(bin);
        for (int i = 0; i < temp.Count - 2; i++)
        {
            // After a swap, index i is not checked again; [5,5,5,7] stays the same at i=0, then
            // becomes [5,5,7,5] at i=1.
            if (temp[i] == temp[i + 1])
            {
                byte swap = temp[i + 1];
                temp[i + 1] = temp[i + 2];
                temp[i + 2] = swap;
            }
        }
        return temp;
    }

    //产生Key向量类型对应的映射
    void PerpareTable(string key)
    {
        if (!map.ContainsKey(key))
        {
            //获取Key的哈希值
            int hash = 0;
            if (!string.IsNullOrEmpty(key))
            {
                foreach (var ch in Encoding.ASCII.GetBytes(key))
                {
                    // XOR of the ASCII bytes, so the offset is 0 to 127; "Hit" gives
                    // 0x48^0x69^0x74 = 85, and an empty key gives 0.
                    hash = hash ^ ch;
                }
            }
            map[key] = hash;
        }
    }

    /// <summary>
    /// 重置Key向量和Mapping的关系，并每一种Key向量的随机数
    /// </summary>
    /// <param name="key">混淆Key</param>
    public void RenewMapping(int key = 0)
    {
        // Each call to Next here draws from the RT_KEY_MAP stream. Keys whose preRand already
        // holds 2048 entries start reading at the stored value, while CheckKey regenerates the
        // other keys and resets their cursor to 0.
        map[RT_KEY_MAP] = key;
        map[string.Empty] = Next(2048, RT_KEY_MAP);
        map[RT_KEY_PUSHBLOCK] = Next(2048, RT_KEY_MAP);
        map[RT_KEY_AFFECT] = Next(2048, RT_KEY_MAP);
        map[RT_KEY_SWAPBLOCK] = Next(2048, RT_KEY_MAP);
        map[RT_KEY_ATTACK] = Next(2048, RT_KEY_MAP);
        map[RT_KEY_HIT] = Next(2048, RT_KEY_MAP);
        map[RT_KEY_MISS] = Next(2048, RT_KEY_MAP);
        map[RT_KEY_TARGET] = Next(2048, RT_KEY_MAP);
        map[RT_KEY_STORM] = Next(2048, RT_KEY_MAP);
    }

    /// <summary>
    /// 检查key是否已初始化，如果没有则初始化
    /// </summary>
    /// <param name="key"></param>
    public void CheckKey(string key)
    {
        // A stream made with fewer than 2048 values is rebuilt at 2048 on its next use.
        if (!preRand.ContainsKey(key) || !map.ContainsKey(key) || preRand[key].Length < 2048)
        {
            PreRandom(key, 2048);
        }
    }

    /// <summary>
    /// 根据种子随机一个预生成的随机数
    /// </summary>
    /// <param name="key"></param>
    /// <param name="seed"></param>
    /// <returns></returns>
    public int Next(string key, int seed)
    {
        CheckKey(key);
        // Stateless lookup: the same seed always returns the same value and does not move the
        // cursor.
        return preRand[key][seed % 2048];
    }

    /// <summary>
    /// 使用一种Key指定的随机表获取随机数
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public int Next(string key = "")
    {
        CheckKey(key);
        var result = map[key];
        // Returns the value at the cursor, then moves the cursor on and wraps it to 0 at the end
        // of the array.
        if (++map[key] >= preRand[key].Length)
        {
            map[key] = 0;
        }
        return preRand[key][result];
    }

    /// <summary>
    /// 获取0~max之间的一个数值
    /// </summary>
    /// <param name="max"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public int Next(int max, string key = "")
    {
        // The values are never negative, so the result lies in [0, max); when max is 0 or less,
        // nothing is drawn.
        return max > 0 ? Next(key) % max : 0;
    }

    public bool NextSuccess(string key, int max, float percent)
    {
        // With max 100 and percent 30, the draws 0 to 30 succeed, so 31 of 100 values pass.
        return ((float)Next(max, key)).CompareTo(percent) <= 0;
    }

    public int Next(int min, int max, string key = "")
    {
        // Returns a value in [min, max).
        return Next(key) % (max - min) + min;
    }

    public T Next<T>(List<T> list, string key = "", T @default = default(T))
    {
        if (list.Count > 0)
        {
            var id = Next(list.Count, key);
            return list[id];
        }
        // An empty list returns @default without advancing the stream.
        return @default;
    }

    public double NextDouble(string key = "")
    {
        var small = Mathf.Abs(Next(key));
        var big = Mathf.Abs(Next(key));
        // Divides the smaller draw by the larger, giving a value in [0, 1], and equal draws give
        // 1.
        return small.CompareTo(big) < 0 ? (double)small / big : (double)big / small;
    }

    public void PreRandom()
    {
        map.Clear();
        preRand.Clear();

        RenewMapping();
        // Each PreRandom call here resets its key's cursor to 0, which replaces the value
        // RenewMapping stored for that key.
        PreRandom("", 2048);
        PreRandom(RT_KEY_PUSHBLOCK, 2048);
        PreRandom(RT_KEY_AFFECT, 2048);
        PreRandom(RT_KEY_SWAPBLOCK, 2048);
        PreRandom(RT_KEY_ATTACK, 2048);
        PreRandom(RT_KEY_HIT, 2048);
        PreRandom(RT_KEY_MISS, 2048);
        PreRandom(RT_KEY_TARGET, 2048);
        PreRandom(RT_KEY_STORM, 2048);

    }

    public void PreRandom(string key, int count)
    {
        map.Remove(key);
        PerpareTable(key);
        int tablecount = table.Length;
        // Reading starts one byte after the hash offset because id is incremented first.
        int id = map[key];
        int[] ret = new int[count];
        for (int i = 0; i < count; i++)
        {
            // Wrapping once id passes tablecount-4 keeps id+3 inside the table.
            if (++id > tablecount - 4) { id = 0; }
            try
            {
                ret[i] = 0;
                ret[i] |= table[id];
                ret[i] |= table[id + 1] << 8;
                ret[i] |= table[id + 2] << 16;
                // Bytes go in low byte first, and masking the top byte with 0x7F keeps each value
                // non-negative; the bytes 01 02 03 84 give 0x04030201.
                ret[i] |= (table[id + 3] & 0x7F) << 24;
            }
            catch (System.Exception)
            {
                // For a table of fewer than 4 bytes, every read throws here, so the stream is all
                // zeros.
                ret[i] = 0;
            }
        }
        map[key] = 0;
        preRand[key] = ret;
    }
}
