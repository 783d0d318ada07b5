/*
 * Base for score tuning values that are serialized to JSON. Only the four properties marked
 * JsonProperty are written or read. Defaults are a limit of 5, an offset of 0, a scale of 1 and a
 * weight of 1.
 */
using System;
using Newtonsoft.Json;

namespace App.Metrics
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class ScoreParameters
    {
        private float offset;

        private float? limit = 5;

        [JsonProperty]
        public float? Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        [JsonProperty]
        public float Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        [JsonProperty]
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        private float scale = 1f;

        [JsonProperty]
        public float Weight
        {
            get { return weight; }
            set { weight = value; }
        }

        private float weight = 1;

        public override bool Equals(object obj)
        {
            return this.IsEqualTo(obj as ScoreParameters);
        }

        /// <summary>
        /// Compares all four values; the nullable Limit uses lifted equality, so two null limits
        /// are equal.
        /// </summary>
        protected bool IsEqualTo(ScoreParameters other)
        {
            return other != null &&
                   Limit == other.Limit &&
                   Offset.Equals(other.Offset) &&
                   Scale.Equals(other.Scale) &&
                   Weight.Equals(other.Weight);

        }

        /// <summary>
        /// Combines the four hashes with the multiplier 397; a null Limit hashes as zero, which
        /// keeps this consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = Limit.GetHashCode();
            hash = (hash * 397) ^ Offset.GetHashCode();
            hash = (hash * 397) ^ Scale.GetHashCode();
            hash = (hash * 397) ^ Weight.GetHashCode();
            return hash;
        }
    }
}
