// Stand-in for the CLZF2 LZF compression helper: raw LZF blocks (literal runs and back references up to 8 KiB back).
using System;
using System.Collections.Generic;

public static class CLZF2
{
    const int HashLog = 14, MaxLiteral = 32, MaxOffset = 8192, MaxRef = 264;

    public static byte[] Compress(byte[] input)
    {
        var output = new List<byte>(input.Length / 2 + 16);
        var table = new int[1 << HashLog];
        Array.Fill(table, -1);
        int ip = 0, literalStart = 0;
        void FlushLiterals(int end)
        {
            while (literalStart < end)
            {
                int run = Math.Min(MaxLiteral, end - literalStart);
                output.Add((byte)(run - 1));
                for (int i = 0; i < run; i++) output.Add(input[literalStart + i]);
                literalStart += run;
            }
        }
        while (ip + 2 < input.Length)
        {
            uint v = (uint)((input[ip] << 16) | (input[ip + 1] << 8) | input[ip + 2]);
            int h = (int)((v * 2654435761u) >> (32 - HashLog));
            int candidate = table[h];
            table[h] = ip;
            int off = ip - candidate - 1;
            if (candidate >= 0 && off < MaxOffset && input[candidate] == input[ip] && input[candidate + 1] == input[ip + 1] && input[candidate + 2] == input[ip + 2])
            {
                int len = 3, maxLen = Math.Min(MaxRef, input.Length - ip);
                while (len < maxLen && input[candidate + len] == input[ip + len]) len++;
                FlushLiterals(ip);
                int l = len - 2;
                if (l < 7) output.Add((byte)((l << 5) | (off >> 8)));
                else { output.Add((byte)((7 << 5) | (off >> 8))); output.Add((byte)(l - 7)); }
                output.Add((byte)off);
                ip += len;
                literalStart = ip;
            }
            else ip++;
        }
        FlushLiterals(input.Length);
        return output.ToArray();
    }

    public static byte[] Decompress(byte[] input)
    {
        var output = new List<byte>(input.Length * 2);
        int ip = 0;
        while (ip < input.Length)
        {
            int ctrl = input[ip++];
            if (ctrl < 32)
            {
                for (int i = 0; i <= ctrl; i++) output.Add(input[ip++]);
            }
            else
            {
                int len = ctrl >> 5;
                if (len == 7) len += input[ip++];
                int reference = output.Count - ((ctrl & 0x1f) << 8) - input[ip++] - 1;
                if (reference < 0) throw new FormatException("CLZF2: invalid back reference");
                for (int i = 0; i < len + 2; i++) output.Add(output[reference + i]);
            }
        }
        return output.ToArray();
    }
}
