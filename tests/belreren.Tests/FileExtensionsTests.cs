/*
 * Checks the string extension ReadAllBytes: a random 100,000-byte file is expected to read back
 * byte for byte, and a path that does not exist gives null.
 */
using System;
using System.IO;
using Xunit;

namespace belreren.Tests;

public class FileExtensionsTests
{
    [Fact]
    public void ReadAllBytesReadsAFileLongerThanItsFirstRead()
    {
        var path = Path.GetTempFileName();
        // Seed 1 makes the content the same on every run.
        var bytes = new byte[100_000];
        new Random(1).NextBytes(bytes);
        File.WriteAllBytes(path, bytes);
        try
        {
            Assert.Equal(bytes, path.ReadAllBytes());
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ReadAllBytesOfAMissingFileIsNull()
    {
        Assert.Null(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")).ReadAllBytes());
    }
}
