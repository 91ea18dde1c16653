/*
 * Popup that edits a gallery's description: init fills the field and blocks camera control, Close
 * restores it, and Submit writes the text back before saving through UpdateGallery.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using static Classes;
using static NWebService;

public class GalleryTextSubmint : MonoBehaviour
{
    public InputField text;
    public GalleryManager gal;

    public void init(GalleryManager gallery)
    {
        gal = gallery;
        CameraManager.instance.Allow = false;
        this.text.text = gal.gallery.Description;
    }
    public void Close()
    {
        CameraManager.instance.Allow = true;
        this.gameObject.SetActive(false);
    }
    public void Submit()
    {
        gal.gallery.Description = text.text;
        CameraManager.instance.Allow = true;
        this.gameObject.SetActive(false);
        gal.UpdateGallery();
    }
}
