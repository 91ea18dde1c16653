/*
 * Fetches a texture for a RawImage, a MeshRenderer or a callback, allowing one load at a time per
 * instance. Each public Load overload returns early when Task.IsTextValid rejects the URL, when
 * the URL equals loadedUrl, or while run is set. Otherwise it starts a coroutine on the given
 * MonoBehaviour and sets run. Two of the coroutines first read a copy under
 * Application.persistentDataPath named after the URL's last path segment, and download and save
 * the file only when that read fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Loads one picture per instance. loadedUrl holds the last URL that was handled and run blocks a
/// second load while one is in flight. Refresh clears both so the same URL can load again.
/// </summary>
public class Picasso 
{
    /// <summary>
    /// Receives true when a texture was obtained, and false when the request failed.
    /// </summary>
    public delegate void Done(bool result);

    RawImage Raw;

    bool run;

    /// <summary>
    /// Last texture obtained by DownloadImage, DownloadMaterial(url, done) or
    /// DownloadMaterialSingle; the one-argument DownloadMaterial does not set it.
    /// </summary>
    public Texture texture;

    public void Load(MonoBehaviour Context, RawImage image, string url)
    {
        if (!Task.IsTextValid(url) || loadedUrl.Equals(url) || run)
        {
            return;
        }
        // Raw is assigned after StartCoroutine and this still works: the coroutine runs only up to
        // its first yield before returning here, and Raw is read only after the request completes.
        Context.StartCoroutine(DownloadImage(url));
        Raw = image;
        run = true;
    }

    /// <summary>
    /// Uses no local copy and takes no target; DownloadMaterialSingle applies the texture to go
    /// only if an earlier GameObject overload left it set.
    /// </summary>
    public void Load(MonoBehaviour Context, string url,Done done)
    {
        if (!Task.IsTextValid(url) || loadedUrl.Equals(url)|| run)
        {
            return;
        }
        Context.StartCoroutine(DownloadMaterialSingle(url,done));
        run = true;
    }

    /// <summary>
    /// Every Load overload calls Equals on this field, so it must stay non-null; Refresh resets it
    /// to an empty string, not null.
    /// </summary>
    string loadedUrl = "";

    internal void Refresh()
    {
        loadedUrl = "";
        run = false;
    }

    IEnumerator DownloadImage(string MediaUrl)
    {
        // The cache file name is the text after the last '/': "a/b/pic.png" gives "pic.png". Two
        // URLs ending in the same segment therefore share one local file, and a URL with no '/'
        // uses the whole string.
        var parts = MediaUrl.Split('/');
        var Name = parts[parts.Length - 1];
        UnityWebRequest localRequest = UnityWebRequestTexture.GetTexture(Application.persistentDataPath + "/" + Name);
        yield return localRequest.SendWebRequest();
        // A failed local read is what triggers the download from MediaUrl.
        if (localRequest.isNetworkError || localRequest.isHttpError)
        {
            Debug.Log(localRequest.error);
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
            }
            else
            {
                if (Raw)
                {
                    Raw.texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
                }
                texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
                // Writes the downloaded bytes as received, so later loads of this URL can be
                // served from the local copy.
                File.WriteAllBytes(Application.persistentDataPath + "/" + Name, ((DownloadHandlerTexture)request.downloadHandler).data);
            }
            request.Dispose();
            // loadedUrl is set even when both requests failed, so this URL is not tried again
            // until Refresh.
            loadedUrl = MediaUrl;
            run = false;
        }
        else
        {
            if (Raw)
            {
                Raw.texture = ((DownloadHandlerTexture)localRequest.downloadHandler).texture;
            }
            texture = ((DownloadHandlerTexture)localRequest.downloadHandler).texture;
            loadedUrl = MediaUrl;
            run = false;
        }
        localRequest.Dispose();


    }

    /// <summary>
    /// Set by the two GameObject overloads of Load and kept across loads; DownloadMaterialSingle
    /// also reads it.
    /// </summary>
    GameObject go;

    public void Load(MonoBehaviour Context, GameObject gm, string url)
    {
        if (!Task.IsTextValid(url) || loadedUrl.Equals(url) || run)
        {
            return;
        }
        Context.StartCoroutine(DownloadMaterial(url));

        go = gm;
        run = true;
    }

    /// <summary>
    /// The callback variant uses the local-copy-first coroutine, while the overload above downloads
    /// every time.
    /// </summary>
    public void Load(MonoBehaviour Context, GameObject gm, string url, Done done)
    {
        if (!Task.IsTextValid(url) || loadedUrl.Equals(url) || run)
        {
            return;
        }
        Context.StartCoroutine(DownloadMaterial(url, done));

        go = gm;
        run = true;
    }

    /// <summary>
    /// Uses the same local-copy-first flow as DownloadImage, but for a MeshRenderer. On every path
    /// done is called exactly once, and loadedUrl is set only on success.
    /// </summary>
    IEnumerator DownloadMaterial(string MediaUrl,Done done)
    {
        var parts = MediaUrl.Split('/');
        var Name = parts[parts.Length - 1];
        UnityWebRequest localRequest = UnityWebRequestTexture.GetTexture(Application.persistentDataPath + "/" + Name);
        yield return localRequest.SendWebRequest();
        if (localRequest.isNetworkError || localRequest.isHttpError)
        {
            Debug.Log(localRequest.error);
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
                // run is reset below and loadedUrl is left unchanged, so the same URL can be
                // retried without Refresh.
                done(false);
            }
            else
            {
                loadedUrl = MediaUrl;
                if (go)
                {
                    go.GetComponent<MeshRenderer>().material.mainTexture = ((DownloadHandlerTexture)request.downloadHandler).texture;

                }
                texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
                File.WriteAllBytes(Application.persistentDataPath + "/" + Name, ((DownloadHandlerTexture)request.downloadHandler).data);
                done(true);

            }
            request.Dispose();
            run = false;
        }
        else { 
        loadedUrl = MediaUrl;
        if (go)
        {
            go.GetComponent<MeshRenderer>().material.mainTexture = ((DownloadHandlerTexture)localRequest.downloadHandler).texture;

        }
            texture = ((DownloadHandlerTexture)localRequest.downloadHandler).texture;
            run = false;
            done(true);
        }
        localRequest.Dispose();

    }

    /// <summary>
    /// Downloads straight from MediaUrl and never reads or writes a local copy.
    /// </summary>
    IEnumerator DownloadMaterialSingle(string MediaUrl, Done done)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
            done(false);
        }
        else
        {
            loadedUrl = MediaUrl;
            if (go)
            {
                go.GetComponent<MeshRenderer>().material.mainTexture = ((DownloadHandlerTexture)request.downloadHandler).texture;

            }
            texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
            done(true);

        }
        request.Dispose();
        run = false;
    }

    /// <summary>
    /// Has no local copy and no callback. It uses the MeshRenderer if present, otherwise a RawImage
    /// on the same object. loadedUrl is set only on success, so a failed URL can be retried.
    /// </summary>
    IEnumerator DownloadMaterial(string MediaUrl)
    {

        UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
        }
        else
        {
            loadedUrl = MediaUrl;
            // A MeshRenderer takes precedence; the texture goes to a RawImage on go only when no
            // MeshRenderer is found.
            if (go.GetComponent<MeshRenderer>())
            {
                go.GetComponent<MeshRenderer>().material.mainTexture = ((DownloadHandlerTexture)request.downloadHandler).texture;

            }
            else
            {
                go.GetComponent<RawImage>().texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
            }
        }
        request.Dispose();
        run = false;
    }
}
