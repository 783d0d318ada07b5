/*
 * Holds three penalty curves, the category minimums and three weights, and turns a value, dropout
 * and error reading into a score out of 100. Because the class serializes fields, every private
 * field is written and read under its field name, including the minimums with their defaults of 70
 * and 50. After the fields are filled, PopulateFromJson calls ApplyCurvePoint on each curve that
 * is present.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace App.Metrics
{
    /// <summary>
    /// Calculates the heuristics of the connection quality of a session.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class WeightSettings
    {
        private float goodMinimum = 70f;

        private float fairMinimum = 50f;

        private Annotations.JitterCurve valueCurve;

        private Annotations.LatencyCurve dropoutCurve;

        private Annotations.PacketLossCurve errorCurve;

        private bool isEnabled;

        public Annotations.JitterCurve GetValueCurve()
        {
            return this.valueCurve;
        }

        public void SetValueCurve(Annotations.JitterCurve value)
        {
            this.valueCurve = value;
        }


        public Annotations.LatencyCurve GetDropoutCurve()
        {
            return this.dropoutCurve;
        }

        public void SetDropoutCurve(Annotations.LatencyCurve value)
        {
            this.dropoutCurve = value;
        }

        public Annotations.PacketLossCurve GetErrorCurve()
        {
            return this.errorCurve;
        }

        public void SetErrorCurve(Annotations.PacketLossCurve value)
        {
            this.errorCurve = value;
        }

        public bool GetIsEnabled()
        {
            return this.isEnabled;
        }

        public void SetIsEnabled(bool value)
        {
            this.isEnabled = value;
        }


        public float GetGoodMinimum()
        {
            return goodMinimum;
        }

        public void SetGoodMinimum(float value)
        {
            goodMinimum = value;
        }

        public float GetFairMinimum()
        {
            return fairMinimum;
        }

        public void SetFairMinimum(float value)
        {
            fairMinimum = value;
        }

        private double sampleSizeWeight;
        public double GetSampleSizeWeight()
        {
            return sampleSizeWeight;
        }

        public void SetSampleSizeWeight(double value)
        {
            sampleSizeWeight = value;
        }

        private double dropoutWeight;
        public double GetDropoutWeight()
        {
            return dropoutWeight;
        }

        public void SetDropoutWeight(double value)
        {
            dropoutWeight = value;
        }

        private double errorWeight;
        public double GetErrorWeight()
        {
            return errorWeight;
        }

        public void SetErrorWeight(double value)
        {
            errorWeight = value;
        }
        
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Starts from a fresh instance, so fields absent from the JSON keep their defaults.
        /// </summary>
        public static WeightSettings FromJson(string json)
        {
            WeightSettings settings = new WeightSettings();
            settings.PopulateFromJson(json);
            return settings;
        }

        public void PopulateFromJson(string json)
        {
            // PopulateObject only overwrites fields present in the JSON; a curve that is missing
            // there and was never set stays null and is skipped below.
            JsonConvert.PopulateObject(json, this);

            GetValueCurve()?.ApplyCurvePoint();
            GetDropoutCurve()?.ApplyCurvePoint();
            GetErrorCurve()?.ApplyCurvePoint();
        }

        /// <summary>
        /// Each curve turns its reading into a penalty that is subtracted from 100. Example:
        /// penalties of 10, 5 and 20 give 65. All three curves must be set, since each one is
        /// dereferenced directly.
        /// </summary>
        public float ComputeScore(float value, float dropout, float error)
        {
            return 100 - GetValueCurve().Interpolate(value) - GetDropoutCurve().Interpolate(dropout) - GetErrorCurve().Interpolate(error);
        }
    }
}
