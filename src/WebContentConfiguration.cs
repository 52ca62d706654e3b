/*
 * Reads web-content settings from key/value sources, either a lookup delegate or a string
 * dictionary, and turns them into typed values. Each typed getter picks a raw string with
 * GetString and hands it to a parser that falls back to the caller's default on blank or
 * unreadable text. Zoom levels stay between 25 and 500 percent when parsed or formatted. Addresses
 * become absolute HTTP or HTTPS URIs, with bare host names and host:port forms read as HTTPS;
 * rejected input gives a fallback, the home address or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WebContent
{
  internal static class WebContentConfiguration
  {
    /// <summary>
    /// Zoom levels are percentages; ClampZoomLevel keeps every parsed or formatted value between
    /// MinZoomLevel and MaxZoomLevel and uses DefaultZoomLevel for NaN or infinity.
    /// </summary>
    internal const double DefaultZoomLevel = 100;
    internal const double MinZoomLevel = 25;
    internal const double MaxZoomLevel = 500;

    /// <summary>
    /// Keys are tried in order and the first non-blank value wins; blank and whitespace-only values
    /// count as missing, so a later key still gets a chance. The winning value is returned
    /// untrimmed.
    /// </summary>
    internal static string GetString(Func<string, string> valueProvider, string defaultValue, params string[] keys)
    {
      if (valueProvider == null || keys == null)
        return defaultValue;

      foreach (var key in keys)
      {
        if (string.IsNullOrWhiteSpace(key))
          continue;

        var value = valueProvider(key);
        if (!string.IsNullOrWhiteSpace(value))
          return value;
      }

      return defaultValue;
    }

    /// <summary>
    /// Same search as the delegate overload, but each key is matched exactly first and then
    /// case-insensitively through TryGetPropertyValue.
    /// </summary>
    internal static string GetString(IDictionary<string, string> properties, string defaultValue, params string[] keys)
    {
      if (properties == null || keys == null)
        return defaultValue;

      foreach (var key in keys)
      {
        if (string.IsNullOrWhiteSpace(key))
          continue;

        var value = TryGetPropertyValue(properties, key);
        if (!string.IsNullOrWhiteSpace(value))
          return value;
      }

      return defaultValue;
    }

    /// <summary>
    /// Passing null as GetString's default lets a missing value reach ParseBoolean, which then
    /// returns defaultValue; the zoom and Guid getters below follow the same pattern.
    /// </summary>
    internal static bool GetBoolean(Func<string, string> valueProvider, bool defaultValue, params string[] keys)
    {
      return ParseBoolean(GetString(valueProvider, null, keys), defaultValue);
    }

    internal static bool GetBoolean(IDictionary<string, string> properties, bool defaultValue, params string[] keys)
    {
      return ParseBoolean(GetString(properties, null, keys), defaultValue);
    }

    internal static double GetZoomLevel(Func<string, string> valueProvider, double defaultValue, params string[] keys)
    {
      return ParseZoomLevel(GetString(valueProvider, null, keys), defaultValue);
    }

    internal static double GetZoomLevel(IDictionary<string, string> properties, double defaultValue, params string[] keys)
    {
      return ParseZoomLevel(GetString(properties, null, keys), defaultValue);
    }

    internal static Guid GetGuid(Func<string, string> valueProvider, Guid defaultValue, params string[] keys)
    {
      Guid value;
      return Guid.TryParse(GetString(valueProvider, null, keys), out value) ? value : defaultValue;
    }

    internal static Guid GetGuid(IDictionary<string, string> properties, Guid defaultValue, params string[] keys)
    {
      Guid value;
      return Guid.TryParse(GetString(properties, null, keys), out value) ? value : defaultValue;
    }

    internal static string NormalizeHomeAddress(string address)
    {
      return NormalizeHomeAddress(address, Strings.HomeAddress);
    }

    internal static string NormalizeHomeAddress(string address, string fallbackAddress)
    {
      return NormalizeAddressOrDefault(address, fallbackAddress);
    }

    internal static string NormalizeOptionalAddress(string address)
    {
      if (string.IsNullOrWhiteSpace(address))
        return string.Empty;

      Uri uri;
      return TryCreateNavigationUri(address, out uri) ? uri.AbsoluteUri : string.Empty;
    }

    internal static string NormalizeAddressOrDefault(string address, string fallbackAddress)
    {
      return CreateNavigationUri(address, fallbackAddress).AbsoluteUri;
    }

    /// <summary>
    /// Tries the address, then the fallback, then Strings.HomeAddress; only the first two pass
    /// through TryCreateNavigationUri, the last goes straight to the Uri constructor.
    /// </summary>
    internal static Uri CreateNavigationUri(string address, string fallbackAddress = null)
    {
      Uri uri;

      if (TryCreateNavigationUri(address, out uri))
        return uri;

      if (TryCreateNavigationUri(fallbackAddress, out uri))
        return uri;

      return new Uri(Strings.HomeAddress);
    }

    /// <summary>
    /// Returns true only with an absolute HTTP or HTTPS URI that has a host; uri stays null on
    /// false. Surrounding whitespace is trimmed first.
    /// </summary>
    internal static bool TryCreateNavigationUri(string address, out Uri uri)
    {
      uri = null;

      if (string.IsNullOrWhiteSpace(address))
        return false;

      var trimmedAddress = address.Trim();

      // Accept only navigation-oriented absolute URI forms; generic
      // Uri.TryCreate also accepts schemes such as mailto or javascript.
      Uri absoluteUri;
      if (Uri.TryCreate(trimmedAddress, UriKind.Absolute, out absoluteUri))
      {
        if (IsHttpScheme(absoluteUri) && absoluteUri.Host.Length > 0)
        {
          uri = absoluteUri;
          return true;
        }

        // "localhost:8080/" parses as an absolute URI whose scheme is the host
        // and whose scheme-specific part is the port. Treat that shape as a
        // host-port address and reject unsupported schemes such as file.
        if (!LooksLikeHostPort(trimmedAddress))
          return false;
      }

      // An explicit "scheme://" prefix that is not HTTP or HTTPS is rejected
      // rather than being treated as part of the host name. A "://" after the
      // first '/', '?' or '#' belongs to the path, query or fragment.
      var schemeSeparator = trimmedAddress.IndexOf("://", StringComparison.Ordinal);
      if (schemeSeparator > 0 && trimmedAddress.IndexOfAny(new[] { '/', '?', '#' }) > schemeSeparator)
        return false;

      // Interpret bare host names and host:port authorities, including queries
      // and fragments, as HTTPS by default. The explicit HTTP scheme remains
      // available for protocols that do not support HTTPS.
      if (Uri.TryCreate("https://" + trimmedAddress, UriKind.Absolute, out uri) &&
          uri.Host.Length > 0)
      {
        return true;
      }

      uri = null;
      return false;
    }

    private static bool IsHttpScheme(Uri uri)
    {
      return string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
             string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks whether the text before any path, query or fragment has a host:port shape. For
    /// "localhost:8080/" the colon is at 9, the digits 8080 end at the '/', and 8080 is within 0 to
    /// 65535, so it is true; "localhost:abc", "host:80abc" and "host:99999" are false.
    /// </summary>
    private static bool LooksLikeHostPort(string address)
    {
      var separator = IndexOfUnbracketed(address, ':');
      if (separator <= 0)
        return false;

      var portStart = separator + 1;
      var portEnd = portStart;
      while (portEnd < address.Length && char.IsDigit(address[portEnd]))
        portEnd++;

      if (portEnd == portStart || portEnd - portStart > 5)
        return false;

      if (portEnd < address.Length &&
          address[portEnd] != '/' &&
          address[portEnd] != '?' &&
          address[portEnd] != '#')
      {
        return false;
      }

      int port;
      return int.TryParse(address.Substring(portStart, portEnd - portStart), out port) &&
             port >= 0 &&
             port <= 65535;
    }

    /// <summary>
    /// Returns the first target outside square brackets, so the colons of an IPv6 literal are
    /// skipped: "[::1]:443" gives 5. An unbracketed '/', '?' or '#' ends the scan with -1, so
    /// colons in a path or query never count.
    /// </summary>
    private static int IndexOfUnbracketed(string address, char target)
    {
      var insideBrackets = false;

      for (var i = 0; i < address.Length; i++)
      {
        var character = address[i];

        if (character == '[')
        {
          insideBrackets = true;
          continue;
        }

        if (character == ']')
        {
          insideBrackets = false;
          continue;
        }

        if (character == target && !insideBrackets)
          return i;

        if (!insideBrackets &&
            (character == '/' || character == '?' || character == '#'))
        {
          return -1;
        }
      }

      return -1;
    }

    internal static string FormatBoolean(bool value)
    {
      return value ? bool.TrueString : bool.FalseString;
    }

    /// <summary>
    /// Clamps, then rounds to a whole number in invariant culture: 600 gives "500" and 125.6 gives
    /// "126".
    /// </summary>
    internal static string FormatZoomLevel(double value)
    {
      return ClampZoomLevel(value).ToString("F0", CultureInfo.InvariantCulture);
    }

    internal static double ClampZoomLevel(double value)
    {
      if (double.IsNaN(value) || double.IsInfinity(value))
        return DefaultZoomLevel;

      return Math.Max(MinZoomLevel, Math.Min(MaxZoomLevel, value));
    }

    /// <summary>
    /// The listed words are matched after trimming and lowering, then bool.TryParse accepts true or
    /// false; anything else, such as "maybe", gives the default.
    /// </summary>
    internal static bool ParseBoolean(string value, bool defaultValue)
    {
      if (string.IsNullOrWhiteSpace(value))
        return defaultValue;

      switch (value.Trim().ToLowerInvariant())
      {
        case "yes":
        case "on":
        case "enabled":
        case "1":
        case "y":
          return true;
        case "off":
        case "no":
        case "disabled":
        case "0":
        case "n":
          return false;
      }

      bool result;
      return bool.TryParse(value, out result) ? result : defaultValue;
    }

    /// <summary>
    /// Invariant culture is tried first, so "125.5" parses everywhere and "125,5" still parses
    /// where the comma is the decimal separator. Every result, the default included, is clamped.
    /// </summary>
    internal static double ParseZoomLevel(string value, double defaultValue)
    {
      if (string.IsNullOrWhiteSpace(value))
        return ClampZoomLevel(defaultValue);

      double result;
      if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) &&
          !double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
      {
        result = defaultValue;
      }

      return ClampZoomLevel(result);
    }

    /// <summary>
    /// The dictionary's own lookup comes first; on a miss, a linear scan matches keys
    /// case-insensitively and returns the first hit in enumeration order. Null means no key
    /// matched.
    /// </summary>
    private static string TryGetPropertyValue(IDictionary<string, string> properties, string key)
    {
      string value;
      if (properties.TryGetValue(key, out value))
        return value;

      foreach (var property in properties)
      {
        if (string.Equals(property.Key, key, StringComparison.OrdinalIgnoreCase))
          return property.Value;
      }

      return null;
    }
  }
}
