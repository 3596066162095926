// Stand-in for FairyGUI's GTextField, GTextInput, GGraph and GImage: plain leaf objects (text, color).
using UnityEngine;

namespace FairyGUI
{
    public class GTextField : GObject
    {
        public Color color = Color.white;
    }

    public class GTextInput : GTextField
    {
    }

    public class GGraph : GObject
    {
    }

    public class GImage : GObject
    {
        public Color color = Color.white;
    }
}
