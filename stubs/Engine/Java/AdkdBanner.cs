// Stand-in for the ad SDK's banner object (returned by Adkd.initBanner): shown until hidden.
using UnityEngine;

namespace com.prirovo.kdadsdk
{
    public class AdkdBanner
    {
        /// <summary>
        /// position: 0 bottom, 1 top.
        /// </summary>
        public void show(int position)
        {
            Engine.Log("ad: banner shown");
        }

        public void start()
        {
        }

        public void hide()
        {
            Engine.Log("ad: banner hidden");
        }

        public void destory()
        {
        }
    }
}
