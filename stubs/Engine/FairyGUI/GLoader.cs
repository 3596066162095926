// Stand-in for FairyGUI's GLoader and NTexture: shows a package item for `ui://` URLs, else loads through LoadExternal, marking a failed load.
using UnityEngine;

namespace FairyGUI
{
    public class NTexture
    {
        public Texture2D nativeTexture;

        public NTexture(Texture2D texture)
        {
            nativeTexture = texture;
        }
    }

    public class GLoader : GObject
    {
        private NTexture _texture;

        // The package item shown, when the URL is a `ui://` one.
        internal PackageItem contentItem;

        public string url
        {
            get { return _icon; }
            set
            {
                if (_icon == value)
                    return;
                _icon = value;
                contentItem = null;
                _texture = null;
                loadFailed = false;
                if (string.IsNullOrEmpty(value))
                    return;
                if (value.StartsWith("ui://"))
                    contentItem = UIPackage.GetItemByURL(value);
                else
                    LoadExternal();
            }
        }

        // Set when the external load failed; the error sign a loader shows then.
        internal bool loadFailed;

        // The external texture shown; null while none has loaded.
        public NTexture texture
        {
            get { return _texture; }
        }

        public override string icon
        {
            get { return url; }
            set { url = value; }
        }

        // Plain loaders look the URL up among the Resources textures.
        protected virtual void LoadExternal()
        {
            Texture2D tex = Resources.Load<Texture2D>(url);
            if (tex != null)
                onExternalLoadSuccess(new NTexture(tex));
        }

        protected void onExternalLoadSuccess(NTexture texture)
        {
            _texture = texture;
        }

        protected void onExternalLoadFailed()
        {
            loadFailed = true;
        }
    }
}
