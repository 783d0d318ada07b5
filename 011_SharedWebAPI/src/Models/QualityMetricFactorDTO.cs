/*
 * Carries one quality-metric factor: an optional slider value plus a tolerance and good and bad
 * multiples. It is either created empty and filled through its setters, or copied from a
 * QualityMetricFactor one property at a time. No ranges are enforced on any value.
 */
using System.ComponentModel.DataAnnotations;
using Seldevel;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class QualityMetricFactorDTO
    {
        /// <summary>
        /// Nullable, unlike the other three values, so an absent slider stays null and is not
        /// confused with 0.
        /// </summary>
        private float? slider;
        public float? Slider
        {
            get
            {
                return this.slider;
            }
            set
            {
                this.slider = value;
            }
        }

        private float tolerance;
        public float Tolerance
        {
            get
            {
                return this.tolerance;
            }
            set
            {
                this.tolerance = value;
            }
        }

        private float goodMultiple;
        public float GoodMultiple
        {
            get
            {
                return this.goodMultiple;
            }
            set
            {
                this.goodMultiple = value;
            }
        }

        private float badMultiple;
        public float BadMultiple
        {
            get
            {
                return this.badMultiple;
            }
            set
            {
                this.badMultiple = value;
            }
        }

        public QualityMetricFactorDTO()
        {

        }

        /// <summary>
        /// Copies the four values from factor in declaration order. factor must not be null.
        /// </summary>
        public QualityMetricFactorDTO(QualityMetricFactor factor)
        {
            this.Slider = factor.Slider;
            this.Tolerance = factor.Tolerance;
            this.GoodMultiple = factor.GoodMultiple;
            this.BadMultiple = factor.BadMultiple;
        }

        
    }
}
