/*
 * Downloads a URL to a file and reports progress through the ProgressChanged event. StartDownload
 * sends the request and continues once the headers arrive. DownloadFileFromHttpResponseMessage
 * then checks the status and reads the declared length. ProcessContentStream copies the body to
 * disk in 8 KB chunks and reports through TriggerProgressChanged. CancelDownload signals the token
 * passed to GetAsync, and Dispose releases the client that StartDownload created.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Data_Viewer.Downloads
{
  public class HttpClientDownloadWithProgress : IDisposable
  {
    /// <summary>
    /// totalFileSize is null when the response carries no Content-Length, and progressPercentage is
    /// then null as well.
    /// </summary>
    public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);
    public event ProgressChangedHandler ProgressChanged;

    private readonly string _downloadUrl;
    private readonly string _destinationFilePath;

    private HttpClient _httpClient;

    public HttpClientDownloadWithProgress(string downloadUrl, string destinationFilePath)
    {
      _downloadUrl = downloadUrl;
      _destinationFilePath = destinationFilePath;
    }

    /// <summary>
    /// CancelDownload replaces this source after cancelling it, so a later StartDownload gets a
    /// token that is not already cancelled.
    /// </summary>
    private CancellationTokenSource _cts = new CancellationTokenSource();
    public async Task StartDownload()
    {
      // The one-day timeout keeps long downloads from hitting HttpClient's default 100-second
      // limit.
      _httpClient = new HttpClient { Timeout = TimeSpan.FromDays(1) };
      // ResponseHeadersRead returns before the body is read, so the body is streamed to disk
      // instead of being buffered in memory first.
      using (HttpResponseMessage response = await _httpClient.GetAsync(_downloadUrl, HttpCompletionOption.ResponseHeadersRead, _cts.Token))
        await DownloadFileFromHttpResponseMessage(response);
    }

    private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
    {
      // A non-success status throws here, before the destination file is opened, so an existing
      // file is not truncated.
      response.EnsureSuccessStatusCode();

      var totalBytes = response.Content.Headers.ContentLength;

      using (var contentStream = await response.Content.ReadAsStreamAsync())
        await ProcessContentStream(totalBytes, contentStream);
    }

    private async Task ProcessContentStream(long? totalDownloadSize, Stream contentStream)
    {
      var totalBytesRead = 0L;
      var readCount = 0L;
      var buffer = new byte[8192];
      var isMoreToRead = true;

      // FileMode.Create truncates any existing file, and the final true requests asynchronous file
      // I/O.
      using (var fileStream = new FileStream(_destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
      {
        do
        {
          var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
          // A zero-byte read means the stream has ended. The report sent here delivers the exact
          // total even when the chunk count is not a multiple of 100, and continue then falls
          // through to the loop test, which is now false.
          if (bytesRead == 0)
          {
            isMoreToRead = false;
            TriggerProgressChanged(totalDownloadSize, totalBytesRead);
            continue;
          }

          await fileStream.WriteAsync(buffer, 0, bytesRead);

          totalBytesRead += bytesRead;
          readCount += 1;

          // Reports are sent every 100 reads, so at most 819,200 bytes pass between reports when
          // every read fills the buffer.
          if (readCount % 100 == 0)
            TriggerProgressChanged(totalDownloadSize, totalBytesRead);
        }
        while (isMoreToRead);
      }
    }

    private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
    {
      if (ProgressChanged == null)
        return;

      double? progressPercentage = null;
      // Example: 1,234,567 bytes read of 4,000,000 gives 30.86.
      if (totalDownloadSize.HasValue)
        progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);

      ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
    }

    public void CancelDownload()
    {
      _cts.Cancel();
      _cts = new CancellationTokenSource();
    }

    public void Dispose()
    {
      _httpClient?.Dispose();
    }

    public bool CheckForInternetConnection()
    {
      try
      {
        using (var client = new WebClient())
        using (client.OpenRead("http://clients3.google.com/generate_204"))
          return true;
      }
      catch
      {
        return false;
      }
    }
  }
}
