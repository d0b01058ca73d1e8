using System;
using System.Linq;

namespace AlveFen.Common.App
{
  /// <summary>
  /// Provides read access to a single feature option component.
  /// </summary>
  public sealed class AppActivationFeatureOption
  {
    private readonly string[] values;

    internal AppActivationFeatureOption(string option)
    {
      // "NAME(v1, v2)" gives the name and the trimmed values. Without parentheses, values stays
      // null and GetValue returns the fallback.
      string[] components = option.Split(new [] { '(',')' });
      Name = components[0];

      if (components.Length > 1)
      {
        values = components[1].Split(new[] { ',' }).Select(p => p.Trim()).ToArray();
      }
    }

    public string Name { get; }


    /// <summary>
    /// Gets the value related to the option specified by its 0 based index.
    /// </summary>
    /// <returns>The value.</returns>
    /// <param name="index">The option index.</param>
    /// <param name="fallback">The fallback value if option is not set.</param>
    /// <typeparam name="T">The value type.</typeparam>
    public T GetValue<T>(int index = 0, T fallback = default(T))
    {
      // An index beyond the values also returns the fallback.
      return values != null && values.Length > index
        ? XtConvert.CastValue<T>(values[index], false) : fallback;
    }
  }

  /// <summary>
  /// Provides read access to a single feature and its components.
  /// </summary>
  public sealed class AppActivationFeature
  {
    private readonly string[] values;

    /// <summary>
    /// The text is "NAME:OPT(...):OPT[v1, v2]". Colon parts before the bracket are options, and the
    /// bracket holds the feature's own values.
    /// </summary>
    internal AppActivationFeature(string feature)
    {
      string[] components = feature.Split(new [] { '[', ']' });
      Name = components[0]
        .Split(new[] { ':' }).First();
      if (components.Length > 1)
      {
        values = components[1].Split(new[] { ',' }).Select(p => p.Trim()).ToArray();
      }

      string[] options = components[0].Split(new [] { ':' });
      Options = options.Skip(1).Select(
        o => new AppActivationFeatureOption(o)
      ).ToArray();
    }

    public AppActivationFeatureOption[] Options { get; }

    public string Name { get; }


    public static AppActivationFeature[] ParseList(string features)
    {
      // Features are split on '-', the separator FeatureSets joins with, so names must not contain
      // '-'.
      return features.Split(new [] { '-' }).Select(f => new AppActivationFeature(f)).ToArray();
    }

    public AppActivationFeatureOption FindOption(string option)
    {
      // Throws if two options share a name.
      return Options.SingleOrDefault(o => o.Name == option);
    }


    /// <summary>
    /// Gets the value related to the feature specified by its 0 based index.
    /// </summary>
    /// <returns>The value.</returns>
    /// <param name="index">The option index.</param>
    /// <param name="fallback">The fallback value if option is not set.</param>
    /// <typeparam name="T">The value type.</typeparam>
    public T GetValue<T>(int index = 0, T fallback = default(T))
    {
      return values != null && values.Length > index
        ? XtConvert.CastValue<T>(values[index], false) : fallback;
    }
  }
}
