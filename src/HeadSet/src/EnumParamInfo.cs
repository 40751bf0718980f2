/*
 * Describes one numbered list of settings for HeadSetConfig.Load: the count key and default count,
 * the key format filled with each index, per-index and general defaults, and the tag that names
 * the file.
 */
using System.Collections.Generic;

namespace HeadSets
{
    public class EnumParamInfo
    {
        public EnumParamInfo(string countKey, int defaultCount, string defaultValue, string valueKeyFormat, Dictionary<int, string> defaultValues, string tag)
        {
            CountKey = countKey;
            DefaultCount = defaultCount;
            DefaultValue = defaultValue;
            ValueKeyFormat = valueKeyFormat;
            DefaultValues = defaultValues;
            Tag = tag;
        }

        public string CountKey { get; }
        public int DefaultCount { get; }
        public string DefaultValue { get; }
        public string ValueKeyFormat { get; }
        public Dictionary<int, string> DefaultValues { get; }
        public string Tag { get; }
        /// <summary>
        /// Null until Load fills it, keyed from 1 to the count.
        /// </summary>
        public Dictionary<int, string> EnumValues { get; set; }
    }
}
