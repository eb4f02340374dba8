/*
 * Pairs a program version with the URL to download it from; private setters leave the constructor
 * as the only place that assigns them.
 */
using System;
using JetBrains.Annotations;

namespace EvmeDex.Enroll.Client
{
  [PublicAPI]
  public class ProgramVersionInfo
  {
    [PublicAPI]
    [UsedImplicitly]
    public Version Version { get; private set; }

    [PublicAPI]
    [UsedImplicitly]
    public string DownloadUrl { get; private set; }

    public ProgramVersionInfo(Version version, string downloadUrl)
    {
      Version = version;
      DownloadUrl = downloadUrl;
    }

    public override string ToString()
    {
      // A null Version or DownloadUrl appears as an empty string in the formatted text.
      return string.Format("Version: {0}, DownloadUrl: {1}", Version, DownloadUrl);
    }
  }
}
