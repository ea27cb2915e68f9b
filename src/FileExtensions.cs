/*
 * Extension methods on path strings that open file streams with an 8192-byte buffer and read
 * sharing, returning null instead of throwing when the stream cannot be created. ReadAllBytes
 * builds on OpenRead, reading a whole file into an array sized from the stream length and growing
 * it if more data arrives than expected.
 */
using System;
using System.IO;
using libmpv.Extensions;

public static class FileExtensions
{
    public static FileStream OpenRead(this string path)
    {
        try
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 8192, FileOptions.None);
        }
        catch
        {
        }
        return null;
    }

    public static FileStream OpenWrite(this string path)
    {
        try
        {
            return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read, 8192, FileOptions.None);
        }
        catch
        {
        }
        return null;
    }

    public static FileStream OpenAppend(this string path)
    {
        try
        {
            return new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read, 8192, FileOptions.None);
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Returns null for a null or empty path, a file shorter than three bytes, or any exception; if
    /// OpenRead returns null, reading Length throws and the catch turns that into null too.
    /// </summary>
    public static byte[] ReadAllBytes(this string path)
    {
        if (path.IsNullOrEmpty())
        {
            return null;
        }
        try
        {
            using (FileStream fileStream = path.OpenRead())
            {
                long capacity = fileStream.Length;
                // A file of 0, 1 or 2 bytes therefore yields null, not a short array.
                if (capacity < 3L)
                {
                    return null;
                }
                byte[] buffer = new byte[(int)capacity];
                int total = 0;
                using (BinaryReader binaryReader = new BinaryReader(fileStream))
                {
                    int read;
                    do
                    {
                        read = binaryReader.Read(buffer, total, (int)capacity - total);
                        total += read;
                        // Filling the buffer exactly grows it by 8192 bytes so bytes past the
                        // original Length still fit; e.g. a 100-byte file fills 100, grows to
                        // 8292, then the next read returns 0 and ends the loop.
                        if (total != capacity)
                        {
                            continue;
                        }
                        capacity += 8192L;
                        byte[] grown = new byte[(int)capacity];
                        Buffer.BlockCopy(buffer, 0, grown, 0, total);
                        buffer = grown;
                    }
                    while (read != 0);
                }
                // Cuts the grown buffer back to the bytes actually read, so in that example 8292
                // becomes 100.
                if (buffer.Length != total)
                {
                    byte[] trimmed = new byte[total];
                    Buffer.BlockCopy(buffer, 0, trimmed, 0, total);
                    buffer = trimmed;
                }
                return buffer;
            }
        }
        catch
        {
        }
        return null;
    }
}
