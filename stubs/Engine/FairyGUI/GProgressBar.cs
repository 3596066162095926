// Stand-in for FairyGUI's GProgressBar: a component with max and value whose child `bar` shows the share.
namespace FairyGUI
{
    public class GProgressBar : GComponent
    {
        private double _max = 100;
        private double _value = 50;

        public double max
        {
            get { return _max; }
            set { _max = value; Update(); }
        }

        public double value
        {
            get { return _value; }
            set { _value = value; Update(); }
        }

        // The bar's width follows value / max of the bar's full width.
        private void Update()
        {
            GObject bar = GetChild("bar");
            if (bar == null)
                return;
            float percent = _max > 0 ? (float)System.Math.Clamp(_value / _max, 0, 1) : 0;
            bar.width = width * percent;
        }
    }
}
