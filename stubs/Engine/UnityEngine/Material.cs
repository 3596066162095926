// Stand-in for UnityEngine.Material: named float properties only.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float v;
            return _floats.TryGetValue(name, out v) ? v : 0;
        }
    }
}
