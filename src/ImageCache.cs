/*
 * Caches images in two layers. The first is a per-instance runtime cache keyed by url. The second
 * is a set of static sprite and texture dictionaries keyed by image name and backed by files in
 * the DownloadedImages folder under the persistent data path. Save and load methods record each
 * name they touch in imagesLoadedToMemory. SaveImageList deletes every file listed in the previous
 * session's ImageList.txt that this session did not use, then writes this session's names to that
 * file. The static methods rely on instance having been set by Awake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


public class ImageCache : MonoBehaviour
{
    /// <summary>
    /// The folder name has a slash on each side, so paths are built by appending it and then a file
    /// name to persistentDataPath.
    /// </summary>
    private const string LOCAL_IMAGE_FOLDER = "/DownloadedImages/";
    private const string IMAGE_LIST_FILE = "ImageList.txt";
    /// <summary>
    /// These are the default texture sizes passed to CreateSprite when no placeholder rect supplies
    /// a size.
    /// </summary>
    private const float spriteWidth = 440;
    private const float spriteHeight = 659;
    private static ImageCache instance = null;
    private bool nowLoadingList = false;

    //Plain memory
    private static HashSet<string> imagesAlreadySavedToFile = null;
    /// <summary>
    /// Holds the names used in this session. SaveTheImageList writes exactly these names, and the
    /// cleanup keeps their files.
    /// </summary>
    private static HashSet<string> imagesLoadedToMemory = new HashSet<string>();
    /// <summary>
    /// These dictionaries are static, so decoded sprites and textures stay shared for the whole
    /// run.
    /// </summary>
    private static Dictionary<string, Sprite> savedSprites = new Dictionary<string, Sprite>();
    private static Dictionary<string, Texture2D> savedTextures = new Dictionary<string, Texture2D>();


    //Run time memory
    RuntimeMemoryObjectCache<Sprite> runtimeCacheSprites = new RuntimeMemoryObjectCache<Sprite>();
    /// <summary>
    /// These runtime caches are keyed by url and are emptied whenever they grow past 100 entries.
    /// </summary>
    RuntimeMemoryObjectCache<Texture> runtimeCacheTextures = new RuntimeMemoryObjectCache<Texture>();



    void Awake()
    {
        if (instance != null)
        {
            // Only the duplicate component is removed here; its GameObject stays.
            Destroy(this);
            return;
        }

        instance = this;
    }


    //Run Time Memory
    public static bool SetImageFromMemory(string url, Image placeHolder)
    {
        bool isLoaded = false;

        if (placeHolder != null && !string.IsNullOrEmpty(url))
        {
            // The sprite is assigned even on a cache miss, so a miss replaces the placeholder's
            // current sprite with null.
            placeHolder.sprite = instance.runtimeCacheSprites.GetImageByUrlName(url);
            isLoaded = placeHolder.sprite != null;
        }
        else
        {
            ULogger.Error().Invoke("Can't SetImageFromMemory: url=" + url + "; placeHolder = " + placeHolder);
        }

        return isLoaded;
    }
    public static bool SetImageFromMemory(string url, RawImage placeHolder)
    {
        bool isLoaded = false;

        if (placeHolder != null && !string.IsNullOrEmpty(url))
        {
            placeHolder.texture = instance.runtimeCacheTextures.GetImageByUrlName(url);
            isLoaded = placeHolder.texture != null;
        }
        else
        {
            ULogger.Error().Invoke("Can't SetImageFromMemory: url=" + url + "; placeHolder = " + placeHolder);
        }

        return isLoaded;
    }
    public static bool SetImageFromMemory(string url, Texture2D placeHolder)
    {
        bool isLoaded = false;

        // Unlike the other overloads, this one checks only the url and does not treat a null
        // placeholder as an error.
        if (!string.IsNullOrEmpty(url))
        {
            placeHolder = instance.runtimeCacheTextures.GetImageByUrlName(url) as Texture2D;
            isLoaded = placeHolder != null;
        }
        else
        {
            ULogger.Error().Invoke("Can't SetImageFromMemory: url=" + url + "; placeHolder = " + placeHolder);
        }

        return isLoaded;
    }

    public static void AddImageToMemory(string url, Sprite sprite)
    {
        // If the url is already cached, the first object stays and this one is ignored.
        instance.runtimeCacheSprites.AddImageToMemory(url, sprite);
    }
    public static void AddImageToMemory(string url, Texture texture)
    {
        instance.runtimeCacheTextures.AddImageToMemory(url, texture);
    }


    //Plain memory
    public static void SaveImageToFile(string imageName, byte[] imageBytes, float width = spriteWidth, float height = spriteHeight)
    {
        if (imageBytes == null || string.IsNullOrEmpty(imageName))
        {
            ULogger.Error().Invoke("Can not save an image with no name or with no data. imageName = " + imageName + "; bytes = " + imageBytes);
            return;
        }


        string folderPath = Application.persistentDataPath + LOCAL_IMAGE_FOLDER;
        string localImageName = Application.persistentDataPath + LOCAL_IMAGE_FOLDER + imageName;

        // When the name is already in savedSprites, no sprite is built and no file is written, but
        // the name is still recorded below. If decoding fails, no sprite is stored but the file is
        // still written, so a later load decodes it again.
        if (!savedSprites.ContainsKey(imageName))
        {
            //Convert to image 2d
            Sprite imageIn2D = instance.CreateSprite(imageBytes, width, height);

            if (imageIn2D != null)
                savedSprites.Add(imageName, imageIn2D);

            // An existing file with the same name is kept, even if the new bytes differ.
            if (!File.Exists(localImageName))
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                File.WriteAllBytes(localImageName, imageBytes);
            }
        }

        ULogger.Info().Invoke("Image was saved to: " + localImageName);

        // The name is added here only when the list is already loaded; otherwise LoadImageList
        // reads it from disk later.
        if (imagesAlreadySavedToFile != null)
        {
            if (!imagesAlreadySavedToFile.Contains(imageName))
                imagesAlreadySavedToFile.Add(imageName);
        }

        // Recording the name here keeps the new file from being deleted by the next SaveImageList.
        if (!imagesLoadedToMemory.Contains(imageName))
        {
            imagesLoadedToMemory.Add(imageName);
        }
    }
    /// <summary>
    /// Unlike SaveImageToFile, this method never decodes the bytes. It caches the caller's texture
    /// when one is given and otherwise only writes the file.
    /// </summary>
    public static void SaveTextureToFile(string imageName, byte[] imageBytes, Texture2D texture = null, float width = spriteWidth, float height = spriteHeight)
    {
        if (imageBytes == null || string.IsNullOrEmpty(imageName))
        {
            ULogger.Error().Invoke("Can not save an image with no name or with no data. imageName = " + imageName + "; bytes = " + imageBytes);
            return;
        }

        string folderPath = Application.persistentDataPath + LOCAL_IMAGE_FOLDER;
        string localImageName = Application.persistentDataPath + LOCAL_IMAGE_FOLDER + imageName;

        if (!savedTextures.ContainsKey(imageName))
        {
            if (texture != null)
                savedTextures.Add(imageName, texture);


            if (!File.Exists(localImageName))
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                File.WriteAllBytes(localImageName, imageBytes);
            }
        }

        ULogger.Info().Invoke("Image was saved to: " + localImageName);

        if (imagesAlreadySavedToFile != null)
        {
            if (!imagesAlreadySavedToFile.Contains(imageName))
                imagesAlreadySavedToFile.Add(imageName);
        }

        if (!imagesLoadedToMemory.Contains(imageName))
        {
            imagesLoadedToMemory.Add(imageName);
        }
    }
    public static bool LoadImageFromFile(string imageName, Image imagePlaceHolder)
    {
        string localImageName = Application.persistentDataPath + LOCAL_IMAGE_FOLDER + imageName;

        bool isLoaded = false;

        //Load image list from disk
        if (imagesAlreadySavedToFile == null)
        {
            // The previous session's list is read on the first load, so the cleanup later has
            // names to compare against.
            instance.LoadImageList();
        }

        // If the file is missing, the method returns false and leaves the placeholder untouched.
        if (File.Exists(localImageName))
        {
            isLoaded = true;
            isLoaded = instance.LoadImage(localImageName, imageName, imagePlaceHolder);
        }

        return isLoaded;
    }
    public static bool LoadImageFromFile(string imageName, RawImage imagePlaceHolder)
    {
        string localImageName = Application.persistentDataPath + LOCAL_IMAGE_FOLDER + imageName;

        bool isLoaded = false;

        //Load image list from disk
        if (imagesAlreadySavedToFile == null)
        {
            instance.LoadImageList();
        }

        if (File.Exists(localImageName))
        {
            isLoaded = true;
            isLoaded = instance.LoadRawImage(localImageName, imageName, imagePlaceHolder);

        }


        return isLoaded;
    }

    public static void SaveImageList()
    {
        if (instance != null)
            instance.SaveTheImageList();
    }
    private void SaveTheImageList()
    {
        // If no image was used this session, nothing is deleted and the old list file stays
        // unchanged.
        if (imagesLoadedToMemory.Count < 1)
            return;

        // Cleanup must run before the list is rewritten, because it compares the previous
        // session's list, read now if no load has read it yet, with this session's names.
        if (imagesAlreadySavedToFile == null)
            LoadImageList();
        instance.DeleteUnusedImagesFromMemory();

        string storeImagePath = Application.persistentDataPath + LOCAL_IMAGE_FOLDER + IMAGE_LIST_FILE;

        string data = string.Empty;
        foreach (string imageName in imagesLoadedToMemory)
        {
            // Each name is followed by ';'. For example, a.png and b.png give "a.png;b.png;", and
            // the empty piece after the last ';' is skipped when the list is read back.
            data += imageName + ";";
        }
        File.WriteAllText(storeImagePath, data);
    }


    private bool LoadRawImage(string localImageName, string imageName, RawImage imagePlaceHolder)
    {
        bool isLoaded = false;

        // The name is marked as used before decoding, so its file survives cleanup even if
        // decoding fails.
        if (!imagesLoadedToMemory.Contains(imageName))
            imagesLoadedToMemory.Add(imageName);

        Texture2D texture = null;
        if (!savedTextures.TryGetValue(imageName, out texture))
        {
            byte[] imageBytes = File.ReadAllBytes(localImageName);

            if (imagePlaceHolder != null)
            {
                // The starting size from the placeholder rect is replaced when LoadImage resizes
                // the texture to the decoded image.
                texture = new Texture2D((int)imagePlaceHolder.rectTransform.rect.width, (int)imagePlaceHolder.rectTransform.rect.height, TextureFormat.RGBA32, false);
            }
            else
            {
                texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            }

            texture.filterMode = FilterMode.Bilinear;
            texture.LoadImage(imageBytes);

            savedTextures.Add(imageName, texture);
            ULogger.Info().Invoke("Image '" + imageName + "' was found and was loaded from disk");
        }
        else
        {
            ULogger.Info().Invoke("Image '" + imageName + "' was found and was loaded from memory");
        }

        if (texture != null)
        {
            if (imagePlaceHolder != null)
            {
                // A full uv rect makes the whole texture show in the RawImage.
                imagePlaceHolder.uvRect = new Rect(0, 0, 1, 1);
                imagePlaceHolder.texture = texture;
            }

            isLoaded = true;
        }

        return isLoaded;
    }
    private bool LoadImage(string localImageName, string imageName, Image imagePlaceHolder)
    {
        bool isLoaded = false;

        if (!imagesLoadedToMemory.Contains(imageName))
            imagesLoadedToMemory.Add(imageName);

        Sprite sprite = null;
        // On a cache miss, the method reads the file and builds a sprite sized from the
        // placeholder's RectTransform, or from the default size when there is no placeholder. A
        // failed decode is not cached, so a later call tries again.
        if (!savedSprites.TryGetValue(imageName, out sprite))
        {
            byte[] imageBytes = File.ReadAllBytes(localImageName);

            if (imagePlaceHolder != null)
            {
                sprite = CreateSprite(imageBytes, imagePlaceHolder.gameObject.GetComponent<RectTransform>().rect.width, imagePlaceHolder.gameObject.GetComponent<RectTransform>().rect.height);
            }
            else
            {
                sprite = CreateSprite(imageBytes, spriteWidth, spriteHeight);
            }

            if (sprite != null)
                savedSprites.Add(imageName, sprite);
            ULogger.Info().Invoke("Image '" + imageName + "' was found and was loaded from disk");
        }
        else
        {
            ULogger.Info().Invoke("Image '" + imageName + "' was loaded from memory");
        }

        if (sprite != null)
        {
            if (imagePlaceHolder != null)
                imagePlaceHolder.sprite = sprite;

            isLoaded = true;
        }

        return isLoaded;
    }
    /// <summary>
    /// LoadImage replaces the texture's size and pixels with the decoded image and returns false on
    /// bad data, which yields null and destroys the texture. The sprite covers the decoded image
    /// and its pivot is the centre.
    /// </summary>
    private Sprite CreateSprite(byte[] imageBytes, float widthOfSprite = spriteWidth, float heightOfSprite = spriteHeight)
    {
        Sprite sprite = null;

        Texture2D img2D = new Texture2D((int)widthOfSprite, (int)heightOfSprite, TextureFormat.RGB24, false);
        img2D.filterMode = FilterMode.Bilinear;

        if (img2D.LoadImage(imageBytes))
        {
            sprite = Sprite.Create(img2D, new Rect(0, 0, img2D.width, img2D.height), new Vector2(0.5f, 0.5f));
            ULogger.Info().Invoke("Created sprite from bytes count = " + imageBytes.Length);
        }
        else
        {
            Destroy(img2D);
        }

        return sprite;
    }


    private void LoadImageList()
    {
        // This flag keeps a second call from starting while the list is still being read.
        if (nowLoadingList)
            return;

        nowLoadingList = true;

        string storeImagePath = Application.persistentDataPath + LOCAL_IMAGE_FOLDER + IMAGE_LIST_FILE;

        if (imagesAlreadySavedToFile == null)
        {
            // The set is created even when no list file exists, so later loads do not try to read
            // the file again.
            imagesAlreadySavedToFile = new HashSet<string>();
        }

        if (File.Exists(storeImagePath))
        {
            string[] imageList = null;

            using (StreamReader sr = new StreamReader(storeImagePath, Encoding.Default))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Each line overwrites the previous split, so only the last line counts;
                    // SaveTheImageList writes a single line.
                    imageList = line.Split(';');
                }
                sr.Close();
            }

            if (imageList != null)
            {
                foreach (string imageName in imageList)
                {
                    // This skips the empty piece left after the trailing ';'.
                    if (!string.IsNullOrEmpty(imageName))
                    {
                        ULogger.Info().Invoke("Found image in list named = " + imageName);
                        imagesAlreadySavedToFile.Add(imageName);
                    }
                }
            }
        }

        nowLoadingList = false;
    }
    private void DeleteUnusedImagesFromMemory()
    {
        string localFolderImagePath = Application.persistentDataPath + LOCAL_IMAGE_FOLDER;

        // Deleted names are collected first and removed from the set afterwards, because removing
        // entries from a HashSet while iterating over it throws.
        List<string> imagesDeleted = new List<string>();

        if (imagesAlreadySavedToFile != null)
        {
            foreach (string imageName in imagesAlreadySavedToFile)
            {
                if (!imagesLoadedToMemory.Contains(imageName))
                {
                    // A listed name whose file no longer exists is neither deleted nor removed
                    // from the list.
                    if (File.Exists(localFolderImagePath + imageName))
                    {
                        File.Delete(localFolderImagePath + imageName);
                        imagesDeleted.Add(imageName);
                        ULogger.Warning().Invoke("Image '" + imageName + "' was deleted from disk!");
                    }
                }
            }
        }

        foreach (string deletedImageName in imagesDeleted)
        {
            // A deleted image is also dropped from the sprite and texture caches, so it is not
            // served from memory after its file is gone.
            imagesAlreadySavedToFile.Remove(deletedImageName);
            if (savedSprites.ContainsKey(deletedImageName))
                savedSprites.Remove(deletedImageName);

            if (savedTextures.ContainsKey(deletedImageName))
                savedTextures.Remove(deletedImageName);

            ULogger.Warning().Invoke("Image name '" + deletedImageName + "' was removed from alreadySaved list");
        }
    }
    private void DeleteImagesFromMemory()
    {
        foreach (string imageName in imagesAlreadySavedToFile)
        {
            File.Delete(imageName);
        }
    }

}
