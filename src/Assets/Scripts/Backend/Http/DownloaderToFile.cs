/*
 * Writes a download into a ".part" file beside the target and, after the base download returns,
 * either moves it into place or deletes it. A Downloaded result replaces the target file. Other
 * results delete the temporary file unless KeepTempFile is set, which lets a later call resume
 * from its length. The target's write time is set to the server's Last-Modified, which InitByFile
 * reads back on a later run to send If-Modified-Since, and CheckFile drops the validators when the
 * target is gone.
 */
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Utils;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http {

  public class DownloaderToFile : Downloader {

    public DownloaderToFile(string requestUri, string filePath) : this(CreateUri(requestUri), filePath) {
    }


    public DownloaderToFile(Uri requestUri, string filePath) : base(requestUri) {
      if (string.IsNullOrEmpty(filePath)) {
        throw new ArgumentNullException(nameof(filePath));
      }
      FilePath = filePath;
      TmpFilePath = filePath + DownloadedFileExt;

      CreateOutStream = CreateFileStream;
      OutStreamName = TmpFilePath;
      KeepTempFile = false;
    }


    public string FilePath { get; }
    public string TmpFilePath { get; }
    public bool KeepTempFile { get; set; }


    public override DownloaderResult DownloadSync(long from = 0) => DownloadSync(from, CancellationToken.None);
    public override DownloaderResult DownloadSync(long from, CancellationToken cancellationToken) {
      var result = base.DownloadSync(from, cancellationToken);
      ProcessResult(result);
      return result;
    }

    public override async Task<DownloaderResult> DownloadAsync() => await DownloadAsync(CancellationToken.None);
    public override async Task<DownloaderResult> DownloadAsync(CancellationToken cancellationToken) {
      var result = await base.DownloadAsync(cancellationToken);
      ProcessResult(result);
      return result;
    }


    private FileStream CreateFileStream() {
      // Append mode keeps the bytes from earlier attempts, so retried and resumed downloads
      // continue the same .part file. FileShare.None locks the file while it is being written.
      return new FileStream(TmpFilePath, FileMode.Append, FileAccess.Write, FileShare.None, DefaultBufferSize);
    }


    /// <summary>
    /// Clears the validators when the target is missing, so the server has no reason to answer 304
    /// for a file that isn't there.
    /// </summary>
    public void CheckFile() {
      if (!File.Exists(FilePath)) {
        ETag = null;
        LastModified = null;
      }
    }


    /// <summary>
    /// Leaves any LastModified already set alone; otherwise it uses the target's UTC write time,
    /// falling back to null if reading that fails.
    /// </summary>
    public void InitByFile() {
      if (LastModified != null) {
        return;
      }
      try {
        var lastWriteUtc = File.GetLastWriteTimeUtc(FilePath);
        LastModified = new DateTimeOffset(lastWriteUtc);
      } catch (FileNotFoundException) {
        LastModified = null;
      } catch (Exception e) {
        LastModified = null;
        log.Warn(e, "GetLastWriteTimeUtc failed for: " + FilePath + " ");
      }
    }


    private void ProcessResult(DownloaderResult result) {
      // Read before files are moved; it holds the value the base download stored from the
      // response.
      var lastModified = this.LastModified;
      if (result.Status == DownloaderResultStatus.Downloaded) {
        MoveTmpFile();
      } else if (!KeepTempFile) {
        DeleteTmpFile();
      }
      // True only for Downloaded and NotModified results.
      if (!result.IsError && !result.IsCancelled && lastModified.HasValue) {
        SetFileTimeStamp(lastModified.Value);
      }
    }


    private void SetFileTimeStamp(DateTimeOffset lastModified) {
      try {
        File.SetLastWriteTimeUtc(FilePath, lastModified.UtcDateTime);
      } catch (Exception e) {
        log.Warn(e, "SetLastWriteTimeUtc failed for: " + FilePath);
      }
    }


    private void MoveTmpFile() {
      try {
        // The target is deleted first because File.Move fails when the destination exists.
        // Failures here are only logged, and the result still reads Downloaded.
        File.Delete(FilePath);
        File.Move(TmpFilePath, FilePath);
      } catch (Exception e) {
        log.Error(e, "MoveTmpFile failed for: " + TmpFilePath);
      }
    }


    private void DeleteTmpFile() {
      FileUtils.DeleteFile(TmpFilePath);
    }


    private static readonly NLogger log = SydenorLogger.GetLogger();
    private const int DefaultBufferSize = 4096;
    private const string DownloadedFileExt = ".part";
  }

}
