/*
 * Downloads a file from a web folder into a local cache folder and reports Success, DoesNotExist
 * or Error. A GET is sent and, on 200, the download is skipped when the local file already has the
 * same length as Content-Length and Last-Modified is not later than the local file's last access
 * time. Otherwise the body is written to disk. For .zip names, a local helper extracts the archive
 * into the cache folder: always after a fresh download, and only when an entry is missing after a
 * skipped one. If the request throws HttpRequestException, an existing local copy counts as
 * success. A second overload splits a full URL into folder and name and caches in the temp
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UtilityClasses;

public static class HttpHelper
{
    public enum GetWebFileResult
    {
        Success,
        DoesNotExist,
        Error
    }

    public static async Task<GetWebFileResult> GetWebFileToLocalFolderAsync(string webFolder, string localCacheFolder, string fileName, HttpClient? httpClient = null, 
        string? differentLocalFileName = null)
    {
        string webFile;
        if (webFolder.EndsWith("/"))
        {
            webFile = webFolder + fileName;
        }
        else
        {
            webFile = webFolder + "/" + fileName;
        }

        if (localCacheFolder == null)
        {
            throw new ArgumentNullException(nameof(localCacheFolder));
        }
            
        if (fileName == null)
        {
            throw new ArgumentNullException(nameof(fileName));
        }
            
        string localFile;
        // When differentLocalFileName is given, the file is stored under that name, but Validate
        // still tests fileName for the .zip extension.
        if (differentLocalFileName == null)
        {
            localFile = Path.Combine(localCacheFolder, fileName);
        }
        else
        {
            localFile = Path.Combine(localCacheFolder, differentLocalFileName);
        }

        // Validate the local file, and unzip it into the local folder if needed
        void Validate(bool force)
        {
            // Files whose name does not end in .zip are left as downloaded.
            if (fileName.EndsWith(".zip"))
            {
                using (ZipArchive archive = ZipFile.OpenRead(localFile))
                {
                    if (force)
                    {
                        // If force - we just overwrite the existing files. Possibly it is more secure that way
                        archive.MyExtractToDirectory(localCacheFolder, true);
                    }
                    else
                    {
                        // Each entry's final name segment is looked for directly under
                        // localCacheFolder. The first one not found stops the scan and causes a
                        // full overwrite extraction.
                        IEnumerable<string> fileNames = archive.Entries.Select(e => e.Name);
                        bool anyMissing = false;
                        foreach (string fileNameInArchive in fileNames)
                        {
                            if (!File.Exists(Path.Combine(localCacheFolder, fileNameInArchive)))
                            {
                                anyMissing = true;
                                break;
                            }
                        }

                        if (anyMissing)
                        {
                            archive.MyExtractToDirectory(localCacheFolder, true);
                        }

                    }

                }
            }

        }
        
        // Tracks whether the client was created here, so the finally block disposes only that one
        // and never a caller's client.
        bool ownsHttpClient = false;

        try
        {
            if (httpClient == null)
            {
                httpClient = new HttpClient();
                ownsHttpClient = true;
            }

            // ResponseHeadersRead lets the await return after the headers arrive, so the body is
            // not read when the cached copy is kept.
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, webFile))
            {
                // Send the request to the server asynchronously, using HttpCompletionOption.ResponseHeadersRead
                using HttpResponseMessage response =
                    await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
                        .ConfigureAwait(false);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    DateTimeOffset? lastModified = response.Content.Headers.LastModified;
                    long? contentLength = response.Content.Headers.ContentLength;
                    // A missing Content-Length header leaves contentLength null, which skips the
                    // cache check and forces a download.
                    if (File.Exists(localFile) && contentLength != null)
                    {
                        FileInfo info = new FileInfo(localFile);
                        // If Last-Modified is absent, the lifted comparison with null is false and
                        // the file is downloaded again. Equal length plus an older or equal date
                        // keeps the local file.
                        if (info.Length == contentLength && lastModified <= info.LastAccessTimeUtc)
                        {
                            Validate(false);
                            return GetWebFileResult.Success;
                        }
                    }

                    // Deal with response stream every time we get here...
                    await DealWithResponseStreamAsync(response).ConfigureAwait(false);
                    return GetWebFileResult.Success;
                }

                // Only 404 maps to DoesNotExist; every other non-200 status returns Error without
                // looking at a local copy.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return GetWebFileResult.DoesNotExist;
                }

                // Something else - do not care here
                return GetWebFileResult.Error;
            }

        }
        catch (HttpRequestException)
        {
            // For example the server is down
            if (File.Exists(localFile))
            {
                // The existing local file is reported as Success as it stands: no freshness check
                // and no zip validation.
                return GetWebFileResult.Success;
            }
            return GetWebFileResult.Error;
        }
        finally
        {
            if (ownsHttpClient)
            {
                // The null-forgiving operator holds because ownsHttpClient is set only right after
                // a client is assigned.
                httpClient!.Dispose();
            }
        }

        // FileMode.Create truncates any previous local file before the body is copied in, and the
        // archive is then re-extracted with force.
        async Task DealWithResponseStreamAsync(HttpResponseMessage response)
        {
            using (Stream contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            {
                using (Stream stream = new FileStream(localFile, FileMode.Create, FileAccess.Write, FileShare.None,
                           4096, false))
                {
                    await contentStream.CopyToAsync(stream).ConfigureAwait(false);
                }
            }

            Validate(true);
        }
        
    }

    public static async Task<GetWebFileResult> GetWebFileToLocalFolderAsync(string webFileUrl)
    {
        Uri webUri = new Uri(webFileUrl);
        string fileName = webUri.LocalPath.Split('/').Last();
        string webFolder = new Uri(webUri, ".").AbsoluteUri;
        string localCacheFolder = Path.GetTempPath();
        
        return await GetWebFileToLocalFolderAsync(webFolder, localCacheFolder, fileName);
    }

}
