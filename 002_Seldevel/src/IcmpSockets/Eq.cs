using System.Collections.Generic;
using Remoting;
using Seldevel.Model;


namespace IcmpSockets {
    [ConstructClass (ConstructType.CacheFromAnywhere)]
    public class Eq : IDataPointBuckets {
        private List<IDataPointBucket> points;
        private bool moreDetailAvailable;
        public List<IDataPointBucket> Points { get { return points; } set { points = value; } }

        public bool MoreDetailAvailable { get { return moreDetailAvailable; } set { moreDetailAvailable = value; } }

        public Eq(List<IDataPointBucket> points) {
            this.Points = points;
        }

        public Eq() : this(new List<IDataPointBucket>()) {}
    }
}
