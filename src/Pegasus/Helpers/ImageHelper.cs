/*
 * Downloads an image over HTTP and decodes it into an Avalonia bitmap, returning null instead of
 * throwing when anything goes wrong.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Microsoft.Extensions.Logging;

namespace Seltera.Pegasus.Helpers;

public static class ImageHelper
{
    public static async Task<Bitmap?> LoadFromWeb(Uri url, ILogger logger)
    {
        using var httpClient = new HttpClient();

        // A non-success status, a network error or bytes that cannot be decoded all end in the
        // catch, which logs a warning and falls through to return null.
        try
        {
            var response = await httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();

            // The whole response body is read into memory first, so the bitmap decodes from a
            // complete seekable buffer.
            await using var imageStream = new MemoryStream(await response.Content.ReadAsByteArrayAsync());

            return new Bitmap(imageStream);
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, $"An error occurred while downloading image '{url}'");
        }

        return null;
    }
}
