// Stand-in for FairyGUI's UIPackage: reads a package file (XML form, Resources TextAsset) and builds objects from its items.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
    internal class PackageItem
    {
        public UIPackage owner;
        internal string id;
        internal string name;
        public string url;
        public XElement element;
    }

    public class UIPackage
    {
        private static readonly List<UIPackage> _packages = new List<UIPackage>();

        internal string id;
        internal string name;
        private readonly List<PackageItem> _items = new List<PackageItem>();

        /// <summary>
        /// Reads an XML TextAsset at assetPath, unlike FairyGUI, which loads a binary package
        /// description.
        /// </summary>
        public static UIPackage AddPackage(string assetPath)
        {
            TextAsset asset = Resources.Load<TextAsset>(assetPath);
            if (asset == null)
                throw new Exception("FairyGUI: Cannot load ui package in '" + assetPath + "'");
            XElement root = XDocument.Parse(asset.text).Root;
            string pkgId = XMLUtils.GetString(root, "id");
            UIPackage pkg = _packages.Find(p => p.id == pkgId);
            if (pkg != null)
                return pkg;
            pkg = new UIPackage { id = pkgId, name = XMLUtils.GetString(root, "name") };
            foreach (XElement e in root.Elements())
            {
                string itemId = XMLUtils.GetString(e, "id");
                pkg._items.Add(new PackageItem
                {
                    owner = pkg,
                    id = itemId,
                    name = XMLUtils.GetString(e, "name"),
                    url = itemId != null ? "ui://" + pkgId + itemId : null,
                    element = e
                });
            }
            _packages.Add(pkg);
            return pkg;
        }

        /// <summary>
        /// Only forgets the packages; FairyGUI also unloads their assets.
        /// </summary>
        public static void RemoveAllPackages()
        {
            _packages.Clear();
        }

        private static UIPackage GetByName(string pkgName)
        {
            return _packages.Find(p => p.name == pkgName);
        }

        /// <summary>
        /// A missing package or item gives null silently here, where FairyGUI also logs a
        /// resource-not-found error.
        /// </summary>
        public static GObject CreateObject(string pkgName, string resName)
        {
            UIPackage pkg = GetByName(pkgName);
            PackageItem item = pkg != null ? pkg.ItemByName(resName) : null;
            return item != null ? Build(item) : null;
        }

        public static string GetItemURL(string pkgName, string resName)
        {
            UIPackage pkg = GetByName(pkgName);
            PackageItem item = pkg != null ? pkg.ItemByName(resName) : null;
            return item != null ? item.url : null;
        }

        internal static PackageItem GetItemByURL(string url)
        {
            if (url == null || !url.StartsWith("ui://"))
                return null;
            foreach (UIPackage pkg in _packages)
            {
                if (url.StartsWith("ui://" + pkg.id) && url.Length > pkg.id.Length + 5)
                {
                    PackageItem item = pkg._items.Find(i => i.url == url);
                    if (item != null)
                        return item;
                }
            }
            return null;
        }

        private PackageItem ItemByName(string resName)
        {
            return _items.Find(i => i.name == resName);
        }

        // An item named in this package, or any item by its URL.
        private PackageItem Resolve(string nameOrUrl)
        {
            PackageItem item = nameOrUrl.StartsWith("ui://") ? GetItemByURL(nameOrUrl) : ItemByName(nameOrUrl);
            if (item == null)
                throw new Exception("FairyGUI: no item '" + nameOrUrl + "' in package " + name);
            return item;
        }

        internal static GObject Build(PackageItem item)
        {
            GObject obj = item.owner.Make(item.element);
            obj.packageItem = item;
            if (string.IsNullOrEmpty(obj.name))
                obj.name = item.name;
            return obj;
        }

        private GObject Make(XElement e)
        {
            GObject obj;
            string src = XMLUtils.GetString(e, "src");
            if (src != null)
            {
                obj = Build(Resolve(src));
            }
            else
            {
                switch (e.Name.LocalName)
                {
                    case "component": obj = new GComponent(); break;
                    case "text": obj = new GTextField(); break;
                    case "input": obj = new GTextInput(); break;
                    case "loader": obj = UIObjectFactory.NewLoader(); break;
                    case "graph": obj = new GGraph(); break;
                    case "image": obj = new GImage(); break;
                    case "progress": obj = new GProgressBar(); break;
                    case "list":
                        var list = new GList();
                        string itemName = XMLUtils.GetString(e, "item");
                        if (itemName != null)
                            list.defaultItem = Resolve(itemName);
                        obj = list;
                        break;
                    default: throw new Exception("FairyGUI: unknown element <" + e.Name.LocalName + "> in package " + name);
                }
                if (obj is GComponent com)
                {
                    foreach (XElement c in e.Elements())
                    {
                        if (c.Name.LocalName == "controller")
                            com.controllers.Add(new Controller { name = XMLUtils.GetString(c, "name"), pageCount = XMLUtils.GetInt(c, "pages", 0) });
                        else
                            com.AddChild(Make(c));
                    }
                }
            }
            string objName = XMLUtils.GetString(e, "name");
            if (objName != null)
                obj.name = objName;
            obj.visible = XMLUtils.GetString(e, "visible") != "false";
            string text = XMLUtils.GetString(e, "text");
            if (text != null)
                obj.text = text;
            obj.SetSize(XMLUtils.GetInt(e, "width", (int)obj.width), XMLUtils.GetInt(e, "height", (int)obj.height));
            return obj;
        }
    }
}

namespace FairyGUI.Utils
{
    // Attribute reading for the package file.
    internal static class XMLUtils
    {
        public static string GetString(XElement e, string attrName)
        {
            XAttribute a = e.Attribute(attrName);
            return a != null ? a.Value : null;
        }

        public static int GetInt(XElement e, string attrName, int defaultValue)
        {
            string s = GetString(e, attrName);
            return s != null ? int.Parse(s, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        }
    }
}
