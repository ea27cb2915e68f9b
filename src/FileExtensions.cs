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
                long num = fileStream.Length;
                if (num < 3L)
                {
                    return null;
                }
                byte[] array = new byte[(int)num];
                int num3 = 0;
                using (BinaryReader binaryReader = new BinaryReader(fileStream))
                {
                    int num2;
                    do
                    {
                        num2 = binaryReader.Read(array, num3, (int)num - num3);
                        num3 += num2;
                        if (num3 != num)
                        {
                            continue;
                        }
                        num += 8192L;
                        byte[] array2 = new byte[(int)num];
                        Buffer.BlockCopy(array, 0, array2, 0, num3);
                        array = array2;
                    }
                    while (num2 != 0);
                }
                if (array.Length != num3)
                {
                    byte[] trimmed = new byte[num3];
                    Buffer.BlockCopy(array, 0, trimmed, 0, num3);
                    array = trimmed;
                }
                return array;
            }
        }
        catch
        {
        }
        return null;
    }
}
