/*
 * Loads a numbered list from tag.ini in the application folder and fills gaps with defaults. It
 * keeps the completed key set per tag for Write, so Write for a tag throws unless Load ran for it
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HeadSets
{
    public static class HeadSetConfig
    {
        private static readonly Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();

        public static void Load(ref EnumParamInfo param)
        {
            var values = new Dictionary<string, string>();
            var path = GetPath(param.Tag);
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>())
            {
                // Splits at the first '=' only, so a value may contain '='. Lines without '=' are
                // skipped, and a repeated key keeps its last value.
                var pair = line.Split('=', 2);
                if (pair.Length == 2)
                {
                    values[pair[0].Trim()] = pair[1].Trim();
                }
            }

            // A non-numeric count throws FormatException. A count of 0 or less leaves EnumValues
            // empty.
            var count = values.TryGetValue(param.CountKey, out var countValue) ? int.Parse(countValue) : param.DefaultCount;
            values[param.CountKey] = count.ToString();
            param.EnumValues = new Dictionary<int, string>();
            for (var i = 1; i <= count; i++)
            {
                var key = string.Format(param.ValueKeyFormat, i);
                if (!values.TryGetValue(key, out var value))
                {
                    // For example, with count 2 and only index 2 in the file, index 1 takes
                    // DefaultValues[1] if that exists, else DefaultValue.
                    value = param.DefaultValues.TryGetValue(i, out var defaultValue) ? defaultValue : param.DefaultValue;
                    values[key] = value;
                }
                param.EnumValues[i] = value;
            }
            settings[param.Tag] = values;
        }

        public static void Write(string tag)
        {
            File.WriteAllLines(GetPath(tag), settings[tag].Select(item => $"{item.Key}={item.Value}"));
        }

        private static string GetPath(string tag) => Path.Combine(AppContext.BaseDirectory, tag + ".ini");
    }
}
