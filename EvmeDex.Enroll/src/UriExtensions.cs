/*
 * Joins a relative path onto a base URI by plain string concatenation, adding a slash only when
 * the base's absolute form lacks a trailing one.
 */
using System;

namespace EvmeDex.Extensions
{
  public static class UriExtensions
  {
    [NotNull]
    public static Uri AppendRelativeUri([NotNull] this Uri baseUri, [NotNull] string relativeUri)
    {
      string absoluteUri = baseUri.AbsoluteUri;
      string delimiter = absoluteUri.EndsWith("/") ? string.Empty : "/";
      string absoluteRelativeUri = string.Format("{0}{1}{2}", absoluteUri, delimiter, relativeUri);
      return new Uri(absoluteRelativeUri);
    }
  }
}
