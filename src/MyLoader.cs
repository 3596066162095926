/*
 * A FairyGUI loader that fetches URLs starting with "http" (which includes https) as textures with
 * `UnityWebRequest`, in a coroutine started through Timers. Any other non-empty URL goes to the
 * base loader. A download is wrapped in an `NTexture` and reported as loaded.
 */
using UnityEngine;
using System.Collections;
using FairyGUI;
using UnityEngine.Networking;

public class MyLoader : GLoader
{
    public MyLoader()
    {
    }

    private string _bundleName;
    private string _assetName;

    protected override void LoadExternal()
    {
        if (string.IsNullOrEmpty(this.url))
            return;

        if (url.StartsWith("http"))
        {
            Timers.inst.StartCoroutine(LoadTexture());
        }
        else
        {
            base.LoadExternal();
        }
    }

    IEnumerator LoadTexture()
    {
        using (UnityWebRequest request = UnityWebRequest.GetTexture(url))
        {
            // Both `isError` and a non-empty error string are treated as failure.
            yield return request.Send();
            // On any error the loader is told of the failure and the coroutine stops.
            if (request.isError)
            {
                onExternalLoadFailed();
                yield break;
            }
            if (!string.IsNullOrEmpty(request.error))
            {
                onExternalLoadFailed();
                yield break;
            }
            Texture2D texture = (request.downloadHandler as DownloadHandlerTexture).texture;
            // If the texture is null or the loader's GameObject is gone, neither the success nor
            // the failure callback is called.
            if (texture != null && displayObject.gameObject != null)
            {
                NTexture glTexture = new NTexture(texture);
                onExternalLoadSuccess(glTexture);
            }
        }
    }
}
