/*
 * Extension that extracts a ZipArchive into a directory. Without overwrite, it defers to the
 * framework's ExtractToDirectory. With overwrite, it extracts each entry itself, creating parent
 * directories as needed and replacing existing files. It throws IOException for any entry whose
 * resolved path would fall outside the destination.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace UtilityClasses;

// This is an unfortunate copy, since when loading from dll "ZipFileExtensions" is considered not available...
public static class ZipArchiveExtensions
{
    public static void MyExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
    {
        if (!overwrite)
        {
            archive.ExtractToDirectory(destinationDirectoryName);
            return;
        }

        string destinationFullPath = Path.GetFullPath(string.IsNullOrEmpty(destinationDirectoryName) ? "." : destinationDirectoryName);
        // The trailing separator makes the prefix test exact: "/tmp/c/" does not match
        // "/tmp/cache/x", whereas "/tmp/c" would.
        if (!destinationFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
        {
            destinationFullPath += Path.DirectorySeparatorChar;
        }

        foreach (ZipArchiveEntry file in archive.Entries)
        {
            string completeFileName = Path.Combine(destinationDirectoryName, file.FullName);

            string entryFullPath = Path.GetFullPath(string.IsNullOrEmpty(completeFileName) ? "." : completeFileName);
            // An entry name such as "../x" resolves outside the destination prefix and aborts the
            // extraction with IOException. Entries already extracted stay on disk.
            if (!entryFullPath.StartsWith(destinationFullPath, StringComparison.Ordinal))
            {
                throw new IOException("Extracting Zip entry would have resulted in a file outside the specified destination directory.");
            }

            string? directory = Path.GetDirectoryName(entryFullPath);
            if (!Directory.Exists(directory))
            {
                // The null-forgiving operator assumes GetDirectoryName returns a value, since
                // entryFullPath is a full path inside the destination.
                Directory.CreateDirectory(directory!);
            }

            // Entries with an empty Name are directory entries (names ending in a slash), so only
            // their directory is created and nothing is extracted.
            if (file.Name != "")
            {
                // True means overwrite
                file.ExtractToFile(completeFileName, true);
            }
        }
    }

}
