/*
 * Downloads images with a BestHTTP GET, decodes the bytes into a Texture2D, and hands the result
 * to a RawImage, the runtime ImageCache, a completion callback and optionally a file. The two
 * RequestTexture overloads differ in their target: one fills a RawImage placeholder, the other
 * returns a texture through its callback. Both decode through LoadTextureWithBytes and write to
 * disk through SaveImageToFile, all inside the asynchronous request callback.
 */
using UnityEngine;
using BestHTTP;
using System;
using UnityEngine.UI;

public class RequestManager
{
    /// <summary>
    /// On failure the callback is still invoked with the untouched placeholder, so callers hear
    /// back on both outcomes.
    /// </summary>
    public static void RequestTexture(string imageURL, RawImage placeHolder, bool saveToRuntimeMemory = false, string imageName = null, bool saveToFile = false, OnRawImageWasDownloaded onImageDownloaded = null)
    {
        HTTPRequest request = new HTTPRequest(new Uri(imageURL), (originalRequest, response) =>
        {
        if (response != null && (response.IsSuccess && response.Data != null)) {
            ULogger.Net().Invoke("Texture '" + imageURL + "' downloaded.");
            // The texture is decoded and cached, and the caller told, with or without a placeholder.
            Texture2D texture = LoadTextureWithBytes(response.Data);
            if (placeHolder != null)
            {
                // Resets any earlier crop so the whole downloaded image is shown.
                placeHolder.uvRect = new Rect(0, 0, 1, 1);
                placeHolder.texture = texture;
            }
            if (saveToRuntimeMemory)
            {
                ImageCache.AddImageToMemory(imageURL, texture);
            }
            if (onImageDownloaded != null)
            {
                // The callback runs before the file is written.
                onImageDownloaded(placeHolder);
            }
            if (saveToFile)
            {
                SaveImageToFile(imageName, response.Data, texture);
            }
        } else {
            ULogger.Error().Invoke("Unabled to complete a valid texture download. imageURL = " + imageURL + ", request state =  " + originalRequest.State + "; request.Exception = " + originalRequest.Exception);
            ULogger.Error().Invoke(originalRequest.DumpHeaders());
            if (onImageDownloaded != null)
            {
                onImageDownloaded(placeHolder);
            }
        }
    });
        request.MethodType = HTTPMethods.Get;
        request.RemoveHeader(@"Accept");
        request.Send();
    }

    /// <summary>
    /// Assigning to texture inside the callback does not change the caller's variable, so the
    /// downloaded texture reaches the caller only through onImageDownloaded. On failure this
    /// overload does not invoke the callback.
    /// </summary>
    public static void RequestTexture(string imageURL, Texture2D texture, bool saveToRuntimeMemory = false, string imageName = null, bool saveToFile = false, OnTextureWasDownloaded onImageDownloaded = null)
    {
        HTTPRequest request = new HTTPRequest(new Uri(imageURL), (originalRequest, response) =>
        {
            if (response != null && (response.IsSuccess && response.Data != null))
            {
                ULogger.Net().Invoke("Texture '" + imageURL + "' downloaded.");

                texture = LoadTextureWithBytes(response.Data);
                if (saveToRuntimeMemory)
                {
                    ImageCache.AddImageToMemory(imageURL, texture);
                }
                if (onImageDownloaded != null)
                {
                    onImageDownloaded(texture);
                }
                if (saveToFile)
                {
                    SaveImageToFile(imageName, response.Data, texture);
                }
            }
            else
            {
                ULogger.Error().Invoke("Unabled to complete a valid texture download. imageURL = " + imageURL + ", request state =  " + originalRequest.State + "; request.Exception = " + originalRequest.Exception);
                ULogger.Error().Invoke(originalRequest.DumpHeaders());
            }
        });
        request.MethodType = HTTPMethods.Get;
        request.RemoveHeader(@"Accept");
        request.Send();
    }

    private static Texture2D LoadTextureWithBytes(byte[] imageData)
    {
        // The 1x1 size is only a starting size; Texture2D.LoadImage resizes the texture to the
        // image's own dimensions.
        Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        texture.LoadImage(imageData);
        return texture;
    }

    /// <summary>
    /// A null or empty name only logs a warning and writes nothing. Without a texture, a fixed 440
    /// by 659 size is passed to ImageCache in place of the real dimensions.
    /// </summary>
    private static void SaveImageToFile(string imageName, byte[] imageData, Texture2D texture = null)
    {
        if (!string.IsNullOrEmpty(imageName))
        {
            if (texture != null)
            {
                ImageCache.SaveImageToFile(imageName, imageData, texture.width, texture.height);
            }
            else
            {
                ImageCache.SaveImageToFile(imageName, imageData, 440f, 659f);
            }
        }
        else
        {
            ULogger.Warning().Invoke("Can not save an image with an empty name");
        }
    }

    /// <summary>
    /// Only the Error state produces output, logging the request's exception; every other state is
    /// ignored.
    /// </summary>
    private static void ProcessRequestState(HTTPRequest request)
    {
        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                break;
            case HTTPRequestStates.Aborted:
                break;
            case HTTPRequestStates.ConnectionTimedOut:
                break;
            case HTTPRequestStates.Error:
                ULogger.Error().Invoke("Http plugin exception = " + request.Exception);
                break;
            case HTTPRequestStates.TimedOut:
                break;
            case HTTPRequestStates.Initial:
            case HTTPRequestStates.Queued:
            case HTTPRequestStates.Processing:
                break;
        }
    }
}
