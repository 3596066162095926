// Stand-in for the ad SDK's full-screen ad objects (interstitials, video, open): a show is
// watched at once and its close reported to the listener.
using UnityEngine;

namespace com.prirovo.kdadsdk
{
    public class AdkdScreenAd
    {
        private int _type;
        private string _kind;

        public AdkdScreenAd(int type, string kind)
        {
            _type = type;
            _kind = kind;
        }

        public void show()
        {
            Engine.Log("ad: " + _kind + " shown");
            Adkd.Report(_type, Adkd.EVENT_CLOSED);
        }
    }
}
